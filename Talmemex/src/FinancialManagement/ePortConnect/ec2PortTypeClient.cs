// Client side of the card-payment service contract in ec2PortType.cs, as a service reference
// would generate it: SOAP 1.2 over HTTP or HTTPS (by the address's scheme), document/literal
// wrapped, XmlSerializer format, namespace urn:ec2.usatech.com.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace FinancialManagement.ePortConnect
{
    public partial class ec2PortTypeClient : ClientBase<ec2PortType>, ec2PortType
    {
        /// <summary>
        /// .NET reads no endpoint configuration file: the named endpoint is the SOAP 1.2 one and
        /// its binding is built here.
        /// </summary>
        public ec2PortTypeClient(string endpointConfigurationName, string remoteAddress)
            : base(GetBinding(new Uri(remoteAddress)), new EndpointAddress(remoteAddress))
        {
        }

        /// <summary>
        /// A custom binding is built because BasicHttpBinding only speaks SOAP 1.1; this one pairs
        /// a SOAP 1.2 text encoder with an HTTP transport. The scheme alone decides the transport:
        /// an https address gets TLS, and any other scheme goes over plain HTTP.
        /// </summary>
        private static Binding GetBinding(Uri address)
        {
            TextMessageEncodingBindingElement text = new TextMessageEncodingBindingElement();
            // The encoder's default message version adds WS-Addressing headers.
            // AddressingVersion.None sends a bare SOAP 1.2 envelope, and the action travels in the
            // content type instead.
            text.MessageVersion = MessageVersion.CreateVersion(EnvelopeVersion.Soap12, AddressingVersion.None);
            // HttpsTransportBindingElement derives from HttpTransportBindingElement, so the
            // settings below apply to either transport.
            HttpTransportBindingElement http = address.Scheme == Uri.UriSchemeHttps ? new HttpsTransportBindingElement() : new HttpTransportBindingElement();
            // Cookies the service sets are kept by this client's channel and sent back on later
            // calls.
            http.AllowCookies = true;
            // Both limits are set to int.MaxValue. With buffered transfer, MaxBufferSize must
            // equal MaxReceivedMessageSize, and otherwise a reply over the 65,536-byte default
            // would fail to be received.
            http.MaxBufferSize = int.MaxValue;
            http.MaxReceivedMessageSize = int.MaxValue;
            // Element order matters: the encoder comes first and the transport last, because a
            // custom binding requires the transport as its final element.
            return new CustomBinding(text, http);
        }

        /// <summary>
        /// Each operation hands the request to the channel unchanged, and ClientBase opens the
        /// channel on the first call. A SOAP fault or transport error surfaces as an exception from
        /// the call.
        /// </summary>
        public replenishEncryptedResponse replenishEncrypted(replenishEncryptedRequest request) => Channel.replenishEncrypted(request);
        /// <summary>
        /// For the Async forms, the returned Task completes when the reply arrives, and a fault or
        /// transport error surfaces from that Task.
        /// </summary>
        public Task<replenishEncryptedResponse> replenishEncryptedAsync(replenishEncryptedRequest request) => Channel.replenishEncryptedAsync(request);
        public replenishPlainResponse replenishPlain(replenishPlainRequest request) => Channel.replenishPlain(request);
        public Task<replenishPlainResponse> replenishPlainAsync(replenishPlainRequest request) => Channel.replenishPlainAsync(request);
        public getCardInfoEncryptedResponse getCardInfoEncrypted(getCardInfoEncryptedRequest request) => Channel.getCardInfoEncrypted(request);
        public Task<getCardInfoEncryptedResponse> getCardInfoEncryptedAsync(getCardInfoEncryptedRequest request) => Channel.getCardInfoEncryptedAsync(request);
        public batchResponse batch(batchRequest request) => Channel.batch(request);
        public Task<batchResponse> batchAsync(batchRequest request) => Channel.batchAsync(request);
        public getCardInfoPlainResponse getCardInfoPlain(getCardInfoPlainRequest request) => Channel.getCardInfoPlain(request);
        public Task<getCardInfoPlainResponse> getCardInfoPlainAsync(getCardInfoPlainRequest request) => Channel.getCardInfoPlainAsync(request);
        public tokenizeEncryptedResponse tokenizeEncrypted(tokenizeEncryptedRequest request) => Channel.tokenizeEncrypted(request);
        public Task<tokenizeEncryptedResponse> tokenizeEncryptedAsync(tokenizeEncryptedRequest request) => Channel.tokenizeEncryptedAsync(request);
        public tokenizePlainResponse tokenizePlain(tokenizePlainRequest request) => Channel.tokenizePlain(request);
        public Task<tokenizePlainResponse> tokenizePlainAsync(tokenizePlainRequest request) => Channel.tokenizePlainAsync(request);
        public processUpdatesResponse processUpdates(processUpdatesRequest request) => Channel.processUpdates(request);
        public Task<processUpdatesResponse> processUpdatesAsync(processUpdatesRequest request) => Channel.processUpdatesAsync(request);
        public replenishCashResponse replenishCash(replenishCashRequest request) => Channel.replenishCash(request);
        public Task<replenishCashResponse> replenishCashAsync(replenishCashRequest request) => Channel.replenishCashAsync(request);
        public getCardIdPlainResponse getCardIdPlain(getCardIdPlainRequest request) => Channel.getCardIdPlain(request);
        public Task<getCardIdPlainResponse> getCardIdPlainAsync(getCardIdPlainRequest request) => Channel.getCardIdPlainAsync(request);
        public getCardIdEncryptedResponse getCardIdEncrypted(getCardIdEncryptedRequest request) => Channel.getCardIdEncrypted(request);
        public Task<getCardIdEncryptedResponse> getCardIdEncryptedAsync(getCardIdEncryptedRequest request) => Channel.getCardIdEncryptedAsync(request);
        public cashResponse cash(cashRequest request) => Channel.cash(request);
        public Task<cashResponse> cashAsync(cashRequest request) => Channel.cashAsync(request);
        public chargePlainResponse chargePlain(chargePlainRequest request) => Channel.chargePlain(request);
        public Task<chargePlainResponse> chargePlainAsync(chargePlainRequest request) => Channel.chargePlainAsync(request);
        public authEncryptedResponse authEncrypted(authEncryptedRequest request) => Channel.authEncrypted(request);
        public Task<authEncryptedResponse> authEncryptedAsync(authEncryptedRequest request) => Channel.authEncryptedAsync(request);
        public chargeEncryptedResponse chargeEncrypted(chargeEncryptedRequest request) => Channel.chargeEncrypted(request);
        public Task<chargeEncryptedResponse> chargeEncryptedAsync(chargeEncryptedRequest request) => Channel.chargeEncryptedAsync(request);
        public uploadFileResponse uploadFile(uploadFileRequest request) => Channel.uploadFile(request);
        public Task<uploadFileResponse> uploadFileAsync(uploadFileRequest request) => Channel.uploadFileAsync(request);
        public uploadDeviceInfoResponse uploadDeviceInfo(uploadDeviceInfoRequest request) => Channel.uploadDeviceInfo(request);
        public Task<uploadDeviceInfoResponse> uploadDeviceInfoAsync(uploadDeviceInfoRequest request) => Channel.uploadDeviceInfoAsync(request);
        public untokenizeResponse untokenize(untokenizeRequest request) => Channel.untokenize(request);
        public Task<untokenizeResponse> untokenizeAsync(untokenizeRequest request) => Channel.untokenizeAsync(request);
        public authPlainResponse authPlain(authPlainRequest request) => Channel.authPlain(request);
        public Task<authPlainResponse> authPlainAsync(authPlainRequest request) => Channel.authPlainAsync(request);
        public retokenizeResponse retokenize(retokenizeRequest request) => Channel.retokenize(request);
        public Task<retokenizeResponse> retokenizeAsync(retokenizeRequest request) => Channel.retokenizeAsync(request);
    }

    /// <summary>
    /// The reply body of every operation called. Strings start empty, so an element the service
    /// leaves out does not read as null.
    /// </summary>
    [XmlType(Namespace = "urn:ec2.usatech.com")]
    public partial class ec2Response
    {
        /// <summary>
        /// A value element the service leaves out reads as 0. A zero returnCode, balance or id
        /// therefore cannot be told apart from one that was never sent.
        /// </summary>
        public int returnCode;
        public string returnMessage = string.Empty;
        public long newTranId;
        public string cardType = string.Empty;
        public long balanceAmount;
        public long consumerId;
        public long cardId;
        public string tokenHex = string.Empty;
        public string attributes = string.Empty;
        public string newUsername = string.Empty;
        public string newPassword = string.Empty;
    }

    [MessageContract(WrapperName = "replenishEncrypted", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class replenishEncryptedRequest
    {
        /// <summary>
        /// Order fixes the element sequence inside the wrapper. Renumbering or reordering members
        /// changes what goes on the wire, and the same holds for every request below.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public string username;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 1)]
        public string password;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 2)]
        public string serialNumber;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 3)]
        public long tranId;
        /// <summary>
        /// amount is a whole number with no decimal part, so the caller picks its unit and scales
        /// the value before setting it.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 4)]
        public long amount;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 5)]
        public int cardReaderType;
        /// <summary>
        /// Sent as given; nothing here derives it from the length of encryptedCardDataHex.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 6)]
        public int decryptedCardDataLen;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 7)]
        public string encryptedCardDataHex;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 8)]
        public string ksnHex;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 9)]
        public string entryType;
        /// <summary>
        /// As value types, replenishCardId and replenishConsumerId are always sent, with 0 when the
        /// caller sets nothing.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 10)]
        public long replenishCardId;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 11)]
        public long replenishConsumerId;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 12)]
        public string attributes;

        /// <summary>
        /// Lets the request be created empty or filled with an object initializer. Members left
        /// unset keep their defaults, null or 0, and are sent that way.
        /// </summary>
        public replenishEncryptedRequest() { }

        /// <summary>
        /// Parameters follow the members' Order, so a positional call lines up one to one with the
        /// wire sequence.
        /// </summary>
        public replenishEncryptedRequest(string username, string password, string serialNumber, long tranId, long amount, int cardReaderType, int decryptedCardDataLen, string encryptedCardDataHex, string ksnHex, string entryType, long replenishCardId, long replenishConsumerId, string attributes)
        {
            this.username = username;
            this.password = password;
            this.serialNumber = serialNumber;
            this.tranId = tranId;
            this.amount = amount;
            this.cardReaderType = cardReaderType;
            this.decryptedCardDataLen = decryptedCardDataLen;
            this.encryptedCardDataHex = encryptedCardDataHex;
            this.ksnHex = ksnHex;
            this.entryType = entryType;
            this.replenishCardId = replenishCardId;
            this.replenishConsumerId = replenishConsumerId;
            this.attributes = attributes;
        }
    }

    [MessageContract(WrapperName = "replenishEncryptedResponse", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class replenishEncryptedResponse
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public ec2Response @return;
    }

    public partial class replenishPlainRequest { }
    public partial class replenishPlainResponse { }

    [MessageContract(WrapperName = "getCardInfoEncrypted", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class getCardInfoEncryptedRequest
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public string username;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 1)]
        public string password;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 2)]
        public string serialNumber;
        /// <summary>
        /// Unlike the auth and replenish requests, this one carries no tranId or amount, only the
        /// card data and its reader details.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 3)]
        public int cardReaderType;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 4)]
        public int decryptedCardDataLen;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 5)]
        public string encryptedCardDataHex;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 6)]
        public string ksnHex;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 7)]
        public string entryType;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 8)]
        public string attributes;

        public getCardInfoEncryptedRequest() { }

        public getCardInfoEncryptedRequest(string username, string password, string serialNumber, int cardReaderType, int decryptedCardDataLen, string encryptedCardDataHex, string ksnHex, string entryType, string attributes)
        {
            this.username = username;
            this.password = password;
            this.serialNumber = serialNumber;
            this.cardReaderType = cardReaderType;
            this.decryptedCardDataLen = decryptedCardDataLen;
            this.encryptedCardDataHex = encryptedCardDataHex;
            this.ksnHex = ksnHex;
            this.entryType = entryType;
            this.attributes = attributes;
        }
    }

    [MessageContract(WrapperName = "getCardInfoEncryptedResponse", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class getCardInfoEncryptedResponse
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public ec2Response @return;
    }

    [MessageContract(WrapperName = "batch", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class batchRequest
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public string username;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 1)]
        public string password;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 2)]
        public string serialNumber;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 3)]
        public long tranId;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 4)]
        public long amount;
        /// <summary>
        /// tranResult and tranDetails are free strings sent as given; this class places no format
        /// on them.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 5)]
        public string tranResult;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 6)]
        public string tranDetails;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 7)]
        public string attributes;

        public batchRequest() { }

        public batchRequest(string username, string password, string serialNumber, long tranId, long amount, string tranResult, string tranDetails, string attributes)
        {
            this.username = username;
            this.password = password;
            this.serialNumber = serialNumber;
            this.tranId = tranId;
            this.amount = amount;
            this.tranResult = tranResult;
            this.tranDetails = tranDetails;
            this.attributes = attributes;
        }
    }

    [MessageContract(WrapperName = "batchResponse", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class batchResponse
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public ec2Response @return;
    }

    [MessageContract(WrapperName = "getCardInfoPlain", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class getCardInfoPlainRequest
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public string username;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 1)]
        public string password;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 2)]
        public string serialNumber;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 3)]
        public string cardData;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 4)]
        public string entryType;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 5)]
        public string attributes;

        public getCardInfoPlainRequest() { }

        public getCardInfoPlainRequest(string username, string password, string serialNumber, string cardData, string entryType, string attributes)
        {
            this.username = username;
            this.password = password;
            this.serialNumber = serialNumber;
            this.cardData = cardData;
            this.entryType = entryType;
            this.attributes = attributes;
        }
    }

    [MessageContract(WrapperName = "getCardInfoPlainResponse", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class getCardInfoPlainResponse
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public ec2Response @return;
    }

    [MessageContract(WrapperName = "tokenizeEncrypted", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class tokenizeEncryptedRequest
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public string username;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 1)]
        public string password;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 2)]
        public string serialNumber;
        /// <summary>
        /// Tokenizing carries a tranId but no amount. The billing postal code and address travel
        /// with the card data.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 3)]
        public long tranId;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 4)]
        public int cardReaderType;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 5)]
        public int decryptedCardDataLen;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 6)]
        public string encryptedCardDataHex;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 7)]
        public string ksnHex;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 8)]
        public string billingPostalCode;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 9)]
        public string billingAddress;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 10)]
        public string attributes;

        public tokenizeEncryptedRequest() { }

        public tokenizeEncryptedRequest(string username, string password, string serialNumber, long tranId, int cardReaderType, int decryptedCardDataLen, string encryptedCardDataHex, string ksnHex, string billingPostalCode, string billingAddress, string attributes)
        {
            this.username = username;
            this.password = password;
            this.serialNumber = serialNumber;
            this.tranId = tranId;
            this.cardReaderType = cardReaderType;
            this.decryptedCardDataLen = decryptedCardDataLen;
            this.encryptedCardDataHex = encryptedCardDataHex;
            this.ksnHex = ksnHex;
            this.billingPostalCode = billingPostalCode;
            this.billingAddress = billingAddress;
            this.attributes = attributes;
        }
    }

    [MessageContract(WrapperName = "tokenizeEncryptedResponse", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class tokenizeEncryptedResponse
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public ec2Response @return;
    }

    public partial class tokenizePlainRequest { }
    public partial class tokenizePlainResponse { }

    [MessageContract(WrapperName = "processUpdates", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class processUpdatesRequest
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public string username;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 1)]
        public string password;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 2)]
        public string serialNumber;
        /// <summary>
        /// updateStatus is a long and protocolVersion an int, so both are always sent, 0 included.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 3)]
        public long updateStatus;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 4)]
        public int protocolVersion;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 5)]
        public string appType;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 6)]
        public string appVersion;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 7)]
        public string attributes;

        public processUpdatesRequest() { }

        public processUpdatesRequest(string username, string password, string serialNumber, long updateStatus, int protocolVersion, string appType, string appVersion, string attributes)
        {
            this.username = username;
            this.password = password;
            this.serialNumber = serialNumber;
            this.updateStatus = updateStatus;
            this.protocolVersion = protocolVersion;
            this.appType = appType;
            this.appVersion = appVersion;
            this.attributes = attributes;
        }
    }

    [MessageContract(WrapperName = "processUpdatesResponse", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class processUpdatesResponse
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public ec2Response @return;
    }

    [MessageContract(WrapperName = "replenishCash", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class replenishCashRequest
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public string username;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 1)]
        public string password;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 2)]
        public string serialNumber;
        /// <summary>
        /// Cash replenishment carries no card data, only the transaction, the amount and the target
        /// card and consumer ids.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 3)]
        public long tranId;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 4)]
        public long amount;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 5)]
        public long replenishCardId;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 6)]
        public long replenishConsumerId;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 7)]
        public string attributes;

        public replenishCashRequest() { }

        public replenishCashRequest(string username, string password, string serialNumber, long tranId, long amount, long replenishCardId, long replenishConsumerId, string attributes)
        {
            this.username = username;
            this.password = password;
            this.serialNumber = serialNumber;
            this.tranId = tranId;
            this.amount = amount;
            this.replenishCardId = replenishCardId;
            this.replenishConsumerId = replenishConsumerId;
            this.attributes = attributes;
        }
    }

    [MessageContract(WrapperName = "replenishCashResponse", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class replenishCashResponse
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public ec2Response @return;
    }

    public partial class getCardIdPlainRequest { }
    public partial class getCardIdPlainResponse { }

    public partial class getCardIdEncryptedRequest { }
    public partial class getCardIdEncryptedResponse { }

    public partial class cashRequest { }
    public partial class cashResponse { }

    public partial class chargePlainRequest { }
    public partial class chargePlainResponse { }

    [MessageContract(WrapperName = "authEncrypted", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class authEncryptedRequest
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public string username;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 1)]
        public string password;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 2)]
        public string serialNumber;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 3)]
        public long tranId;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 4)]
        public long amount;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 5)]
        public int cardReaderType;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 6)]
        public int decryptedCardDataLen;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 7)]
        public string encryptedCardDataHex;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 8)]
        public string ksnHex;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 9)]
        public string entryType;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 10)]
        public string attributes;

        public authEncryptedRequest() { }

        public authEncryptedRequest(string username, string password, string serialNumber, long tranId, long amount, int cardReaderType, int decryptedCardDataLen, string encryptedCardDataHex, string ksnHex, string entryType, string attributes)
        {
            this.username = username;
            this.password = password;
            this.serialNumber = serialNumber;
            this.tranId = tranId;
            this.amount = amount;
            this.cardReaderType = cardReaderType;
            this.decryptedCardDataLen = decryptedCardDataLen;
            this.encryptedCardDataHex = encryptedCardDataHex;
            this.ksnHex = ksnHex;
            this.entryType = entryType;
            this.attributes = attributes;
        }
    }

    [MessageContract(WrapperName = "authEncryptedResponse", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class authEncryptedResponse
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public ec2Response @return;
    }

    public partial class chargeEncryptedRequest { }
    public partial class chargeEncryptedResponse { }

    public partial class uploadFileRequest { }
    public partial class uploadFileResponse { }

    public partial class uploadDeviceInfoRequest { }
    public partial class uploadDeviceInfoResponse { }

    [MessageContract(WrapperName = "untokenize", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class untokenizeRequest
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public string username;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 1)]
        public string password;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 2)]
        public string serialNumber;
        /// <summary>
        /// cardId and tokenHex have the same names and types as the ec2Response fields, so values
        /// from an earlier reply can be passed back unchanged.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 3)]
        public long cardId;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 4)]
        public string tokenHex;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 5)]
        public string attributes;

        public untokenizeRequest() { }

        public untokenizeRequest(string username, string password, string serialNumber, long cardId, string tokenHex, string attributes)
        {
            this.username = username;
            this.password = password;
            this.serialNumber = serialNumber;
            this.cardId = cardId;
            this.tokenHex = tokenHex;
            this.attributes = attributes;
        }
    }

    [MessageContract(WrapperName = "untokenizeResponse", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class untokenizeResponse
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public ec2Response @return;
    }

    [MessageContract(WrapperName = "authPlain", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class authPlainRequest
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public string username;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 1)]
        public string password;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 2)]
        public string serialNumber;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 3)]
        public long tranId;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 4)]
        public long amount;
        /// <summary>
        /// Here the card data is one string, where the encrypted requests spread it across several
        /// members.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 5)]
        public string cardData;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 6)]
        public string entryType;
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 7)]
        public string attributes;

        public authPlainRequest() { }

        public authPlainRequest(string username, string password, string serialNumber, long tranId, long amount, string cardData, string entryType, string attributes)
        {
            this.username = username;
            this.password = password;
            this.serialNumber = serialNumber;
            this.tranId = tranId;
            this.amount = amount;
            this.cardData = cardData;
            this.entryType = entryType;
            this.attributes = attributes;
        }
    }

    [MessageContract(WrapperName = "authPlainResponse", WrapperNamespace = "urn:ec2.usatech.com", IsWrapped = true)]
    public partial class authPlainResponse
    {
        [MessageBodyMember(Namespace = "urn:ec2.usatech.com", Order = 0)]
        public ec2Response @return;
    }

    public partial class retokenizeRequest { }
    public partial class retokenizeResponse { }
}
