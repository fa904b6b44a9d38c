/*
 * Keeps a background loop alive that sends pending offline financial transactions. Start launches
 * DoWork on a long-running task. DoWork starts RunOffline and checks it every five minutes,
 * starting a new one if the task is no longer running or waiting to run. RunOffline polls every
 * two minutes and skips a pass while the financial manager reports a batch in progress. Otherwise
 * it asks the network manager to send offline transactions. Both loops stop through the one static
 * token source.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Talmemex.FinancialManagement;
using NLog;
using KioskUI.Types;

namespace KioskUI
{
    class RunOfflineTransactionsWorker
    {
        /// <summary>
        /// Static, so every instance of this worker and both of its loops observe the same
        /// cancellation.
        /// </summary>
        static CancellationTokenSource cts = new CancellationTokenSource();
        static TaskScheduler scheduler = TaskScheduler.Default;
        static Logger logger = LogManager.GetCurrentClassLogger();

        private NetworkConnectionManager networkMonitor;
        private iFinancialManager creditHandler;

        public RunOfflineTransactionsWorker(iFinancialManager creditHandler, NetworkConnectionManager networkMonitor)
        {
            this.creditHandler = creditHandler;
            this.networkMonitor = networkMonitor;
        }

        public void Start()
        {
            Task.Factory.StartNew(() => DoWork(), cts.Token, TaskCreationOptions.LongRunning, scheduler);
        }

        private void DoWork()
        {
            Task offlineTransactionProcessor = null;
            // Only these two statuses count as alive. A task that faulted, was canceled or ran to
            // completion is replaced on the next five-minute check.
            var activeTaskStatuses = new List<TaskStatus>() { TaskStatus.Running, TaskStatus.WaitingToRun };
            while (!cts.IsCancellationRequested)
            {
                if (offlineTransactionProcessor == null || !activeTaskStatuses.Contains(offlineTransactionProcessor.Status))
                {
                    if (offlineTransactionProcessor != null)
                    {
                        logger.Warn("OfflineTransactionWorker Task is not running, Status:{0}, Restarting Task...", offlineTransactionProcessor==null ? "NULL" : offlineTransactionProcessor.Status.ToString());
                    }

                    offlineTransactionProcessor = Task.Factory.StartNew(() => RunOffline(creditHandler, networkMonitor), cts.Token, TaskCreationOptions.LongRunning, scheduler);

                    logger.Info("OfflineTransactionWorker Task started");
                }

                //wait 5 mins before checking the task again
                cts.Token.WaitHandle.WaitOne(new TimeSpan(0, 5, 0));
            }
        }

        /// <summary>
        /// Run offline transactions if Network up
        /// </summary>
        private static void RunOffline(iFinancialManager creditHandler, NetworkConnectionManager networkMonitor)
        {
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    if (!creditHandler.OfflineTransactionsInProgress) // Don't run another block of offline transactions
                    {
                        // Either condition alone triggers a send: the network manager's completion
                        // flag being false, or the financial manager reporting pending
                        // transactions.
                        if (!networkMonitor.OfflineTransactionsComplete || creditHandler.HasPendingOfflineTransactions)
                        {
                            logger.Info("Kiosk has Pending Offline Transactions, attempting to send");
                            networkMonitor.RunOfflineTransactions();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are caught here so the polling loop keeps going and the task
                    // stays Running; the watchdog in DoWork only restarts it if something escapes.
                    logger.Error(ex, "An unhandled exception has occurred");
                }

                // Waiting on the token's handle returns early once cancellation is requested, so
                // shutdown does not sit out the full two minutes.
                cts.Token.WaitHandle.WaitOne(new TimeSpan(0, 2, 0)); // Check every 2 minutes
            }
        }
    }
}
