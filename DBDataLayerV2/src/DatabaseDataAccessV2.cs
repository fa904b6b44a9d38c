/*
 * Wraps the Entity Framework context EvtaVanDBContextV2 with one public method per database
 * operation: products, hardware info, service credentials, offline payment queues, logs, options,
 * sales totals, dex events, fingerprints and card tokens, plus a pair of string encryption
 * helpers. Each database method opens its own context in a using block and disposes it before
 * returning, so no tracked entity or connection outlives a call and no state besides the logger
 * and the dispose handle is shared between calls. Most methods catch exceptions, log them through
 * the class logger and return a default (0, -1, null, an empty array or an empty object). The
 * offline queue readers, the DeleteOld methods, TokenCardHasPendingTransactions and the encryption
 * methods let exceptions reach the caller. Offline payments move through a pending flag: Add
 * methods insert rows with isPending true, Get methods read the pending rows, Complete methods
 * clear the flag, and DeleteOld methods purge rows by timestamp.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Entity.Validation;
using System.Runtime.InteropServices;
using NLog;
using SeltaDor;
using System.Security.Cryptography;
using System.IO;

namespace DBDataLayerV2
{
    /// <summary>
    /// An instance can serve any number of calls because every method builds and disposes its own
    /// context; disposing the instance releases only the handle field, not any database resource.
    /// </summary>
    public class DatabaseDataAccessV2 : IDisposable
    {
        /// <summary>
        /// Set once Dispose(true) has run, so a second Dispose call returns early instead of
        /// disposing the handle again.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// One logger per class, shared by every catch block below; each failure is logged with its
        /// exception before a default result is returned.
        /// </summary>
        private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Wraps IntPtr.Zero with ownsHandle true, so it holds no real file; it exists so the
        /// dispose pattern has a managed resource to release.
        /// </summary>
        private SafeHandle handle = new SafeFileHandle(IntPtr.Zero, true);

        #region IDisposable Methods

        public void Dispose()
        {
            // Managed cleanup runs first; the finalizer is then suppressed because nothing is left
            // for it to release.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless: only the first call reaches the handle.
            if (disposed)
                return;

            // The handle is released only on the explicit Dispose path; with disposing false the
            // method just sets the flag.
            if (disposing)
            {
                handle.Dispose();
            }
            disposed = true;
        }

        #endregion

        #region Product Methods

        public Product[] GetAllProducts()
        {
            // Results are gathered here outside the try, so on a failure part way through, the
            // products read before the exception are still returned.
            List<Product> products = new List<Product>();
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    // Areas are loaded into memory once (the list below) so each product's area
                    // lookup is a list search rather than another database query.
                    var areas = from x in db.Areas select x;

                    // Projects every product with its own barcode subquery, matched on ProductID;
                    // the subquery is enumerated separately for each product inside the loop.
                    var pBarcodes = from p in db.tblProducts
                                    select new
                                    {
                                        pr = p,
                                        bList = (from b in db.tblProductBarcodes where p.ProductID == b.ProductID select b)
                                    };

                    // One list is reused for all products; it is cleared at the start of each
                    // pass, and ToArray copies its contents, so earlier products keep their own
                    // barcode arrays.
                    List<ProductBarcode> barcodes = new List<ProductBarcode>();
                    var list = areas.ToList();

                    foreach (var p in pBarcodes)
                    {
                        barcodes.Clear();
                        Product prod = new Product();
                        //Core Product info
                        prod.ProductID = p.pr.ProductID;
                        prod.Name = p.pr.Name;
                        // AreaID on the returned product holds the area's name, not its numeric
                        // Id; for example a product with AreaId 4 and an area row {Id 4, Name
                        // "North"} gets AreaID "North".
                        var area = list.FirstOrDefault(x => x.Id == p.pr.AreaId);

                        if (area != null)
                        {
                            prod.AreaID = area.Name;
                        }
                        else
                        {
                            // Products whose AreaId matches no area get an empty string rather
                            // than null.
                            prod.AreaID = string.Empty;
                        }

                        prod.Price = p.pr.Price;
                        prod.Tax = p.pr.Tax;
                        prod.TaxRate = p.pr.TaxRate;

                        //Add barcodes to each product
                        foreach (var b in p.bList)
                        {
                            // A barcode row with a null ProductID is carried over with ProductID
                            // 0.
                            ProductBarcode pB = new ProductBarcode(b.RecordID, b.ProductID.GetValueOrDefault(), b.Barcode);
                            barcodes.Add(pB);
                        }

                        // Products with no barcodes keep whatever ProductBarcodes value a new
                        // Product has; the array is assigned only when at least one barcode was
                        // read.
                        if (barcodes.Count > 0)
                        {
                            prod.ProductBarcodes = barcodes.ToArray();
                        }

                        products.Add(prod);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return products.ToArray();
        }

        #endregion Product

        #region Hardware Info

        /// <summary>
        /// Gets or creates the manufacturer, hardware type and connection type rows by their text
        /// values, then gets or creates the single hardware info row for that hardware type and
        /// writes the remaining fields into it.
        /// </summary>
        public void UpdateOrAddHardwareInfo(string hwtype, string Manufacturer, string connectionType, string serial, string model, string search, string subsearch, string exclusion)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    //Check manufacturer
                    var manufacturer = db.tblManufactures.Where(x => x.Name == Manufacturer).FirstOrDefault();
                    if (manufacturer == null)
                    {
                        //Add manufacturer
                        manufacturer = db.tblManufactures.Add(new tblManufacturer_Manufacturer() { Name = Manufacturer });
                        // Saved right away so the new manufacturer row exists in the database
                        // before the hardware info row refers to it.
                        db.SaveChanges();
                    }
                    //Check hw type
                    var type = db.tblHardwareTypes.Where(x => x.HardwareType == hwtype).FirstOrDefault();
                    if (type == null)
                    {
                        type = db.tblHardwareTypes.Add(new tblHardwareTypes_Hardware() { HardwareType = hwtype });
                        // Saving here fills in the generated HardwareID, which the hardware info
                        // lookup and insert below use as their key.
                        db.SaveChanges();
                    }

                    //Check ConnType
                    var conn = db.tblConnectionTypes.Where(x => x.ConnectionType == connectionType).FirstOrDefault();
                    if (conn == null)
                    {
                        conn = db.tblConnectionTypes.Add(new tblConnectionTypes_Connection() { ConnectionType = connectionType });
                        // Saved so conn.ConnectionID holds the generated ID before it is copied
                        // onto the hardware info row.
                        db.SaveChanges();
                    }

                    //Update Hardware Info
                    var hwrec = db.tblHardwareInfo.Where(x => x.HardwareID == type.HardwareID).FirstOrDefault();
                    if (hwrec == null)
                    {
                        // The manufacturer is attached only when the row is created; an update of
                        // an existing row leaves its manufacturer unchanged even if a different
                        // one is passed.
                        hwrec = db.tblHardwareInfo.Add(new tblHardwareInfo_HardwareInfo() { HardwareID = type.HardwareID, MFG = manufacturer });
                    }
                    hwrec.ConnectionID = conn.ConnectionID;
                    hwrec.SerialNumber = serial;
                    hwrec.Model = model;
                    // Joins the three strings with newline separators; for example search "USB",
                    // subsearch "HID" and exclusion "KBD" give "USB\nHID\nKBD". A null argument
                    // formats as an empty segment.
                    hwrec.DeviceSearchString = string.Format("{0}\n{1}\n{2}", search, subsearch, exclusion);

                    //Save changes to db
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                string exceptMsg = "";
                if (ex.GetType() == typeof(DbEntityValidationException))
                {
                    DbEntityValidationException ent = ex as DbEntityValidationException;
                    foreach (var error in ent.EntityValidationErrors)
                    {
                        foreach (var err in error.ValidationErrors)
                        {
                            exceptMsg += String.Format(@"Property: {0}, Error: {1} | ", err.PropertyName, err.ErrorMessage);
                        }
                    }
                }
                else
                {
                    exceptMsg = ex.Message;
                }

                // The failure is logged and not rethrown, so the caller gets no sign that the save
                // did not happen.
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        public HardwareInfo GetHardwareInfo(int hardwareInfoID)
        {
            // Created before the query, so the caller always gets a non-null object; when no row
            // matches, every field keeps its default.
            HardwareInfo hardwareInfo = new HardwareInfo();
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var rec = db.tblHardwareInfo.Where(x => x.RecordID == hardwareInfoID).FirstOrDefault();
                    if (rec != null)
                    {
                        //Validate that values exist first
                        var manufacturer = db.tblManufactures.Where(x => x.MFGID == rec.MFGID).FirstOrDefault();
                        var conn = db.tblConnectionTypes.Where(x => x.ConnectionID == rec.ConnectionID).FirstOrDefault();
                        var hwtype = db.tblHardwareTypes.Where(x => x.HardwareID == rec.HardwareID).FirstOrDefault();

                        // The manufacturer, connection type and hardware type are filled only when
                        // all three rows exist; if any is missing, all three stay unset while the
                        // model, serial and search string are still copied.
                        if (manufacturer != null && conn != null && hwtype != null)
                        {
                            hardwareInfo.MFG = new Manufacturer(rec.MFG.MFGID, rec.MFG.Name);
                            hardwareInfo.ConnType = new ConnectionType(rec.Connection.ConnectionID, rec.Connection.ConnectionType);
                            hardwareInfo.HWType = new HardwareType(rec.Hardware.HardwareID, rec.Hardware.HardwareType);
                        }
                        // The search string comes back in the newline-joined form written by
                        // UpdateOrAddHardwareInfo.
                        hardwareInfo.DeviceSearchString = rec.DeviceSearchString;
                        hardwareInfo.Model = rec.Model;
                        hardwareInfo.SerialNumber = rec.SerialNumber;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return hardwareInfo;
        }

        /// <summary>
        /// Finds the first hardware info row whose hardware type text matches, then reads it
        /// through the ID overload using a second context.
        /// </summary>
        public HardwareInfo GetHardwareInfo(string hardwareType)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var rec = db.tblHardwareInfo.Where(x => x.Hardware.HardwareType == hardwareType).FirstOrDefault();
                    if (rec != null)
                    {
                        return GetHardwareInfo(rec.RecordID);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            // Unlike the ID overload, this returns null both when no row matches and when the
            // lookup fails.
            return null;
        }

        #endregion

        #region Service Credentials

        /// <summary>
        /// Returns the ID of the service name row, creating the row when none has this name; with
        /// duplicate names the first match is returned.
        /// </summary>
        public int AddServiceName(string name)
        {
            // Stays 0 if the lookup or insert fails, so 0 tells the caller nothing was found or
            // created.
            int ID = 0;

            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var sn = db.tblServiceNames.Where(s => s.Name == name).FirstOrDefault();

                    if (sn == null)
                    {
                        sn = new tblServiceNames_ServiceName();
                        sn.Name = name;
                        db.tblServiceNames.Add(sn);
                        // Saving fills in the generated ServiceNameID that is read into ID below.
                        db.SaveChanges();
                    }

                    ID = sn.ServiceNameID;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return ID;
        }

        /// <summary>
        /// Loads every credential joined to its service name and searches in memory, returning the
        /// credential's RecordID, not the service name ID; -1 means no credential is linked to a
        /// service with that name.
        /// </summary>
        public int GetServiceID(string name)
        {
            var rec = GetAllServiceCredentials().Where(x => x.NameOfService.Name == name).FirstOrDefault();

            return (rec == null) ? -1 : rec.RecordID;
        }


        /// <summary>
        /// Upserts the credential for a service given by name: the service name row is created when
        /// missing, and the first credential linked to it is overwritten or a new one is added.
        /// </summary>
        public void InsertOrUpdateServiceCredential(string service, string username, string password, string endpoint, string cert)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var sn = db.tblServiceNames.Where(x => x.Name == service).FirstOrDefault();

                    if (sn == null)
                    {
                        sn = new tblServiceNames_ServiceName();
                        sn.Name = service;
                        db.tblServiceNames.Add(sn);
                        // Saved so sn.ServiceNameID holds a real ID before it is used to look up
                        // and link the credential.
                        db.SaveChanges();
                    }

                    // Only the first credential for the service is ever updated, so repeated calls
                    // keep one credential per service rather than adding more.
                    var rec = db.tblServiceCredentials.Where(x => x.ServiceNameID == sn.ServiceNameID).FirstOrDefault();

                    if (rec == null)
                    {
                        rec = new tblServiceCredentials_ServiceCredential();
                        db.tblServiceCredentials.Add(rec);
                    }

                    // Set for both the new and the existing record; all five fields are replaced
                    // on every call, including with nulls.
                    rec.ServiceNameID = sn.ServiceNameID;
                    rec.Username = username;
                    rec.Password = password;
                    rec.EndpointURL = endpoint;
                    rec.CertificateString = cert;
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        /// <summary>
        /// Like InsertOrUpdateServiceCredential but keyed by an existing service name ID; the
        /// credential is written only when that service name row is found.
        /// </summary>
        public void AddServiceCredential(string username, string password, int serviceNameID, string certificate=null, string endpointURL=null)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var sn = db.tblServiceNames.Where(x => x.ServiceNameID == serviceNameID).FirstOrDefault();
                    var rec = db.tblServiceCredentials.Where(x => x.ServiceNameID == sn.ServiceNameID).FirstOrDefault();

                    if (sn != null)
                    {
                        if (rec == null)
                        {
                            rec = new tblServiceCredentials_ServiceCredential();
                            // The new credential is linked through the navigation property rather
                            // than by setting the foreign key value.
                            rec.ServiceName = sn;
                            db.tblServiceCredentials.Add(rec);
                        }

                        // Null certificate and endpoint are stored as empty strings, so reads
                        // never see null in these two columns from this method.
                        rec.CertificateString = (certificate == null) ? "" : certificate;
                        rec.EndpointURL = (endpointURL == null) ? "" : endpointURL;
                        rec.Password = password;
                        rec.Username = username;
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        public ServiceCredential GetServiceCredential(int serviceCredentialID)
        {
            // Returned as-is when no credential matches or a failure is logged, so callers get an
            // object with default fields rather than null.
            ServiceCredential serviceCredential = new ServiceCredential();
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var rec = db.tblServiceCredentials.Where(x => x.ServiceCredentialID == serviceCredentialID).FirstOrDefault();
                    var sn = db.tblServiceNames.Where(x => x.ServiceNameID == rec.ServiceName.ServiceNameID).FirstOrDefault();

                    // Fields are copied only when both the credential and its service name were
                    // found.
                    if (rec != null && sn != null)
                    {
                        serviceCredential.RecordID = rec.ServiceCredentialID;
                        serviceCredential.NameOfService = new ServiceName(sn.ServiceNameID, sn.Name);
                        serviceCredential.Username = rec.Username;
                        serviceCredential.Password = rec.Password;
                        serviceCredential.CertificateString = rec.CertificateString;
                        serviceCredential.EndpointURL = rec.EndpointURL;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return serviceCredential;
        }

        /// <summary>
        /// Reports "not found" by returning a credential whose NameOfService is ID 0 with an empty
        /// name; the same marker is returned for a missing service, a missing credential and a
        /// failure.
        /// </summary>
        public ServiceCredential GetServiceCredential(string serviceName)
        {
            ServiceCredential svc = new ServiceCredential();
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var sn = db.tblServiceNames.Where(x => x.Name == serviceName).FirstOrDefault();

                    if (sn == null)
                    {
                        svc.NameOfService = new ServiceName(0, string.Empty);
                        return svc;
                    }

                    // Only the first credential linked to the service name is read.
                    var rec = db.tblServiceCredentials.Where(x => x.ServiceNameID == sn.ServiceNameID).FirstOrDefault();

                    if (rec == null)
                    {
                        svc.NameOfService = new ServiceName(0, string.Empty);
                        return svc;
                    }

                    // RecordID is not set by this overload, unlike the ID overload; only the
                    // service name and the four credential fields are filled.
                    svc.NameOfService = new ServiceName(rec.ServiceNameID, rec.ServiceName.Name);
                    svc.Username = rec.Username;
                    svc.Password = rec.Password;
                    svc.EndpointURL = rec.EndpointURL;
                    svc.CertificateString = rec.CertificateString;

                    return svc;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
                svc.NameOfService = new ServiceName(0, string.Empty);
                return svc;
            }
        }
        /// <summary>
        /// Reads every credential with its service name; results are collected before the try so a
        /// failure returns the rows read so far.
        /// </summary>
        public ServiceCredential[] GetAllServiceCredentials()
        {
            List<ServiceCredential> servCreds = new List<ServiceCredential>();
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    // Two from clauses with a where on the shared ID act as an inner join:
                    // credentials whose service name row is missing are left out of the result.
                    var query = from x in db.tblServiceCredentials
                                from y in db.tblServiceNames
                                where x.ServiceNameID == y.ServiceNameID
                                select new { sc = x, sn = y };

                    foreach (var curVal in query)
                    {
                        ServiceCredential temp = new ServiceCredential();

                        temp.RecordID = curVal.sc.ServiceCredentialID;
                        temp.NameOfService = new ServiceName(curVal.sn.ServiceNameID, curVal.sn.Name);
                        temp.Username = curVal.sc.Username;
                        temp.Password = curVal.sc.Password;
                        temp.CertificateString = curVal.sc.CertificateString;
                        temp.EndpointURL = curVal.sc.EndpointURL;
                        servCreds.Add(temp);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return servCreds.ToArray();
        }


        #endregion

        #region Offline Transactions

        /// <summary>
        /// Queues a card authorization made while offline as a pending row under a new GUID;
        /// GetPendingAuths later reads it back by transaction type and CompleteOfflineAuth clears
        /// it.
        /// </summary>
        public void AddOfflineAuth(int amount, string cardData, int dataLen, string ksn, OfflineTransactionTypes type, string maskedData, long tmpTransID)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var record = new tblDelayedAuths_DelayedAuths()
                    {
                        RECORD_ID = Guid.NewGuid(),
                        Amount = amount,
                        isPending = true,
                        Timestamp = DateTime.Now,
                        cardData = cardData,
                        DataLen = dataLen,
                        KSN = ksn,
                        TransType = type.ToString(),
                        MaskedData = maskedData,
                        tmpTransID = tmpTransID
                    };

                    db.tblDelayedAuths.Add(record);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "There was an error adding the offline authorization.");
            }
        }

        /// <summary>
        /// Adds at most one delayed sales row per transaction ID: if any row with this ID already
        /// exists, nothing is written.
        /// </summary>
        public void AddOfflineCancellation(long transactionID, string transactionType)
        {
            try
            {
                //Cancellation records do not need authorization upon comeback online. This record is to issue a void to the device if it recovers.
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var record = db.tblDelayedSales.Where(x => x.TransactionID == transactionID).FirstOrDefault();

                    if (record == null)
                    {
                        // The transaction type text is stored in the MaskedData column and Amount
                        // is left at its default; cancellation rows share tblDelayedSales with
                        // offline sales.
                        record = new tblDelayedSales_DelayedSales() { RECORD_ID = Guid.NewGuid(), isPending = true, Timestamp = DateTime.Now, TransactionID = transactionID, MaskedData = transactionType };
                        db.tblDelayedSales.Add(record);
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        /// <summary>
        /// Always inserts a new pending row, even when a row with the same transaction ID exists,
        /// unlike AddOfflineCancellation.
        /// </summary>
        public void AddOfflineSale(long transactionID, int amount, string maskedData)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    db.tblDelayedSales.Add(new tblDelayedSales_DelayedSales() { RECORD_ID = Guid.NewGuid(), isPending = true, Timestamp = DateTime.Now, TransactionID = transactionID, Amount = amount, MaskedData = maskedData });
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        /// <summary>
        /// Returns every pending row in tblDelayedSales, which includes both cancellations and
        /// offline sales because both are stored there. Exceptions are not caught here.
        /// </summary>
        public List<PendingCancellation> GetPendingCancellations()
        {
            List<PendingCancellation> pendingCancels = new List<PendingCancellation>();

            using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
            {
                var records = db.tblDelayedSales.Where(x => x.isPending == true);

                if (records != null)
                {
                    foreach (var rec in records)
                    {
                        pendingCancels.Add(new PendingCancellation()
                        {
                            TransactionID = rec.TransactionID,
                            Amount = rec.Amount,
                            isPending = rec.isPending,
                            Timestamp = rec.Timestamp,
                            MaskedData = rec.MaskedData
                        });
                    }
                }
            }
            return pendingCancels;
        }

        /// <summary>
        /// Returns pending token authorizations of the given transaction type, matched by the enum
        /// name as stored by AddOfflineTokenAuth. Exceptions reach the caller.
        /// </summary>
        public List<PendingToken> GetPendingTokenAuths(OfflineTransactionTypes type)
        {
            List<PendingToken> pendingToks = new List<PendingToken>();

            using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
            {
                var records = db.tblDelayedTokenAuths.Where(x => x.isPending == true && x.TransType == type.ToString());

                if (records != null)
                {
                    foreach (var rec in records)
                    {
                        pendingToks.Add(new PendingToken()
                        {
                            ID = rec.RECORD_ID,
                            Amount = rec.Amount,
                            cardID = rec.CardID,
                            Token = rec.Token,
                            Timestamp = rec.Timestamp,
                            MaskedData = rec.MaskedData
                        });
                    }
                }
            }
            return pendingToks;
        }

        /// <summary>
        /// Returns pending card authorizations of one transaction type, with their card data and
        /// KSN; the TransType column is compared with the enum name. Exceptions reach the caller.
        /// </summary>
        public List<PendingAuth> GetPendingAuths(OfflineTransactionTypes type)
        {
            List<PendingAuth> pendingAuths = new List<PendingAuth>();

            using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
            {
                var records = db.tblDelayedAuths.Where(x => x.isPending == true && x.TransType == type.ToString());

                if (records != null)
                {
                    foreach (var rec in records)
                    {
                        pendingAuths.Add(new PendingAuth()
                        {
                            RECORD_ID=rec.RECORD_ID,
                            Amount=rec.Amount,
                            cardData=rec.cardData,
                            DataLen=rec.DataLen,
                            isPending=rec.isPending,
                            KSN=rec.KSN,
                            Timestamp=rec.Timestamp,
                            MaskedData = rec.MaskedData
                        });
                    }
                }
            }

            return pendingAuths;
        }

        /// <summary>
        /// Deletes only completed authorizations (isPending false) stamped at or before the given
        /// time; pending ones are kept no matter how old. Exceptions reach the caller.
        /// </summary>
        public void DeleteOldPendingAuths(DateTime since)
        {
            using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
            {
                //Remove old auth records
                var records = db.tblDelayedAuths.Where(x => x.Timestamp <= since && x.isPending == false);
                db.tblDelayedAuths.RemoveRange(records);
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Unlike DeleteOldPendingAuths, removes every delayed sales row at or before the given
        /// time whether or not it is still pending.
        /// </summary>
        public void DeleteOldPendingSales(DateTime since)
        {
            using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
            {
                var records = db.tblDelayedSales.Where(x => x.Timestamp <= since);
                db.tblDelayedSales.RemoveRange(records);
                db.SaveChanges();
            }
        }


        /// <summary>
        /// Marks one token authorization done and blanks its stored token; the row stays, so it no
        /// longer appears in pending reads or counts.
        /// </summary>
        public void CompleteOfflineTokenAuth(Guid id)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var tok = db.tblDelayedTokenAuths.Where(x => x.RECORD_ID == id).FirstOrDefault();

                    if (tok != null)
                    {
                        // The token is cleared together with the flag, so a completed row no
                        // longer holds the payment token.
                        tok.Token = string.Empty;
                        tok.isPending = false;
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        public void CompleteOfflineAuth(Guid id)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    // Looks up the authorization by its GUID; an unknown ID changes nothing.
                    var sale = db.tblDelayedAuths.Where(x => x.RECORD_ID == id).FirstOrDefault();

                    if (sale != null)
                    {
                        // Card data and KSN are blanked when the authorization completes, so only
                        // masked data and amounts remain on the row.
                        sale.cardData = string.Empty;
                        sale.KSN = string.Empty;
                        sale.isPending = false;
                        db.SaveChanges();
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Clears the pending flag on every delayed sales row with this transaction ID, so a sale
        /// and a cancellation sharing the ID are both completed.
        /// </summary>
        public void CompleteOfflineCancellation(long transactionID)
        {
            try
            {
                //Cancellation records do not need authorization upon comeback online. This record is to issue a void to the device if it recovers.
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var records = db.tblDelayedSales.Where(x => x.TransactionID == transactionID);

                    if (records != null)
                    {
                        foreach (var rec in records)
                        {
                            rec.isPending = false;
                        }
                        // One save covers all rows changed in the loop; with no matching rows it
                        // saves nothing.
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "CompleteOfflineCancellation - An unhandled exception has occurred");
            }
        }

        /// <summary>
        /// Queues a pending token authorization under a new GUID, with the transaction type stored
        /// by enum name for later filtering.
        /// </summary>
        public void AddOfflineTokenAuth(int amount, string token, string cardID, OfflineTransactionTypes type, string maskedData)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var record = new tblDelayedTokenAuths_DelayedTokenAuths() { Amount = amount, isPending = true, TransType = type.ToString(), RECORD_ID = Guid.NewGuid(), MaskedData= maskedData, CardID = cardID, Token = token, Timestamp = DateTime.Now };
                    db.tblDelayedTokenAuths.Add(record);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");

            }
        }

        #endregion


        #region Log functions

        public Log GetLog(int logId)
        {
            // Falls back to an empty Log both when the ID is not found and when the query fails,
            // so this method never returns null.
            Log log;
            using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
            {
                try
                {
                    var result = db.tblLogs.Where(x => x.Id == logId).FirstOrDefault();

                    if (result != null)
                    {
                        log = new Log(result.Id, result.LogLevel, result.LogType, result.EventLevel, result.Timestamp, result.Message, result.Note, result.Metadata, result.ExceptionData);
                    }
                    else
                    {
                        log = new Log();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Error: Log file not found");
                    log = new Log();
                }
            }

            return log;
        }

        public Log[] GetAllLogs()
        {
            // Returns all log rows unfiltered and unordered; on a failure the rows read so far are
            // returned.
            List<Log> logs = new List<Log>();
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var result = from x in db.tblLogs select x;

                    foreach (var rec in result)
                    {
                        Log log = new Log(rec.Id, rec.LogLevel, rec.LogType, rec.EventLevel, rec.Timestamp, rec.Message, rec.Note, rec.Metadata, rec.ExceptionData);
                        logs.Add(log);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return logs.ToArray();
        }

        /// <summary>
        /// Returns one page of logs plus the total row count; only the first true flag in the order
        /// errorLevel, warnLevel, logType, eventLevel, timestamp picks the sort, and Ascending
        /// reverses its direction.
        /// </summary>
        public LogList GetAllLogs(int start, int end, bool errorLevel, bool warnLevel, bool logType, bool eventLevel, bool timestamp, bool Ascending = false)
        {
            List<Log> logs = new List<Log>();
            int totalCount = 0;
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var result = from x in db.tblLogs select x;
                    // Counted before sorting and paging, so totalCount is the number of all logs,
                    // not of the page.
                    totalCount = result.Count();

                    if (Ascending)
                    {
                        if (errorLevel)
                        {
                            // Ordering by a boolean puts false before true, so ascending puts
                            // ERROR rows last, after WARN, each group by oldest time first.
                            result = result.OrderBy(x => x.LogLevel == "ERROR").ThenBy(y => y.LogLevel == "WARN").ThenBy(z => z.Timestamp);
                        }
                        else if (warnLevel)
                        {
                            result = result.OrderBy(x => x.LogLevel == "WARN").ThenBy(z => z.Timestamp);
                        }
                        else if (logType)
                        {
                            result = result.OrderBy(x => x.LogType).ThenBy(y => y.Timestamp);
                        }
                        else if (eventLevel)
                        {
                            result = result.OrderBy(x => x.EventLevel).ThenBy(y => y.Timestamp);
                        }
                        else if (timestamp)
                        {
                            result = result.OrderBy(x => x.Timestamp);
                        }
                    }
                    else
                    {
                        if (errorLevel)
                        {
                            // Descending puts ERROR rows first, then WARN, then the rest, each
                            // group newest first.
                            result = result.OrderByDescending(x => x.LogLevel == "ERROR").ThenByDescending(y => y.LogLevel == "WARN").ThenByDescending(z => z.Timestamp);
                        }
                        else if (warnLevel)
                        {
                            result = result.OrderByDescending(x => x.LogLevel == "WARN").ThenByDescending(z => z.Timestamp);
                        }
                        else if (logType)
                        {
                            // The ascending logType branch sorts by the LogType text; this
                            // descending branch reverses that text order, with newest first within
                            // each type.
                            result = result.OrderByDescending(x => x.LogType).ThenByDescending(y => y.Timestamp);
                        }
                        else if (eventLevel)
                        {
                            // The descending branch ranks EXCEPTION first and CRITICAL next; the
                            // ascending eventLevel branch instead sorts by the EventLevel text.
                            result = result.OrderByDescending(x => x.EventLevel == "EXCEPTION").ThenByDescending(y => y.EventLevel == "CRITICAL").ThenByDescending(z => z.Timestamp);
                        }
                        else if (timestamp)
                        {
                            result = result.OrderByDescending(x => x.Timestamp);
                        }
                    }


                    if (!(errorLevel || warnLevel || logType || eventLevel || timestamp))
                    {
                        // Entity Framework requires an ordered query before Skip, so with no sort
                        // flag set the rows are ordered by Id.
                        result = result.OrderBy(x => x.Id);
                    }
                    // Skips start rows and then takes up to end rows, so end acts as a page size;
                    // start 20 and end 10 return rows 21 to 30 in the chosen order.
                    result = result.Skip(start).Take(end);
                    foreach (var rec in result)
                    {
                        Log log = new Log(rec.Id, rec.LogLevel, rec.LogType, rec.EventLevel, rec.Timestamp, rec.Message, rec.Note, rec.Metadata, rec.ExceptionData);
                        logs.Add(log);
                    }
                    if (logs.Count() < 1)
                    {
                        // An empty page still returns one default Log, so callers receive at least
                        // one element unless the query failed.
                        logs.Add(new Log());
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
                // On a failure the array is emptied, while totalCount keeps whatever value was set
                // before the exception.
                logs.Clear();
            }
            return new LogList(logs.ToArray(), totalCount);
        }

        public void DeleteLogsFromDate(DateTime date)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    // The date is passed as a SQL parameter through {0}; only logs strictly older
                    // than it are deleted.
                    db.Database.ExecuteSqlCommand("DELETE FROM tblLogs WHERE Timestamp < {0}", date);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        public void DeleteAllLogs()
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    // Truncation empties the table in one statement without loading any rows into
                    // the context.
                    db.Database.ExecuteSqlCommand("TRUNCATE TABLE[tblLogs]");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }
        #endregion

        #region Options

        /// <summary>
        /// Inserts with the caller's ID rather than a generated one; any failure on save is logged
        /// and not rethrown.
        /// </summary>
        public void AddOption(int ID, string name, string value)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    tblOptions_Option option = new tblOptions_Option();
                    option.OptionID = ID;
                    option.OptionName = name;
                    option.OptionValue = value;
                    db.tblOptions.Add(option);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        /// <summary>
        /// Overwrites the name and value of the option with the same ID; an unknown ID changes
        /// nothing and adds nothing.
        /// </summary>
        public void UpdateOption(Option option)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var rec = db.tblOptions.Where(x => x.OptionID == option.OptionID).FirstOrDefault();
                    if (rec != null)
                    {
                        rec.OptionName = option.OptionName;
                        rec.OptionValue = option.OptionValue;
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        /// <summary>
        /// Upserts by option ID: an existing row gets the new name and value, otherwise a row is
        /// created with this ID.
        /// </summary>
        public void UpdateOrAddOption(string option, string value, int optionID)
        {
            bool isNew = false;
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var rec = db.tblOptions.Where(x => x.OptionID == optionID).FirstOrDefault();

                    if (rec == null)
                    {
                        rec = new tblOptions_Option();
                        // Remembers that the row is new so it is added to the context only after
                        // all fields, including the ID, are set.
                        isNew = true;
                    }

                    rec.OptionName = option;
                    rec.OptionValue = value;
                    rec.OptionID = optionID;

                    if (isNew)
                    {
                        db.tblOptions.Add(rec);
                    }
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        /// <summary>
        /// Returns all options as value objects; on a failure the options read so far are returned.
        /// </summary>
        public Option[] GetAllOptions()
        {
            List<Option> options = new List<Option>();
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var rec = from x in db.tblOptions select x;
                    foreach (var result in rec)
                    {
                        Option option = new Option(result.OptionID, result.OptionName, result.OptionValue);
                        options.Add(option);
                    }

                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }

            return options.ToArray();
        }

        public Option GetOption(string optionName)
        {
            // Returns a default Option, not null, unless exactly one row has this name; zero or
            // several matches both leave it empty.
            Option option = new Option();
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var query = db.tblOptions.Where(x => x.OptionName == optionName);
                    // Count runs a query and FirstOrDefault runs a second, so a row with this name
                    // must be the only one for its values to be copied.
                    if (query.Count() == 1)
                    {
                        var result = query.FirstOrDefault();
                        option.OptionID = result.OptionID;
                        option.OptionName = result.OptionName;
                        option.OptionValue = result.OptionValue;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return option;
        }

        /// <summary>
        /// Unlike the name overload, returns null unless exactly one option has this ID.
        /// </summary>
        public Option GetOption(int optionID)
        {
            Option option = null;
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var query = db.tblOptions.Where(x => x.OptionID == optionID);

                    if (query.Count() == 1)
                    {
                        option = new Option();
                        var result = query.FirstOrDefault();
                        option.OptionID = result.OptionID;
                        option.OptionName = result.OptionName;
                        option.OptionValue = result.OptionValue;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }

            return option;
        }

        /// <summary>
        /// Removes the option with this ID if present; a missing ID is silently ignored.
        /// </summary>
        public void DeleteOption(int optionID)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var rec = db.tblOptions.Where(x => x.OptionID == optionID).FirstOrDefault();
                    if (rec != null)
                    {
                        db.tblOptions.Remove(rec);
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        #endregion

        #region Sales

        /// <summary>
        /// Records one sale as a pending row; the product ID is stored as text and null machine ID
        /// or selection become empty strings.
        /// </summary>
        public void AddSale(int productID, string VMID, string selection, int amtPaid, decimal taxesPaid, decimal taxRate, DateTime timeOfSale, int saleTypeID, long transactionID, decimal feePaid)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    //Update local db
                    tblSales_Sale sale = new tblSales_Sale();

                    sale.ProductID = Convert.ToString(productID);
                    sale.VirtualMachineID = VMID ?? string.Empty;
                    sale.AmountPaid = amtPaid;
                    sale.TaxesPaid = taxesPaid;
                    sale.TaxRate = taxRate;
                    sale.TimeOfSale = timeOfSale;
                    // The sale type is stored as a plain int; the sales queries below compare it
                    // with ESalesType values cast to int.
                    sale.SaleTypeID = saleTypeID;
                    sale.TransactionID = transactionID;
                    sale.Selection = selection??string.Empty;
                    sale.FeePaid = feePaid;
                    sale.isPending = true;

                    db.tblSales.Add(sale);
                    var productRec = db.tblProducts.Where(x => x.ProductID == productID).FirstOrDefault();
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        #endregion

        #region Sale Transaction

        /// <summary>
        /// Values are matched against tblSales.SaleTypeID by the sales query methods, so the
        /// numbers must keep their current values for existing rows.
        /// </summary>
        public enum ESalesType
        {
            INVALID = 0, 
            Cashless=1,
            Cash=2,
            Total=3
        }

        /// <summary>
        /// Totals the amounts of pending card authorizations and token authorizations of the given
        /// type, plus all pending delayed sales rows, that carry this masked card data; the delayed
        /// sales are not filtered by type. For example pending amounts 500, 200 and 300 in the
        /// three tables give 1000.
        /// </summary>
        public int getOutstandingTransactionsValue(string maskedData, string type)
        {
            int total = 0;
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    // The three queries are built first and each runs only when its loop
                    // enumerates it.
                    var records = db.tblDelayedAuths.Where(x => x.MaskedData == maskedData && x.isPending == true && x.TransType == type);
                    var sales = db.tblDelayedSales.Where(x => x.MaskedData == maskedData && x.isPending == true );
                    var toks = db.tblDelayedTokenAuths.Where(x => x.MaskedData == maskedData && x.isPending == true && x.TransType == type);

                    if (records != null)
                    {
                        foreach (var rec in records)
                        {
                            total += rec.Amount;
                        }
                    }

                    if(sales != null)
                    {
                        foreach (var sale in sales)
                        {
                            total += sale.Amount;
                        }
                    }

                    if(toks != null)
                    {
                        foreach(var tok in toks)
                        {
                            total += tok.Amount;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }

            // Returns 0 when nothing is pending; after a failure part way through, it returns the
            // partial sum reached so far.
            return total;
        }

        /// <summary>
        /// True when at least one token authorization for this card ID is still pending. Exceptions
        /// reach the caller.
        /// </summary>
        public bool TokenCardHasPendingTransactions(string cardID)
        {
            bool hasPending = false;
            using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
            {
                var recs = db.tblDelayedTokenAuths.Where(x => x.CardID == cardID && x.isPending == true);

                if(recs != null)
                {
                    if(recs.Count() > 0)
                    {
                        hasPending = true;
                    }
                }
            }
            return hasPending;
        }

        /// <summary>
        /// Counts sales of one type for one machine made strictly after startDate; returns 0 on
        /// failure.
        /// </summary>
        public int getSalesByType(string machID, ESalesType type, DateTime startDate)
        {
            int value = 0;
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    value = db.tblSales.Where(x => x.TimeOfSale > startDate && x.VirtualMachineID == machID && x.SaleTypeID == (int)type).Count();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return value;
        }


        /// <summary>
        /// Sums AmountPaid for one machine and sale type strictly after startDate; returns 0 when
        /// nothing matches or the query fails.
        /// </summary>
        public int getSalesValueByType(string machID, ESalesType type, DateTime startDate)
        {
            int value = 0;
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    value = db.tblSales.Where(x => x.TimeOfSale > startDate && x.VirtualMachineID == machID && x.SaleTypeID == (int)type).Sum(x => x.AmountPaid);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return value;
        }

        /// <summary>
        /// Same total as the machine overload but across all machines.
        /// </summary>
        public int getSalesValueByType(ESalesType type, DateTime startDate)
        {
            int value = 0;
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    value = db.tblSales.Where(x => x.TimeOfSale > startDate && x.SaleTypeID == (int)type).Sum(x => x.AmountPaid);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return value;
        }

        /// <summary>
        /// Sums AmountPaid for one selection on one machine strictly after startDate; returns 0
        /// when nothing matches or the query fails.
        /// </summary>
        public int getSalesValue(string selection, string machID, DateTime startDate)
        {
            int value = 0;
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    value = db.tblSales.Where(x => x.Selection == selection && x.TimeOfSale > startDate && x.VirtualMachineID == machID).Sum(x => x.AmountPaid);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return value;
        }

        /// <summary>
        /// Counts sales of one selection on one machine strictly after startDate.
        /// </summary>
        public int getSalesCount(string selection,string machID, DateTime startDate)
        {
            int count = 0;
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    count = db.tblSales.Where(x => x.Selection == selection && x.TimeOfSale > startDate && x.VirtualMachineID == machID).Count();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return count;
        }

        #endregion

        #region Dex

        /// <summary>
        /// Stores a dex event with an empty message; the message can be set later through the
        /// DexEvent overload of UpdateOption.
        /// </summary>
        public void AddDexEvent(string telemeterID, string eventType, DateTime timeStamp)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    tblDexEvents_DexEvent dex = new tblDexEvents_DexEvent();
                    dex.TelemeterID = telemeterID;
                    dex.EventType = eventType;
                    dex.TimeStamp = timeStamp;
                    dex.Message = string.Empty;
                    db.tblDexEvents.Add(dex);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }

        }

        /// <summary>
        /// Despite its name, this overload updates a dex event row found by DexEventID, replacing
        /// all four fields; an unknown ID changes nothing.
        /// </summary>
        public void UpdateOption(DexEvent dexEvent)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var rec = db.tblDexEvents.Where(x => x.DexEventID == dexEvent.DexEventID).FirstOrDefault();
                    if (rec != null)
                    {
                        rec.TelemeterID = dexEvent.TelemeterID;
                        rec.EventType = dexEvent.EventType;
                        rec.TimeStamp = dexEvent.TimeStamp;
                        rec.Message = dexEvent.Message;
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }


        /// <summary>
        /// Returns every dex event; on a failure the events read so far are returned.
        /// </summary>
        public DexEvent[] GetAllDexEvents()
        {
            List<DexEvent> dexEvents = new List<DexEvent>();
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var result = from x in db.tblDexEvents select x;
                    foreach (var e in result)
                    {
                        DexEvent evt = new DexEvent(e.DexEventID, e.TelemeterID, e.EventType, e.TimeStamp, e.Message);
                        dexEvents.Add(evt);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }

            return dexEvents.ToArray();
        }

        public bool AddLastDexDate(DateTime time, string machID)
        {
            return true;
        }

        public DateTime GetLastDexDate(string machID)
        {
            return DateTime.MinValue;
        }



        #endregion

        #region Encryption

        /// <summary>
        /// Encodes the text as UTF-16 bytes, encrypts them with AES and returns Base64; Decrypt
        /// reverses each step in the opposite order.
        /// </summary>
        public string Encrypt(string strToEncrypt)
        {
            // Decrypt holds the same password and salt; changing either in only one method makes
            // earlier output impossible to decrypt.
            string password = "PLACEHOLDER_PASSWORD";
            string salt = "PLACEHOLDER_SALT";

            byte[] bytes = Encoding.Unicode.GetBytes(strToEncrypt);


            using (Aes encryptor = Aes.Create())
            {
                // The key and IV are both read from one PBKDF2 stream, the first 32 bytes as a
                // 256-bit key and the next 16 as the IV, so the order of the two GetBytes calls
                // must match in Decrypt.
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));
                // Because the password and salt do not change, every call derives the same key and
                // IV, so the same input always gives the same output.
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytes, 0, bytes.Length);
                        // Closing the crypto stream writes the final padded block; reading the
                        // memory stream before this would lose the last block.
                        cs.Close();
                    }
                    // With the default block padding, "abc" becomes 6 UTF-16 bytes, padded to one
                    // 16-byte block, then 24 Base64 characters.
                    strToEncrypt = Convert.ToBase64String(ms.ToArray());
                }
            }

            return strToEncrypt;
        }

        /// <summary>
        /// Expects Base64 produced by Encrypt; invalid Base64 or data encrypted under another key
        /// throws here, since nothing is caught.
        /// </summary>
        public string Decrypt(string strToDecrypt)
        {
            string password = "PLACEHOLDER_PASSWORD";
            string salt = "PLACEHOLDER_SALT";

            byte[] bytes = Convert.FromBase64String(strToDecrypt);

            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, Encoding.Unicode.GetBytes(salt));
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytes, 0, bytes.Length);
                        cs.Close();
                    }
                    // Decoded as UTF-16 to match the encoding Encrypt used; any other encoding
                    // would garble the text.
                    strToDecrypt = Encoding.Unicode.GetString(ms.ToArray());
                }
            }
            return strToDecrypt;
        }

        #endregion //Encryption

        #region FingerPrints

        /// <summary>
        /// Stores a fingerprint template string under a phone number with the current time; the
        /// same phone can have several fingerprints.
        /// </summary>
        public void AddFingerPrint(string data, string phone)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    tblFingerPrints_FingerPrints rec = new tblFingerPrints_FingerPrints();
                    rec.FP_FMD = data;
                    rec.Phonenumber = phone;
                    rec.Timestamp = DateTime.Now;

                    db.tblFingerPrints.Add(rec);
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        public void UpdateFingerPrint(FingerPrintRecord rec)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var fpRec = db.tblFingerPrints.Where(x => x.FingerPrintID == rec.ID).FirstOrDefault();

                    if (fpRec != null)
                    {
                        // The record's PIN is written into the phone number column, matching how
                        // GetFingerPrints fills PIN from that column; the fingerprint data itself
                        // is not changed.
                        fpRec.Phonenumber = rec.PIN;
                        fpRec.Timestamp = DateTime.Now;
                        db.SaveChanges();
                    }
                    else
                    {
                        // Thrown so the missing record is logged by the catch below; the caller
                        // sees no exception.
                        throw new System.NullReferenceException("Fingerprint record does not exist in the database!");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        /// <summary>
        /// Get all the fingerprint records with given phone number
        /// </summary>
        /// <param name="phone">phone number attached to fingerprints</param>
        /// <returns>Array of FingerPrintRecords</returns>
        public FingerPrintRecord[] GetFingerPrints(string phone)
        {
            // Returns an empty array when the phone has no fingerprints, but null when the query
            // fails.
            List<FingerPrintRecord> fpRecords = new List<FingerPrintRecord>();
            List<PaymentTokenRecord> tokens = new List<PaymentTokenRecord>();
            PaymentTokenRecord token;
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    // ToList reads all fingerprints first, so each nested token query runs on the
                    // same context without the outer result set still open.
                    foreach (var fp in db.tblFingerPrints.Where(x => x.Phonenumber == phone).ToList())
                    {
                        // One token list is reused per fingerprint; ToArray copies it before the
                        // next Clear, so each record keeps its own tokens.
                        tokens.Clear();
                        FingerPrintRecord temp = new FingerPrintRecord()
                        {
                            FingerPrint = fp.FP_FMD,
                            ID = fp.FingerPrintID,
                            PIN = fp.Phonenumber,
                            LastUsed = fp.Timestamp
                        };

                        var query = db.tblCardTokens.Where(x => x.FingerPrintID == fp.FingerPrintID);

                        if (query != null)
                        {
                            foreach (var tok in query)
                            {
                                token = new PaymentTokenRecord()
                                {
                                    FingerprintID = temp.ID,
                                    CardID = tok.CardID,
                                    ConsumerID = tok.ConsumerID,
                                    MaskedTrackData = tok.MaskedData,
                                    Token = tok.Token
                                };

                                tokens.Add(token);
                            }
                        }

                        // A fingerprint with no tokens keeps its default PaymentMethods rather
                        // than receiving an empty array.
                        if (tokens.Count > 0)
                        {
                            temp.PaymentMethods = tokens.ToArray();
                        }

                        fpRecords.Add(temp);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
                return null;
            }

            return fpRecords.ToArray();
        }

        /// <summary>
        /// Returns one fingerprint with its card tokens attached, or null when the ID is not found
        /// or the query fails.
        /// </summary>
        public FingerPrintRecord GetFingerprint(long fpID)
        {
            List<PaymentTokenRecord> tokens = new List<PaymentTokenRecord>();
            PaymentTokenRecord token;
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var fp = db.tblFingerPrints.Where(x => x.FingerPrintID == fpID).FirstOrDefault();

                    if (fp != null)
                    {
                        FingerPrintRecord fpRec = new FingerPrintRecord()
                        {
                            FingerPrint = fp.FP_FMD,
                            ID = fp.FingerPrintID,
                            PIN = fp.Phonenumber,
                            LastUsed = fp.Timestamp
                        };

                        var query = db.tblCardTokens.Where(x => x.FingerPrintID == fpRec.ID);

                        foreach (var tok in query)
                        {
                            token = new PaymentTokenRecord()
                            {
                                CardID = tok.CardID,
                                ConsumerID = tok.ConsumerID,
                                FingerprintID = fpID,
                                MaskedTrackData = tok.MaskedData,
                                Token = tok.Token
                            };

                            tokens.Add(token);
                        }

                        // As in GetFingerPrints, PaymentMethods is set only when at least one
                        // token exists.
                        if (tokens.Count > 0)
                        {
                            fpRec.PaymentMethods = tokens.ToArray();
                        }

                        return fpRec;
                    }
                    else
                        return null;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
                return null;
            }
        }

        /// <summary>
        /// Returns only the IDs of the fingerprints for a phone number, without loading tokens; an
        /// empty array on no match or failure.
        /// </summary>
        public long[] GetFingerPrintIDs(string phone)
        {
            List<long> recs = new List<long>();
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var result = db.tblFingerPrints.Where(x => x.Phonenumber == phone);

                    if (result != null)
                    {
                        foreach (var fp in result)
                        {
                            recs.Add(fp.FingerPrintID);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
            return recs.ToArray();
        }

        /// <summary>
        /// Removes the fingerprint entity only; token rows are removed by fingerprint ID through
        /// DeleteTokens.
        /// </summary>
        public void DeleteFingerprint(long fpID)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var tempRec = db.tblFingerPrints.Where(x => x.FingerPrintID == fpID).FirstOrDefault();

                    if (tempRec != null)
                    {
                        db.tblFingerPrints.Remove(tempRec);
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        #endregion

        #region Tokens

        /// <summary>
        /// Counts token rows for a card across all fingerprints; -1 signals a failure, distinct
        /// from 0 for no tokens.
        /// </summary>
        public int GetTokenCount(string cardID)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var query = db.tblCardTokens.Where(x => x.CardID == cardID);

                    if (query != null)
                    {
                        return query.Count();
                    }
                    else
                        return 0;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
                return -1;
            }
        }

        /// <summary>
        /// Returns the tokens linked to one fingerprint, an empty array if none, or null on
        /// failure.
        /// </summary>
        public PaymentTokenRecord[] GetTokens(long fpID)
        {
            List<PaymentTokenRecord> toks = new List<PaymentTokenRecord>();
            try
            {
                PaymentTokenRecord tempToken;
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var query = db.tblCardTokens.Where(x => x.FingerPrintID == fpID);

                    if (query != null)
                    {
                        foreach (var tok in query)
                        {
                            tempToken = new PaymentTokenRecord()
                            {
                                FingerprintID = (long)(tok.FingerPrintID),
                                CardID = tok.CardID,
                                ConsumerID = tok.ConsumerID,
                                MaskedTrackData = tok.MaskedData,
                                Token = tok.Token
                            };
                            toks.Add(tempToken);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
                return null;
            }

            return toks.ToArray();
        }

        /// <summary>
        /// Adds a card token to a fingerprint, or, if that fingerprint already has the card, only
        /// refreshes its last-used time.
        /// </summary>
        public void AddOrUpdateToken(string cardID, string token, string masked, long printID, string consumerID)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var fpRec = db.tblFingerPrints.Where(x => x.FingerPrintID == printID).FirstOrDefault();

                    if (fpRec == null)
                    {
                        // Nothing is written when the fingerprint does not exist, and the caller
                        // is not told.
                        return;
                    }


                    DateTime time = DateTime.Now;

                    //If token exists
                    var tokExist = fpRec.RegisteredCards.Where(x => x.CardID == cardID).FirstOrDefault();

                    //Update
                    if (tokExist != null)
                    {
                        // For an existing card only LastUsed changes; the passed token, masked
                        // data and consumer ID are not written.
                        tokExist.LastUsed = time;
                        db.SaveChanges();
                    }
                    else
                    {
                        //New token for fp
                        db.tblCardTokens.Add(new tblCardTokens_CardTokens()
                        {
                            CardID = cardID,
                            Token = token,
                            MaskedData = masked,
                            FingerPrint = fpRec,
                            LastUsed = time,
                            CreationDate = time,
                            ConsumerID = consumerID
                        });
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        /// <summary>
        /// Removes the first token row for this fingerprint and card; nothing happens when there is
        /// none.
        /// </summary>
        public void DeleteToken(long fpID, string cardID)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var rec = db.tblCardTokens.Where(x => x.FingerPrintID == fpID && x.CardID == cardID).FirstOrDefault();

                    if (rec != null)
                    {
                        db.tblCardTokens.Remove(rec);
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }

        /// <summary>
        /// Removes every token row for the fingerprint in one save; no matching rows means nothing
        /// is deleted.
        /// </summary>
        public void DeleteTokens(long fpID)
        {
            try
            {
                using (EvtaVanDBContextV2 db = new EvtaVanDBContextV2())
                {
                    var query = db.tblCardTokens.Where(x => x.FingerPrintID == fpID);

                    db.tblCardTokens.RemoveRange(query);

                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "An unhandled exception has occurred");
            }
        }



        #endregion
    }
}
