/*
 * Wraps a remote call as a retryable delayed job. DoTask invokes the stored function with the
 * request and passes the response to a handler that decides whether the job is finished. An
 * exception switches Interval to the retry interval. When the job is unfinished or set to persist,
 * AllowNextTry is pushed forward by Interval seconds.
 */
using NLog;
using System;
using SeltaDor;

namespace Talmemex.FinancialManagement
{
    internal class usatDelayedJob<Req, Res> : iDelayedExecution
    {
        private Req Request;
        public Res Response { get; private set; }
        private Func<Req, Res> remoteMethod;
        private Func<Res, bool> resultHandler;
        public int Interval { get; set; }
        public DateTime AllowNextTry { get; private set; }
        public bool JobFinished { get; protected set; }
        private int NormalInterval { get; set; }
        private int RetryInterval { get; set; }
        public usatDelayedJob() { }

        public bool Persist { get; set; }
        private static Logger logger = LogManager.GetCurrentClassLogger();
        public usatDelayedJob(Req req, Res res, Func<Req, Res> func, Func<Res, bool> handler, int initialInterval, int interval, int retryInterval, bool persist)
        {
            Request = req;
            Response = res;
            remoteMethod = func;
            resultHandler = handler;
            Interval = initialInterval;
            RetryInterval = retryInterval;
            NormalInterval = interval;
            Persist = persist;
            // The first try is scheduled after interval, not initialInterval, which only seeds
            // Interval.
            AllowNextTry = DateTime.Now.AddSeconds(interval);
        }

        public void DoTask()
        {
            try
            {
                logger.Info("Invoking delayed job.");
                Response = remoteMethod(Request);
                JobFinished = resultHandler(Response);
                // A false handler result leaves Interval unchanged, so the next try reuses the
                // last interval, e.g. initialInterval after a first run.
                if (JobFinished)
                {
                    Interval = NormalInterval;
                    logger.Info("Delayed job completed.");
                    JobFinished = true;
                }
            }
            catch (Exception ex)
            {
                Interval = RetryInterval;
                JobFinished = false;
                logger.Error(ex, "Error Running Delayed Job");
            }
            // Persistent jobs are reset to unfinished even after success, so they repeat every
            // NormalInterval seconds.
            if (JobFinished == false || Persist == true)
            {
                JobFinished = false;
                AllowNextTry = DateTime.Now.AddSeconds(Interval);
            }
        }
    }
}
