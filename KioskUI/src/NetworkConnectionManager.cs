using System.Collections.Generic;
using SeltaDor;
using NLog;

namespace KioskUI
{
    /// <summary>
    /// Passes the kiosk's network state and offline settings to every item that can transact
    /// offline, and asks them to send what they stored while the network was down.
    /// </summary>
    public class NetworkConnectionManager
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private List<iOfflineOperation> subscribers = new List<iOfflineOperation>();

        /// <summary>
        /// False after a run in which any subscriber still had transactions left to send, and
        /// before the first run, so what was stored before a restart is sent on the first pass.
        /// </summary>
        public bool OfflineTransactionsComplete { get; private set; }

        public void AddSubscriber(iOfflineOperation subscriber)
        {
            subscribers.Add(subscriber);
        }

        public void setOnline()
        {
            subscribers.ForEach(x => x.isOnline = true);
        }

        public void setOffline()
        {
            subscribers.ForEach(x => x.isOnline = false);
        }

        public void EnableOfflineTransactionSupport()
        {
            subscribers.ForEach(x => x.OfflineTransactionsAllowed = true);
        }

        public void DisableOfflineTransactionSupport()
        {
            subscribers.ForEach(x => x.OfflineTransactionsAllowed = false);
        }

        /// <summary>
        /// Runs every subscriber's offline transactions; complete only when each of them reports
        /// that nothing is left.
        /// </summary>
        public void RunOfflineTransactions()
        {
            bool complete = true;

            foreach (iOfflineOperation subscriber in subscribers)
            {
                if (!subscriber.RunOfflineTransactions())
                {
                    complete = false;
                }
            }

            OfflineTransactionsComplete = complete;
            logger.Info("Offline transactions run, complete: {0}", complete);
        }
    }
}
