using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading;

namespace SeltaDor
{
    /// <summary>
    /// A list of long-running jobs that are executed on a thread, async from the UI.
    /// </summary>
    public class VEJobList
    {
        /// <summary>
        /// The current task being executed
        /// </summary>
        iDelayedExecution curTask;
        /// <summary>
        /// Job queue
        /// </summary>
        BlockingCollection<iDelayedExecution> queue = new BlockingCollection<iDelayedExecution>();
        /// <summary>
        /// Thread that is executing the job list
        /// </summary>
        Thread runTrd;
        public VEJobList()
        {
            runTrd = new Thread(new ThreadStart(this.run));
            runTrd.Priority = ThreadPriority.BelowNormal;
            // A background thread does not keep the process alive, so tasks still queued at exit
            // are dropped.
            runTrd.IsBackground = true;
            runTrd.Start();
        }

        /// <summary>
        /// Add a job to the queue;
        /// </summary>
        /// <param name="item"></param>
        public void addJob(iDelayedExecution item)
        {
            queue.Add(item);
        }
        private int PollPeriod{get;set;}
        private void run()
        {
            // The pass delay is set here, so it is only in effect once the worker thread has
            // started.
            PollPeriod = 5000;
            while (true)
            {
                // This loop blocks while the queue is empty, and since tasks are added back it
                // rarely ends, so the sleep after it seldom runs.
                foreach (iDelayedExecution task in queue.GetConsumingEnumerable())
                {
                    if (task.AllowNextTry <= DateTime.Now)
                    {
                        task.DoTask();

                        // Unfinished or persistent tasks go back to the end of the queue, so a
                        // failing task is retried after every other queued task.
                        if (task.JobFinished == false || task.Persist)
                            queue.Add(task);
                    }
                    else
                    {
                        // A task that is not yet due is added back without running, so the order
                        // of the queue changes but nothing is lost.
                        queue.Add(task);
                    }
                    // The short pause keeps the loop from spinning at full speed while it cycles
                    // through tasks that are not yet due.
                    Thread.Sleep(10);
                }
                Thread.Sleep(PollPeriod);
            }
        }
    }
}
