/*
 * Runs the kiosk's background sync with the Kiosk Middleware web service. A supervisor loop
 * launched by Start keeps two long-running loops alive: one sends a heartbeat and pending sales
 * every 2.5 minutes, the other pulls the product list hourly. Each pass builds a fresh client from
 * credentials stored in the database and a Kiosk description from options, the device ID and the
 * registry, and only logs when no credentials exist. Pending sales are read, grouped into one Sale
 * per transaction, posted, and flagged as sent only after success. PostCashCollection posts bill
 * counts on demand and records the CASH_COLLECTION event that bounds the next count.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DBDataLayerV2;
using KioskMiddleware.Database;
using KioskMiddleware.Webservice.Client;
using Microsoft.Win32;
using NLog;
using DBLayerV2Utilities.Utilities;
using DBLayerV2Utilities;
using System.Data.Entity.Core.Objects;

namespace KioskUI
{
    public partial class KioskMiddlewareWorker
    {
        /// <summary>
        /// One cancellation source is shared by the supervisor and both worker loops. Each loop
        /// checks it only at the top of an iteration, and Thread.Sleep in the workers does not
        /// observe it, so a worker sees a cancel only after its current sleep ends.
        /// </summary>
        private static CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// The default scheduler runs these tasks on the thread pool, and LongRunning hints that
        /// each should get a dedicated thread, since each one loops for the life of the process.
        /// </summary>
        private static TaskScheduler scheduler = TaskScheduler.Default;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns at once, because the supervisor runs on its own task. Each call starts another
        /// supervisor with its own pair of worker tasks.
        /// </summary>
        public static void Start()
        {
            // Start the Long running Task which recreates Tasks that are not in the Status: WaitingToRun || Running
            Task.Factory.StartNew(() => DoWork(), cts.Token, TaskCreationOptions.LongRunning, scheduler);
        }

        /// <summary>
        /// Every five minutes this loop checks each worker task and starts a new one when the task
        /// is missing or has left the running states, for example after it faulted or completed.
        /// </summary>
        private static void DoWork()
        {
            Task processPendingTask = null, getProductsTask = null;

            // Any other status, such as Faulted, Canceled or RanToCompletion, counts as dead and
            // triggers a restart. WaitingToRun is included because a freshly started task may not
            // have been picked up yet.
            List<TaskStatus> acceptableStatuses = new List<TaskStatus> { TaskStatus.Running, TaskStatus.WaitingToRun };

            while (!cts.IsCancellationRequested)
            {
                // Manage Outbound Posts Task
                if (processPendingTask == null || !acceptableStatuses.Contains(processPendingTask.Status))
                {
                    // Skipped on the first pass, when no task has been started yet, so the warning
                    // appears only for restarts.
                    if (processPendingTask != null)
                    {
                        logger.Warn("KioskMiddlewareWorker ProcessPending Task is not running, Status:{0}, Restarting Task...",
                                    processPendingTask == null ? "NULL" : processPendingTask.Status.ToString());
                    }

                    processPendingTask = Task.Factory.StartNew(() => ProcessPending(),
                                                               cts.Token,
                                                               TaskCreationOptions.LongRunning,
                                                               scheduler);

                    logger.Info("KioskMiddlewareWorker Task started");
                }

                // Manage Get Products Task
                if (getProductsTask == null || !acceptableStatuses.Contains(getProductsTask.Status))
                {
                    if (getProductsTask != null)
                    {
                        logger.Warn("KioskMiddlewareWorker ProcessGetProducts Task is not running, Status:{0}, Restarting Task...",
                                    getProductsTask == null ? "NULL" : getProductsTask.Status.ToString());
                    }

                    getProductsTask = Task.Factory.StartNew(() => ProcessGetProducts(),
                                                        cts.Token,
                                                        TaskCreationOptions.LongRunning,
                                                        scheduler);

                    logger.Info("KioskMiddlewareWorker Task started");
                }

                // Blocks the supervisor for five minutes between checks. Cancelling the token ends
                // the wait early, and in that case Wait throws instead of returning.
                Task.Delay(5 * 60 * 1000, cts.Token).Wait();
            }
        }

        /// <summary>
        /// Each 2.5-minute pass sends a heartbeat and then posts all pending sales. Any exception
        /// is logged and the loop carries on after the sleep, so one bad pass does not end the
        /// task.
        /// </summary>
        private static void ProcessPending()
        {
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    using (var db = new EvtaVanDBContextV2())
                    {
                        // Credentials are reread on every pass, so a change in the database takes
                        // effect on the next pass without a restart.
                        var client = KioskMiddlewareWorker.GetClient();

                        if (client != null)
                        {
                            var kiosk = GetKioskInformation();

                            // Send a heartbeat
                            if (!client.Heartbeat(kiosk))
                            {
                                // A failed heartbeat is only logged; the sales post below still
                                // goes ahead.
                                logger.Info("Error encountered Sending Heartbeat to Kiosk Middleware");
                            }

                            // Grab Pending Sales records
                            var sales = KioskMiddlewareWorker.GetPendingSales();

                            // When nothing is pending, conversion and posting are skipped, so a
                            // quiet kiosk only sends heartbeats.
                            if (sales.Any())
                            {
                                // Convert and send sales up to Kiosk Middleware
                                var kioskMiddlewareSales = KioskMiddlewareWorker.ConvertPendingSales(sales);

                                // Sales are flagged as sent only after the post reports success.
                                // If the post fails or throws, they stay pending and the whole set
                                // is sent again on the next pass.
                                if (client.PostSales(kiosk.Name, kioskMiddlewareSales))
                                {
                                    // Successfully posted the sales up to KioskMiddleware
                                    // Mark the pending sales records as being sent
                                    KioskMiddlewareWorker.MarkPendingSalesComplete(sales);

                                    logger.Info("Successfully Sent {0} Sales records up to Kiosk Middleware", kioskMiddlewareSales.Count);
                                }
                                else
                                {
                                    // Failed to post the sales up to KioskMiddleware
                                    // Leave the sales records as pending, try again next run
                                    logger.Warn("Error encountered Sending {0} Sales records to Kiosk Middleware", kioskMiddlewareSales.Count);
                                }
                            }
                        }
                        else
                        {
                            logger.Error("No credentials located for kioskmiddleware");
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "An unhandled exception has occurred");
                }

                // 150000 ms gives 2.5 minutes between passes.
                Thread.Sleep(150000);
            }
        }

        /// <summary>
        /// Pulls the product list from the middleware once an hour and imports it. Exceptions are
        /// logged and the loop continues.
        /// </summary>
        private static void ProcessGetProducts()
        {
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    using (var entities = new EvtaVanDBContextV2())
                    {
                        var client = KioskMiddlewareWorker.GetClient();

                        if (client != null)
                        {
                            var kiosk = GetKioskInformation();

                            // Get products from Kiosk Middleware
                            var kioskMiddlewareProducts = client.GetProducts(kiosk.Name);

                            // An empty reply is not imported, so the local products are left as
                            // they are.
                            if (kioskMiddlewareProducts.Any())
                            {
                                KioskMiddlewareWorker.ImportProducts(kioskMiddlewareProducts, true);
                            }
                            else
                            {
                                logger.Info("Received empty product set from Kiosk Middleware");
                            }
                        }
                        else
                        {
                            logger.Error("No credentials located for kioskmiddleware");
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "An unhandled exception has occurred");
                }

                // Hourly
                Thread.Sleep(60 * 60 * 1000);
            }
        }

        /// <summary>
        /// Builds a web service client from the first credentials row whose service name is
        /// "Kiosk_Middleware". Returns null when no such row exists, and every caller in this class
        /// treats null as missing credentials.
        /// </summary>
        public static KioskWebServiceClient GetClient()
        {
            KioskWebServiceClient client = null;

            // Grab Kiosk Middleware credentials from the VE Kiosk Database
            using (var db = new EvtaVanDBContextV2())
            {
                var credentials = (from c in db.tblServiceCredentials
                                   join t in db.tblServiceNames on c.ServiceNameID equals t.ServiceNameID
                                   where t.Name == "Kiosk_Middleware"
                                   select c).FirstOrDefault();

                if (credentials != null)
                {
                    client = new KioskWebServiceClient(credentials.EndpointURL, credentials.Username, credentials.Password);
                }
            }

            return client;
        }

        /// <summary>
        /// Assembles the kiosk's identity from the device ID, three option rows and the ID returned
        /// by GetTeamViewerID.
        /// </summary>
        public static Kiosk GetKioskInformation()
        {
            Kiosk kiosk;

            using (var db = new EvtaVanDBContextV2())
            {
                DBDataLayerV2Wrapper dbWrapper = new DBDataLayerV2Wrapper();

                var serialNumber = dbWrapper.getDeviceID();

                var optionNames = new List<string> { "KIOSK_NAME", "KIOSK_LOCATION", "ALERT_EMAIL" };
                // ToDictionary throws if tblOptions holds two rows with the same OptionName. In
                // the worker loops, that ends the current pass in their catch.
                var options = db.tblOptions.Where(o => optionNames.Contains(o.OptionName))
                                           .ToDictionary(x => x.OptionName, x => x.OptionValue);

                string name, location, email;
                string teamViewerId = "NOT SET";

                // TryGetValue sets the out value to null when the option row is missing, so a
                // missing KIOSK_NAME yields a Kiosk with a null Name.
                options.TryGetValue("KIOSK_NAME", out name);
                options.TryGetValue("KIOSK_LOCATION", out location);
                options.TryGetValue("ALERT_EMAIL", out email);

                teamViewerId = KioskMiddlewareWorker.GetTeamViewerID();

                kiosk = new Kiosk
                {
                    Name = name,
                    Location = location,
                    SerialNumber = serialNumber,
                    AlertEmail = email,
                    TeamViewerId = teamViewerId
                };
            }

            return kiosk;
        }

        /// <summary>
        /// Clears isPending on sales loaded by GetPendingSales, whose context has already been
        /// disposed. Returns true once SaveChanges completes; a failure throws instead of returning
        /// false.
        /// </summary>
        public static bool MarkPendingSalesComplete(List<tblSales_Sale> sales)
        {
            bool success = false;

            using (var db = new EvtaVanDBContextV2())
            {
                sales.ForEach((x) =>
                {
                    // Attach has to come before the flag change. The entity is attached as
                    // unchanged, so the change made afterwards is detected and written; a change
                    // made before attaching would not be saved.
                    db.tblSales.Attach(x);

                    x.isPending = false;
                });

                // A single SaveChanges writes every flag change together.
                db.SaveChanges();

                success = true;
            }

            return success;
        }

        /// <summary>
        /// Reads the ClientID value from the native registry path first, then from the path under
        /// Wow6432Node, and returns the first one found.
        /// </summary>
        public static string GetTeamViewerID()
        {
            string returnValue = String.Empty;

            try
            {
                string[] registeryKeys = new[] { @"SOFTWARE\TeamViewer", @"SOFTWARE\Wow6432Node\TeamViewer" };

                foreach (var keyPath in registeryKeys)
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                    {
                        if (key != null)
                        {
                            Object o = key.GetValue("ClientID");
                            if (o != null)
                            {
                                int number = Convert.ToInt32(o);
                                // The custom format pads to nine digits in groups of three:
                                // 123456789 gives "123-456-789" and 12345 gives "000-012-345".
                                return number.ToString("000-000-000");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A ClientID that is not a number or does not fit in Int32 makes Convert.ToInt32
                // throw. The exception is logged here and the method falls through to "Not
                // Installed".
                logger.Error(e, "An unhandled exception has occurred");
            }

            // Also returned when neither key holds a ClientID value.
            return "Not Installed";
        }

        /// <summary>
        /// Turns flat sale rows into one middleware Sale per transaction, with one SaleItem per
        /// product. For example, rows for product "7", product "7", product "9" and a type 3 row
        /// with FeePaid 1.50 (others 0) give Fee 1.50 and two items: 7 with quantity 2 and 9 with
        /// quantity 1.
        /// </summary>
        private static List<KioskMiddleware.Database.Sale> ConvertPendingSales(List<tblSales_Sale> sales)
        {
            List<KioskMiddleware.Database.Sale> returnValue = new List<KioskMiddleware.Database.Sale>();

            using (var db = new EvtaVanDBContextV2())
            {
                // Aggregate the sales based on their transaction-id
                var salesGrouping = sales.GroupBy(s => s.TransactionID).Select(g => new { Key = g.Key.ToString(), Value = g.ToList() }).ToDictionary(x => x.Key, x => x.Value);

                // The dictionary is keyed by the transaction ID as a string, and that string
                // becomes the Sale's TransactionId.
                foreach (var saleGroup in salesGrouping)
                {
                    // The fee is the first positive FeePaid among all of the transaction's rows,
                    // type 3 included, or 0 when none is positive.
                    var fee = saleGroup.Value.Where(x => x.FeePaid > 0).Select(x => x.FeePaid).FirstOrDefault();

                    // The date comes from the group's first row. ToUniversalTime treats a DateTime
                    // of unspecified kind as local time.
                    var s = new KioskMiddleware.Database.Sale()
                    {
                        TransactionId = saleGroup.Key,
                        TransactionDate = saleGroup.Value.FirstOrDefault().TimeOfSale.ToUniversalTime(),
                        Fee = fee,
                        SaleItems = new List<KioskMiddleware.Database.SaleItem>()
                    };

                    // Group the SaleItems
                    var subGrouping = saleGroup.Value.Where(sale => sale.SaleTypeID != 3).GroupBy(sale => sale.ProductID).Select(g => new { Key = g.Key, Value = g.ToList() }).ToDictionary(x => x.Key, x => x.Value);

                    // Type 3 rows are excluded from the items and only add to the fee. A
                    // transaction made of type 3 rows alone is still sent, with no items.
                    foreach (var subGroup in subGrouping)
                    {
                        var sub_sale = subGroup.Value.FirstOrDefault();

                        if (sub_sale != null)
                        {
                            int productId = 0;
                            // A ProductID that is not an integer drops that product's items from
                            // the Sale, without logging.
                            if (Int32.TryParse(sub_sale.ProductID, out productId))
                            {
                                decimal tax = 0, taxRate = 0, price = 0, productFee = 0;

                                // Price, fee, tax and name are read from the current product
                                // table, not from the sale rows, so they reflect the product as it
                                // is now.
                                var product = db.tblProducts.Where(p => p.ProductID == productId).FirstOrDefault();

                                var productName = "Not Set";
                                var productBarcode = String.Empty;

                                // An unknown product still becomes an item, named "Not Set", with
                                // zero price, fee and tax and an empty code.
                                if (product != null)
                                {
                                    productName = product.Name;
                                    price = (decimal)product.Price;
                                    productFee = (decimal)product.Fee;
                                    tax = (decimal)product.Tax;
                                    taxRate = (decimal)product.TaxRate;

                                    if (product.Barcodes.Any())
                                    {
                                        productBarcode = product.Barcodes.First().Barcode;
                                    }
                                }

                                // Quantity is the number of rows for this product in the
                                // transaction, one unit per row. Selection is taken from the first
                                // row only.
                                var item = new KioskMiddleware.Database.SaleItem()
                                {
                                    Tax = tax,
                                    TaxRate = taxRate,
                                    Fee = productFee,
                                    ProductName = productName,
                                    ProductCode = productBarcode,
                                    Quantity = subGroup.Value.Count(),
                                    Selection = sub_sale.Selection,
                                    Price = price
                                };

                                s.SaleItems.Add(item);
                            }
                        }
                    }

                    returnValue.Add(s);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Loads every pending sale of type 1, 2 or 3.
        /// </summary>
        private static List<tblSales_Sale> GetPendingSales()
        {
            List<tblSales_Sale> pendingSales;

            using (var db = new EvtaVanDBContextV2())
            {
                // Only send records of valid sales types
                var validSalesTypeIds = new List<int> { 2, 1, 3 };
                // ToList materializes the rows before the context is disposed, so they can be
                // converted and later attached to MarkPendingSalesComplete's context.
                pendingSales = db.tblSales.Where(x => x.isPending == true && validSalesTypeIds.Contains(x.SaleTypeID)).ToList();
            }

            return pendingSales;
        }

        /// <summary>
        /// Posts the bills counted since the last collection and, on success, records a
        /// CASH_COLLECTION event that starts the next count. Returns false without logging when no
        /// credentials exist.
        /// </summary>
        public static bool PostCashCollection()
        {
            var returnValue = false;

            using (var db = new EvtaVanDBContextV2())
            {
                KioskWebServiceClient client = KioskMiddlewareWorker.GetClient();

                if (client != null)
                {
                    Kiosk kiosk = KioskMiddlewareWorker.GetKioskInformation();

                    // Bills are counted up to this cutoff, which the CASH_COLLECTION event keeps, so a
                    // bill added during the post is counted by the next collection.
                    DateTime collectionCutoff = DateTime.Now;

                    List<Collection> collections = KioskMiddlewareWorker.GetPendingCollections(collectionCutoff);

                    // Always send a collection of 0 on a normal collection
                    if (!collections.Any())
                    {
                        // Dated now, like the entries built by GetPendingCollections.
                        collections.Add(new Collection() { CollectionDate = DateTime.Now, Denomination = 0, Quantity = 0 });
                    }

                    // If the post fails, no event is written, so the next collection counts these
                    // bills again along with any new ones.
                    if (client.PostCashCollection(kiosk.Name, collections))
                    {
                        // The message total is the sum of quantity times denomination. For
                        // example, three 5 bills and two 20 bills give 55, formatted as currency
                        // for the current culture.
                        returnValue = true;

                        // Collection posted to KioskMiddleware
                        tblDexEvents_DexEvent newEvent = new tblDexEvents_DexEvent()
                        {
                            EventType = "CASH_COLLECTION",
                            TelemeterID = "N/A",
                            Message = String.Format("Cash Collection Successful - Total Amount Sent: {0:C}", collections.Sum(x => x.Quantity * x.Denomination)),
                            TimeStamp = collectionCutoff
                        };

                        db.tblDexEvents.Add(newEvent);

                        db.SaveChanges();

                        logger.Info("Post Cash Collection succeeded, {0} collections sent", collections.Count());
                    }
                    else
                    {
                        // Failed to post up
                        logger.Error("Post Cash Collection failed, {0} collections failed to send", collections.Count());
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Counts bill-added events per denomination between the last collection and the cutoff,
        /// returning one Collection per denomination that has events. Denominations without events
        /// are left out, and other event types are ignored.
        /// </summary>
        private static List<Collection> GetPendingCollections(DateTime cutoff)
        {
            var collections = new List<Collection>();

            // The dictionary keys also serve as the event type filter in the query; each value is
            // the bill's face value.
            using (var db = new EvtaVanDBContextV2())
            {
                // Map Bill Added events to their appropriate denominations
                var billEventTypes = new Dictionary<string, decimal>() {
                    { "DEX_BILL_ADDED_1", 1.0M },
                    { "DEX_BILL_ADDED_5", 5.0M },
                    { "DEX_BILL_ADDED_10", 10.0M },
                    { "DEX_BILL_ADDED_20", 20.0M },
                    { "DEX_BILL_ADDED_50", 50.0M }
                };

                // The newest CASH_COLLECTION timestamp is the lower bound of the count.
                var lastCashCollection = db.tblDexEvents.Where(e => e.EventType == "CASH_COLLECTION")
                                                        .OrderByDescending(e => e.TimeStamp)
                                                        .Select(e => e.TimeStamp)
                                                        .FirstOrDefault();

                // Counts only bill events newer than the latest CASH_COLLECTION event and not
                // after cutoff; the event that PostCashCollection writes after a post carries that
                // cutoff and marks the start of the next count. If no collection event exists,
                // every bill event up to cutoff is counted.
                var groupings = db.tblDexEvents.Where(e => e.TimeStamp > lastCashCollection && e.TimeStamp <= cutoff && billEventTypes.Keys.Contains(e.EventType))
                                               .GroupBy(e => e.EventType)
                                               .Select(gj => new { EventType = gj.Key, Quantity = gj.Count() })
                                               .ToList();

                if (groupings.Any())
                {
                    // Every entry from one call shares this date.
                    var collectionDate = DateTime.Now;

                    foreach (var grouping in groupings)
                    {
                        // The query limits EventType to the dictionary's keys, so the lookup
                        // returns the face value of the matched type.
                        Collection newCollection = new Collection()
                        {
                            CollectionDate = collectionDate,
                            Denomination = billEventTypes[grouping.EventType],
                            Quantity = grouping.Quantity
                        };

                        collections.Add(newCollection);
                    }
                }
            }

            return collections;
        }
    }
}
