// Client side of the loyalty service contract in psPortType.cs, as a service reference would
// generate it: SOAP 1.1 over HTTP or HTTPS (by the address's scheme), document/literal wrapped,
// XmlSerializer format, namespace urn:ps.usatech.com. Only the operations the kiosk calls
// (getUser, createUserWithMobile, registerAnotherCard) have messages with members; the other
// operations' messages are empty, there only for the contract to compile.
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace KioskUI.USATMoreCardAPI
{
    public partial class psPortTypeClient : ClientBase<psPortType>
    {
        /// <summary>
        /// .NET reads no endpoint configuration file: the named endpoint is the SOAP 1.1 one and
        /// its binding is built here.
        /// </summary>
        public psPortTypeClient(string endpointConfigurationName, string remoteAddress)
            : base(GetBinding(new Uri(remoteAddress)), new EndpointAddress(remoteAddress))
        {
        }

        /// <summary>
        /// Builds the binding from the address alone: an https address gets transport (TLS)
        /// security and any other scheme gets none, so one client serves both kinds of endpoint.
        /// Cookies are kept across calls on this client. Both size limits are raised together to
        /// int.MaxValue: in the default buffered mode WCF requires MaxBufferSize to equal
        /// MaxReceivedMessageSize, and without the raise, replies over the default 65536 bytes
        /// would fail.
        /// </summary>
        private static Binding GetBinding(Uri address)
        {
            // WCF rejects an https address under BasicHttpSecurityMode.None and an http address
            // under Transport, so the mode has to follow the scheme. Uri.Scheme is lower case, so
            // an address written with HTTPS still matches Uri.UriSchemeHttps.
            BasicHttpBinding binding = new BasicHttpBinding(address.Scheme == Uri.UriSchemeHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            binding.AllowCookies = true;
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            return binding;
        }

        public PSUser getUser(string username, string password)
        {
            return Channel.getUser(new getUserRequest() { username = username, password = password }).@return;
        }

        public PSTokenResponse registerAnotherCard(string username, string password, string cardNum, string securityCode)
        {
            return Channel.registerAnotherCard(new registerAnotherCardRequest() { username = username, password = password, cardNum = cardNum, securityCode = securityCode }).@return;
        }

        /// <summary>
        /// Each parameter is copied to the request member of the same name. The order on the wire
        /// comes from the members' Order values, not from the parameter order. A new field
        /// therefore needs a member whose Order matches the position the service expects.
        /// </summary>
        public PSTokenResponse createUserWithMobile(string cardNum, string securityCode, int preferredCommType, string email, string mobile, int carrierId, string firstname, string lastname, string address1, string city, string state, string postal, string country, string password, string confirmPassword, PSConsumerSetting[] consumerSettings)
        {
            return Channel.createUserWithMobile(new createUserWithMobileRequest()
            {
                cardNum = cardNum, securityCode = securityCode, preferredCommType = preferredCommType, email = email, mobile = mobile, carrierId = carrierId,
                firstname = firstname, lastname = lastname, address1 = address1, city = city, state = state, postal = postal, country = country,
                password = password, confirmPassword = confirmPassword, consumerSettings = consumerSettings
            }).@return;
        }
    }

    [XmlType(Namespace = "urn:ps.usatech.com")]
    public partial class PSUser
    {
        /// <summary>
        /// Only returnCode and returnMessage are mapped from the reply; XmlSerializer skips any
        /// other elements the service sends instead of failing.
        /// </summary>
        public int returnCode { get; set; }
        public string returnMessage { get; set; }
    }

    [XmlType(Namespace = "urn:ps.usatech.com")]
    public partial class PSTokenResponse
    {
        /// <summary>
        /// Has the same two result fields as PSUser; registerAnotherCard and createUserWithMobile
        /// both return this type.
        /// </summary>
        public int returnCode { get; set; }
        public string returnMessage { get; set; }
    }

    [XmlType(Namespace = "urn:ps.usatech.com")]
    public partial class PSConsumerSetting
    {
        /// <summary>
        /// Both values are sent as strings; an array of these goes out as consumerSettings when a
        /// user is created.
        /// </summary>
        public string settingId { get; set; }
        public string editor { get; set; }
    }

    [MessageContract(WrapperName = "getUser", WrapperNamespace = "urn:ps.usatech.com", IsWrapped = true)]
    public partial class getUserRequest
    {
        /// <summary>
        /// Order 0 and 1 put username before password inside the getUser wrapper, the element
        /// sequence the request is sent in.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 0)] public string username;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 1)] public string password;
    }

    [MessageContract(WrapperName = "getUserResponse", WrapperNamespace = "urn:ps.usatech.com", IsWrapped = true)]
    public partial class getUserResponse
    {
        /// <summary>
        /// The @ prefix lets the C# keyword name the member, so the element read from the reply is
        /// named return.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 0)] public PSUser @return;
    }

    [MessageContract(WrapperName = "registerAnotherCard", WrapperNamespace = "urn:ps.usatech.com", IsWrapped = true)]
    public partial class registerAnotherCardRequest
    {
        /// <summary>
        /// Orders 0 to 3 fix the sequence username, password, cardNum, securityCode inside the
        /// registerAnotherCard wrapper.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 0)] public string username;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 1)] public string password;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 2)] public string cardNum;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 3)] public string securityCode;
    }

    [MessageContract(WrapperName = "registerAnotherCardResponse", WrapperNamespace = "urn:ps.usatech.com", IsWrapped = true)]
    public partial class registerAnotherCardResponse
    {
        /// <summary>
        /// createUserWithMobile and registerAnotherCard in the client unwrap this member and return
        /// it.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 0)] public PSTokenResponse @return;
    }

    [MessageContract(WrapperName = "createUserWithMobile", WrapperNamespace = "urn:ps.usatech.com", IsWrapped = true)]
    public partial class createUserWithMobileRequest
    {
        /// <summary>
        /// Orders 0 to 15 give each member its own position in the createUserWithMobile wrapper,
        /// matching the parameter order of the client method.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 0)] public string cardNum;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 1)] public string securityCode;
        /// <summary>
        /// preferredCommType and carrierId are value types, so they are always present in the
        /// message, even when 0.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 2)] public int preferredCommType;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 3)] public string email;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 4)] public string mobile;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 5)] public int carrierId;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 6)] public string firstname;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 7)] public string lastname;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 8)] public string address1;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 9)] public string city;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 10)] public string state;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 11)] public string postal;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 12)] public string country;
        /// <summary>
        /// password and confirmPassword are both sent as given; the client does not compare them
        /// itself.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 13)] public string password;
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 14)] public string confirmPassword;
        /// <summary>
        /// XmlElement makes each array item a repeated consumerSettings element directly inside the
        /// wrapper, with no enclosing array element; a null or empty array adds none.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 15)] [XmlElement("consumerSettings")] public PSConsumerSetting[] consumerSettings;
    }

    [MessageContract(WrapperName = "createUserWithMobileResponse", WrapperNamespace = "urn:ps.usatech.com", IsWrapped = true)]
    public partial class createUserWithMobileResponse
    {
        /// <summary>
        /// The createUserWithMobile method above returns this member directly.
        /// </summary>
        [MessageBodyMember(Namespace = "urn:ps.usatech.com", Order = 0)] public PSTokenResponse @return;
    }

    public partial class addPromoCodeRequest { }
    public partial class addPromoCodeResponse { }
    public partial class changePasswordRequest { }
    public partial class changePasswordResponse { }
    public partial class createUserRequest { }
    public partial class createUserResponse { }
    public partial class createUserEncryptedRequest { }
    public partial class createUserEncryptedResponse { }
    public partial class createUserKeyedRequest { }
    public partial class createUserKeyedResponse { }
    public partial class getAuthHoldsRequest { }
    public partial class getAuthHoldsResponse { }
    public partial class getChargedCardsRequest { }
    public partial class getChargedCardsResponse { }
    public partial class getConsumerSettingsRequest { }
    public partial class getConsumerSettingsResponse { }
    public partial class getLocationsRequest { }
    public partial class getLocationsResponse { }
    public partial class getLocationsByLocationRequest { }
    public partial class getLocationsByLocationResponse { }
    public partial class getLocationsByUsageRequest { }
    public partial class getLocationsByUsageResponse { }
    public partial class getPostalInfoRequest { }
    public partial class getPostalInfoResponse { }
    public partial class getPrepaidAccountsRequest { }
    public partial class getPrepaidAccountsResponse { }
    public partial class getPrepaidActivitiesRequest { }
    public partial class getPrepaidActivitiesResponse { }
    public partial class getPromoCampaignsRequest { }
    public partial class getPromoCampaignsResponse { }
    public partial class getRegionsRequest { }
    public partial class getRegionsResponse { }
    public partial class getReplenishInfoRequest { }
    public partial class getReplenishInfoResponse { }
    public partial class getReplenishmentsRequest { }
    public partial class getReplenishmentsResponse { }
    public partial class registerAnotherCardEncryptedRequest { }
    public partial class registerAnotherCardEncryptedResponse { }
    public partial class registerAnotherCardKeyedRequest { }
    public partial class registerAnotherCardKeyedResponse { }
    public partial class registerAnotherCreditCardEncryptedRequest { }
    public partial class registerAnotherCreditCardEncryptedResponse { }
    public partial class registerAnotherCreditCardKeyedRequest { }
    public partial class registerAnotherCreditCardKeyedResponse { }
    public partial class requestReplenishRequest { }
    public partial class requestReplenishResponse { }
    public partial class resetPasswordRequest { }
    public partial class resetPasswordResponse { }
    public partial class retokenizeRequest { }
    public partial class retokenizeResponse { }
    public partial class setupReplenishRequest { }
    public partial class setupReplenishResponse { }
    public partial class updateConsumerSettingsRequest { }
    public partial class updateConsumerSettingsResponse { }
    public partial class updateRegionRequest { }
    public partial class updateRegionResponse { }
    public partial class updateReplenishRequest { }
    public partial class updateReplenishResponse { }
    public partial class updateUserRequest { }
    public partial class updateUserResponse { }
    public partial class updateUserWithMobileRequest { }
    public partial class updateUserWithMobileResponse { }
    public partial class verifyUserRequest { }
    public partial class verifyUserResponse { }
}
