/*
 * Adapts one DatabaseDataAccessV2 instance to the kiosk's hardware, service, DEX and
 * financial-storage interfaces, and most public methods forward to a single data-layer call.
 * Serial-port lookup is the path with its own logic: a hardware type string selects a stored
 * hardware record, and its newline-separated search string is parsed into HardwareSearchTerms.
 * getDevicePort then scans Windows Plug and Play devices through WMI for a matching caption and
 * pulls out its COM port name. Options are read and written by the numeric keys in OptionTableIDs,
 * and the DEX and bill-validator lookups also store their result in static fields shared by every
 * instance.
 */
using DBDataLayerV2;
using FinancialManagement;
using KioskUI.Types;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text;
using Talmemex.FinancialManagement;
using SeltaDor;

namespace DBLayerV2Utilities.Utilities
{
    public class DBDataLayerV2Wrapper : iVEHardwareManager, iVEServiceManager, iDEXDataAccess, iFinancialTransactionStorage
    {
        /// <summary>
        /// Created once in the constructor; every database read and write in this class goes
        /// through this object.
        /// </summary>
        private DatabaseDataAccessV2 db;

		private static Logger logger = LogManager.GetCurrentClassLogger();

        public event EventHandler<SQLFailureArgs> SQLConnectionFailure;

        public DBDataLayerV2Wrapper()
        {
            db = new DatabaseDataAccessV2();
        }

        public string getBarcodePort()
        {
            HardwareSearchTerms scannerTerms = getHardwareTerms(HardwareTypes.BarcodeScanner);
            return getDevicePort(scannerTerms);
        }

        /// <summary>
        /// Static, so the last port found by getDEXPort or getBillValidatorPort is visible through
        /// every instance; each holds an empty string after a lookup that found no port.
        /// </summary>
        public static string dexport;
        public static string validatorport;

        /// <summary>
        /// Returns the first Plug and Play device whose caption contains MainSearch and that passes
        /// the DeviceID filters, reduced to a name such as "COM4". If nothing matches, the result
        /// is an empty string.
        /// </summary>
        private string getDevicePort(HardwareSearchTerms terms)
        {
            string searchString = terms.MainSearch;
            string searchString2 = terms.SecondarySearch;
            string exclusion = terms.Exclusion;
            string port = string.Empty;
            string s = "";
            using(ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity"))
            {
                foreach(ManagementObject queryObj in searcher.Get())
                {
                    // Entries without a caption are skipped, since the caption is both the match
                    // target and the source of the port name.
                    if (queryObj["Caption"] == null) continue;
                    s += queryObj["Caption"].ToString() + "\t" + queryObj["DeviceID"].ToString() + "\n";

                    // An empty MainSearch matches every caption, because String.Contains with an
                    // empty string returns true.
                    if (queryObj["Caption"].ToString().Contains(searchString))
                    {
                        // The exclusion and secondary terms are tested against DeviceID, not the
                        // caption; an empty term disables its check.
                        if(exclusion.Length > 0 && queryObj["DeviceID"].ToString().Contains(exclusion))
                        {
                            continue;
                        }
                        if(searchString2.Length > 0 && !queryObj["DeviceID"].ToString().Contains(searchString2))
                        {
                            continue;
                        }
                        StringBuilder builder = new StringBuilder();
                        foreach(PropertyData data in queryObj.Properties)
                        {
                            builder.Append(data.Name);
                            builder.Append('\t');
                            if (data.Value != null)
                            {
                                builder.AppendLine(data.Value.ToString());
                            }
                        }
                        string What = builder.ToString();
                        port = queryObj["Caption"].ToString();
                        // A matching device whose caption has no "COM" ends the whole scan with an
                        // empty result, even if a later device would have matched.
                        if (port.Contains("COM") == false)
                        {
                            return string.Empty;
                        }
                        // Worked example: the caption "USB Serial Port (COM4)" gives "(COM4)" from
                        // the last "(COM", and removing both parentheses leaves "COM4".
                        port = port.Substring(port.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
                        Console.WriteLine("serial port : {0}", queryObj["Caption"]); 
                        
                        return port;
                    }
                }
            }
            // Reached only when no device matched, so port is still empty here.
            return port;
        }

        /// <summary>
        /// Looks up the hardware record by an int type; the HardwareTypes constants are strings, so
        /// calls that pass them bind to the string overload below.
        /// </summary>
        private HardwareSearchTerms getHardwareTerms(int type)
        {
            HardwareSearchTerms terms = new HardwareSearchTerms();
            HardwareInfo info = db.GetHardwareInfo(type);
            string search = info.DeviceSearchString;
            terms.parseSearchTerms(search);
            return terms;
        }

        /// <summary>
        /// A hardware record must exist for the type, because its DeviceSearchString is read with
        /// no null check.
        /// </summary>
        private HardwareSearchTerms getHardwareTerms(string type)
        {
            HardwareSearchTerms terms = new HardwareSearchTerms();
			HardwareInfo info = db.GetHardwareInfo(type);
            string search = info.DeviceSearchString;
            terms.parseSearchTerms(search);
            return terms;
        }

        public string getDEXPort()
        {
            string dexportString = getDEXPortString();
            // Uses the "DexPort" hardware record's search terms and also caches the result in the
            // static dexport field.
            HardwareSearchTerms terms = getHardwareTerms("DexPort");
            dexport = getDevicePort(terms);
            return dexport;
        }

        private string getDEXPortString()
        {
           return "USB Serial Port";
        }
        private string getValidatorIDString()
        {
            return "USB Serial Port";
        }

        public string getBillValidatorPort()
        {
            string validIDString = getValidatorIDString();
            // Uses the "BillValidator" hardware record's search terms and also caches the result
            // in the static validatorport field.
            HardwareSearchTerms terms = getHardwareTerms("BillValidator");
            validatorport = getDevicePort(terms);
            return validatorport;
        }

        /// <summary>
        /// Builds a validator only for the one supported model and returns null otherwise,
        /// including when no hardware record exists.
        /// </summary>
        public iBillValidator getBillValidator()
        {
            iBillValidator val = null;
            HardwareInfo info = db.GetHardwareInfo(HardwareTypes.BillValidator);
            if(info == null)
            {
                return null;
            }
            // The model comparison is exact and case-sensitive, so any other model string leaves
            // val null.
            if(info.Model == "AE2812U5M")
            {
                val = new Talmemex.FinancialManagement.MeiAE2812U5MValidator(false, getBillValidatorPort());
            }
            return val;
        }

        public KioskPlanogramProduct FakeProduct { get; private set; }

        /// <summary>
        /// Writes one Total row for the whole transaction, then one row per unit sold, all linked
        /// by transID.
        /// </summary>
        public void AddSaleData(long transID, int amount, SalesTransaction saleList, DatabaseDataAccessV2.ESalesType type, decimal kioskFee = 0.00M)
        {
            // The Total row takes the passed amount and the kiosk fee; the item rows below always
            // get a zero fee.
            db.AddSale(0, "0", "Total", amount, 0.0M, 0.0M, saleList.SaleTime, (int)DatabaseDataAccessV2.ESalesType.Total, transID, kioskFee);
            foreach (SalesItem item in saleList.Products)
            {
                // Worked example: an item with Quantity 3 and a unit total of 1.50 adds three rows
                // of 150 cents each, since quantity expands into separate rows. item.ID must parse
                // as an int or int.Parse throws.
                for (int i = 0; i < item.Quantity; ++i)
                {
                    db.AddSale(int.Parse(item.ID), item.MachineID, item.SalesIdentifier, item.UnitTotal.DollarsToCents(), (decimal)(item.UnitTax), (decimal)(item.UnitTaxRate), saleList.SaleTime, (int)type, transID, 0.0M);
                }
            }

        }

        /// <summary>
        /// Prefers the stored DeviceID option and falls back to the MAC address of the first
        /// Ethernet interface.
        /// </summary>
        public string getDeviceID()
        {
            Option option = db.GetOption((int)OptionTableIDs.OptionID.DeviceID);
            // The returned option's ID is checked against the one asked for before its value is
            // trusted.
            if(option != null && option.OptionID == (int)OptionTableIDs.OptionID.DeviceID)
            {
                return option.OptionValue;
            }

            // PhysicalAddress.ToString gives the MAC as hex digits with no separators; with no
            // Ethernet interface the result is null, which is logged and returned.
            var macAddress = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();
            if (macAddress == null)
                logger.Error("Cannot determine ethernet interface MAC address for deviceId");

            return macAddress;
        }

        public bool InsertOrUpdateServiceCredential(string service, string username, string password, string endpoint, string cert)
        {
            db.InsertOrUpdateServiceCredential(service, username, password, endpoint, cert);
            
            return true;
        }
        /// <summary>
        /// Registers the service name first and uses its returned ID for the credential row. An ID
        /// of 0 counts as failure, and then no credential is written.
        /// </summary>
        public bool AddServiceCredential(string service, string username, string password, string certificate = null, string endpointURL = null)
        {
            bool success = false;
            int id = db.AddServiceName(service);
            if(id != 0)
            {
                db.AddServiceCredential(username, password, id, certificate, endpointURL);
                success = true;
            }
            return success;
        }

        public bool AddOptionData(string option, string value, int optionID)
        {
            db.UpdateOrAddOption(option, value, optionID);
            return true;
        }

        /// <summary>
        /// Deletes only when a row with a nonzero ID comes back; the method returns true whether or
        /// not anything was removed.
        /// </summary>
        public bool RemoveOption(int optionID)
        {
            Option option = db.GetOption(optionID);
            if(option != null && option.OptionID != 0)
            {
                db.DeleteOption(option.OptionID);
            }
            return true;
        }

        public int getCashSalesValue(string machID, DateTime since)
        {
            return db.getSalesValueByType(machID, DatabaseDataAccessV2.ESalesType.Cash, since);
        }
        public int getCashSalesValue(DateTime since)
        {
            return db.getSalesValueByType(DatabaseDataAccessV2.ESalesType.Cash, since);
        }
        public int getTotalSalesValue(string machID, DateTime since)
        {
            return db.getSalesValueByType(machID, DatabaseDataAccessV2.ESalesType.Total, since);
        }

        /// <summary>
        /// A cashless ID of 'B' returns 0 with no database query; any other value reads the
        /// Cashless sales value.
        /// </summary>
        public int getCashlessSalesValue(string machID, DateTime since, char cashlessID)
        {
            if(cashlessID == 'B')
                return 0;
            return db.getSalesValueByType(machID, DatabaseDataAccessV2.ESalesType.Cashless, since);
        }

        public int getCashSales(string machID, DateTime since)
        {
            return db.getSalesByType(machID, DatabaseDataAccessV2.ESalesType.Cash, since);
        }
        /// <summary>
        /// Same 'B' short-circuit as getCashlessSalesValue, but it returns a sales count rather
        /// than a value.
        /// </summary>
        public int getCashlessSales(string machID, DateTime since, char cashlessID)
        {
            if (cashlessID == 'B')
                return 0;
            return db.getSalesByType(machID, DatabaseDataAccessV2.ESalesType.Cashless, since);
        }

        public int getSales(string selection, string machID, DateTime since)
        {
            return db.getSalesCount(selection, machID, since);
        }

        public int getSalesValue(string selection, string machID, DateTime since)
        {
            return db.getSalesValue(selection, machID, since);
        }

        public DateTime GetLastDexDate(string machID)
        {
            return db.GetLastDexDate(machID);
        }

        public bool AddLastDexDate(DateTime time, string machID)
        {
            db.AddLastDexDate(time, machID);
            return true;
        }

        /// <summary>
        /// With no stored option the result is the Unix epoch start. The stored text is read with
        /// DateTime.Parse, so it must be in a format the current culture accepts.
        /// </summary>
        public DateTime GetLastRemoteAccountingDate()
        {
            Option option = db.GetOption((int)OptionTableIDs.OptionID.LastRemoteAccountingDate);
            if(option != null)
            {
                return DateTime.Parse(option.OptionValue);
            }
            return new DateTime(1970, 1, 1);
        }
        public bool AddLastRemoteAccountingDate(DateTime time)
        {
            try
            {
                // Stores time.ToString() in the current culture's format, which
                // GetLastRemoteAccountingDate parses back. Any exception from the write is
                // swallowed and reported as false.
                db.UpdateOrAddOption("LastRemoteAccountingDate", time.ToString(), (int)OptionTableIDs.OptionID.LastRemoteAccountingDate);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A MagStripeReader hardware record must exist, because its properties are read with no
        /// null check; the same holds for getCashlessModel.
        /// </summary>
        public string getCashlessSerial()
        {
            HardwareInfo info = db.GetHardwareInfo(HardwareTypes.MagStripeReader);
            return info.SerialNumber;
        }
        public string getCashlessModel()
        {
            HardwareInfo info = db.GetHardwareInfo(HardwareTypes.MagStripeReader);
            return info.Model;
        }

        /// <summary>
        /// Unlike the cashless getters, this one checks for a missing record and returns an empty
        /// string.
        /// </summary>
        public string GetHardwareModel(string type)
        {
            HardwareInfo info = db.GetHardwareInfo(type);
            if(info == null)
            {
                return string.Empty;
            }
            return info.Model;
        }

        /// <summary>
        /// Reads the "Financial_Login" credential, which must exist because its fields are read
        /// with no null check.
        /// </summary>
        public VEServiceCredentials getFinancialService()
        {
            ServiceCredential cred = db.GetServiceCredential("Financial_Login");
            return new VEServiceCredentials(cred.Username, cred.Password, cred.CertificateString, cred.EndpointURL);
        }

        public string GetServiceEndpoint(string service)
        {
            ServiceCredential cred = db.GetServiceCredential(service);
            if(cred == null)
            {
                return string.Empty;
            }
            return cred.EndpointURL;
        }

        /// <summary>
        /// Looks the option up by its name "DeviceID" rather than its numeric key and returns empty
        /// when it is missing, with no MAC fallback as in getDeviceID.
        /// </summary>
        public string GetKioskID()
        {
            Option option = db.GetOption("DeviceID");
            if(option == null)
            {
                return string.Empty;
            }
            return option.OptionValue;
        }

        

        public string GetVMSMarketID()
        {
            Option option = db.GetOption("VMSMarketID");
            if(option == null)
            {
                return string.Empty;
            }
            return option.OptionValue;
        }
        
        /// <summary>
        /// Generic option read by numeric ID that returns an empty string when no option is found.
        /// </summary>
        public string getDBOption(int optionID)
        {
            Option option = db.GetOption(optionID);
            if(option == null)
            {
                return string.Empty;
            }
            return option.OptionValue;
        }

        public bool AddDEXEvent(string type, DateTime time, int machid)
        {
            db.AddDexEvent(Convert.ToString(machid), type, time);

            return true;
        }

        /// <summary>
        /// Loads every DEX event and filters in memory, keeping those of the given type with a
        /// timestamp strictly after since.
        /// </summary>
        public int getDEXEventCount(string MachID, DateTime since, string type)
        {
            DexEvent[] events = db.GetAllDexEvents();
            IEnumerable<DexEvent> eventList = from x in events
                                              where x.EventType == type
                                              where x.TimeStamp > since
                                              select x;
            if (eventList == null)
            {
                return 0;
            }
            return eventList.Count();
        }

        public string getSensorBoardPort()
        {
            string val = "0";
            HardwareSearchTerms terms = getHardwareTerms(HardwareTypes.TemperatureSensorBoard);
            val = getDevicePort(terms);

            return val;
        }

        public bool UpdateOrAddHardwareInfo(string hwtype, string Manufacturer, string connectionType, string serial, string model, string search = "", string subsearch = "", string exclusion = "")
        {
            db.UpdateOrAddHardwareInfo(hwtype, Manufacturer, connectionType, serial, model, search, subsearch,exclusion);
            return true;
        }

        /// <summary>
        /// Sums outstanding offline transactions for the masked card data, passing the transaction
        /// type by its enum name: Sale here and LoyaltyRefill in getOutstandingIncome.
        /// </summary>
        public int getOutstandingDebt(string maskedData)
        {
            return db.getOutstandingTransactionsValue(maskedData, OfflineTransactionTypes.Sale.ToString());
        }

        public int getOutstandingIncome(string maskedData)
        {
            return db.getOutstandingTransactionsValue(maskedData, OfflineTransactionTypes.LoyaltyRefill.ToString());
        }

        public bool TokenCardHasPendingTransactions(string cardID)
        {
            return db.TokenCardHasPendingTransactions(cardID);
        }

        /// <summary>
        /// Passes the card data, its length, the KSN and a temporary transaction ID to the data
        /// layer unchanged.
        /// </summary>
        public void StoreOfflineAuth(int amount, string cardData, int dataLen, string ksn, OfflineTransactionTypes type, string maskedData, long tmpTransID)
        {
            db.AddOfflineAuth(amount, cardData, dataLen, ksn, type, maskedData, tmpTransID);
        }

        public void StoreOfflineToken(int amount, string token, string cardID, OfflineTransactionTypes type, string maskedData)
        {
            db.AddOfflineTokenAuth(amount, token, cardID, type, maskedData);
        }

        public void StoreOfflineSale(long transactionID, int amount, string maskedData)
        {
            db.AddOfflineSale(transactionID, amount, maskedData);
        }

        /// <summary>
        /// The cancellation's transaction type is stored by its enum name.
        /// </summary>
        public void StoreOfflineCancellation(long transactionID, TransactionType type)
        {
            db.AddOfflineCancellation(transactionID, type.ToString());
        }

        /// <summary>
        /// Converts data-layer pending auths into FinancialManagement.PendingAuth objects field by
        /// field, mapping RECORD_ID to ID.
        /// </summary>
        public List<FinancialManagement.PendingAuth> GetPendingAuths(OfflineTransactionTypes type)
        {
            List<FinancialManagement.PendingAuth> auths = new List<FinancialManagement.PendingAuth>();
            var data = db.GetPendingAuths(type);
            foreach(DBDataLayerV2.PendingAuth auth in data)
            {
                auths.Add(new FinancialManagement.PendingAuth()
                {
                    ID = auth.RECORD_ID,
                    Amount = auth.Amount,
                    cardData = auth.cardData,
                    DataLen = auth.DataLen,
                    isPending = auth.isPending,
                    KSN = auth.KSN,
                    Timestamp = auth.Timestamp,
                    MaskedData = auth.MaskedData
                });
            }
            return auths;
        }

        /// <summary>
        /// Converts data-layer pending tokens into FinancialManagement.PendingToken objects; cardID
        /// supplies both the cardID and CustomerID fields.
        /// </summary>
        public List<FinancialManagement.PendingToken> GetPendingTokens(OfflineTransactionTypes type)
        {
            List<FinancialManagement.PendingToken> auths = new List<FinancialManagement.PendingToken>();
            var data = db.GetPendingTokenAuths(type);
            foreach(DBDataLayerV2.PendingToken token in data)
            {
                auths.Add(new FinancialManagement.PendingToken()
                {
                    ID = token.ID,
                    Amount = token.Amount,
                    cardID = token.cardID,
                    Token = token.Token,
                    CustomerID = token.cardID,
                    Timestamp = token.Timestamp,
                    MaskedData = token.MaskedData
                });
            }
            return auths;
        }
        /// <summary>
        /// Converts each data-layer pending cancellation into a
        /// FinancialManagement.PendingCancellation with the same five fields.
        /// </summary>
        public List<FinancialManagement.PendingCancellation> GetPendingCancellations()
        {
            List<FinancialManagement.PendingCancellation> cancellations = new List<FinancialManagement.PendingCancellation>();
            var data = db.GetPendingCancellations();
            foreach(DBDataLayerV2.PendingCancellation cancellation in data)
            {
                cancellations.Add(new FinancialManagement.PendingCancellation()
                {
                    TransactionID = cancellation.TransactionID,
                    Amount = cancellation.Amount,
                    isPending = cancellation.isPending,
                    Timestamp = cancellation.Timestamp,
                    MaskedData = cancellation.MaskedData
                });
            }
            return cancellations;
        }

        public List<FinancialManagement.PendingSale> GetPendingSales()
        {
            List<FinancialManagement.PendingSale> sales = new List<FinancialManagement.PendingSale>();
            foreach(DBDataLayerV2.PendingCancellation sale in db.GetPendingCancellations())
            {
                sales.Add(new FinancialManagement.PendingSale()
                {
                    TransactionID = sale.TransactionID,
                    Amount = sale.Amount,
                    isPending = sale.isPending,
                    Timestamp = sale.Timestamp,
                    MaskedData = sale.MaskedData
                });
            }
            return sales;
        }

        public void DeleteOldPendingAuths(DateTime since)
        {
            db.DeleteOldPendingAuths(since);
        }

        public void DeleteOldPendingSales(DateTime since)
        {
            db.DeleteOldPendingSales(since);
        }

        public void CompleteOfflineCancellation(long transactionID)
        {
            db.CompleteOfflineCancellation(transactionID);
        }

        public void CompleteOfflineSale(long transactionID)
        {
            db.CompleteOfflineCancellation(transactionID);
        }

        /// <summary>
        /// Offline auths and token auths are completed by their Guid record ID, while sales and
        /// cancellations are completed by transaction ID.
        /// </summary>
        public void CompleteOfflineAuth(Guid id)
        {
            db.CompleteOfflineAuth(id);
        }

        public void CompleteOfflineTokenAuth(Guid id)
        {
            db.CompleteOfflineTokenAuth(id);
        }

        

        public void AddFingerPrint(string data, string phone)
        {
            db.AddFingerPrint(data, phone);
        }
        public void UpdateFingerprint(FingerPrintRecord rec)
        {
            db.UpdateFingerPrint(rec);
        }

        /// <summary>
        /// Returns new FingerPrintRecord objects with the five fields copied, rather than the
        /// instances the data layer returned.
        /// </summary>
        public FingerPrintRecord[] GetFingerPrints(string pin)
        {
            List<FingerPrintRecord> recs = new List<FingerPrintRecord>();
           FingerPrintRecord[] dbRecs = db.GetFingerPrints(pin);
            foreach(FingerPrintRecord rec in dbRecs)
            {
                recs.Add(new FingerPrintRecord()
                {
                    FingerPrint = rec.FingerPrint,
                    ID = rec.ID,
                    PIN = rec.PIN,
                    LastUsed = rec.LastUsed,
                    PaymentMethods = rec.PaymentMethods
                });
            }
            return recs.ToArray();
        }

        public FingerPrintRecord GetFingerprint(long fpID)
        {
            return db.GetFingerprint(fpID);
        }

        public int GetTokenCount(string cardID)
        {
            return db.GetTokenCount(cardID);
        }

        /// <summary>
        /// The token is tied to both a card ID and a fingerprint ID (printID), which the delete
        /// methods below use as keys.
        /// </summary>
        public void AddOrUpdateToken(string cardID, string token, string masked, long printID, string consumerID)
        {
            db.AddOrUpdateToken(cardID, token, masked, printID, consumerID);
        }

        public void DeleteFingerprint(long fpID)
        {
            db.DeleteFingerprint(fpID);
        }

        /// <summary>
        /// Removes the one token matching both fingerprint ID and card ID, whereas DeleteTokens
        /// removes all tokens for the fingerprint ID.
        /// </summary>
        public void DeleteToken(long fpID, string cardID)
        {
            db.DeleteToken(fpID, cardID);
        }
        
        public void DeleteTokens(long fpID)
        {
            db.DeleteTokens(fpID);
        }
    }
}
