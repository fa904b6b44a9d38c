/*
 * Checks the currency extension methods' rounding, and checks that VEJobList runs jobs whose
 * AllowNextTry time has come, calling DoTask again until the job sets JobFinished. The private Job
 * counts its runs and signals an event once it finishes, so the test can wait on it.
 */
using System;
using System.Threading;
using SeltaDor;
using Xunit;

namespace KioskTests
{
    public class SeltaDorTests
    {
        [Fact]
        public void CurrencyConversionsRoundAwayFromZero()
        {
            Assert.Equal(29, 0.29.DollarsToCents());
            // Midpoints round away from zero, so 0.125 gives 13 cents and -0.125 gives -13.
            Assert.Equal(13, 0.125.DollarsToCents());
            Assert.Equal(-13, (-0.125).DollarsToCents());
            Assert.Equal(1.5, CurrencyUtilities.CentsToDollars(150));
            // The third argument compares to 10 decimal places, allowing for binary double error.
            Assert.Equal(0.13, 0.125.Round(), 10);
            Assert.Equal(2.68m, 2.675m.Round());
        }

        private class Job : iDelayedExecution
        {
            public int Runs;
            public int FailuresLeft;
            public DateTime AllowNextTry { get; set; }
            public bool Persist => false;
            public bool JobFinished { get; private set; }
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
            public void DoTask()
            {
                Runs++;
                // Compares before decrementing: with FailuresLeft 2 the runs see 2, 1 and then 0,
                // so only the third run finishes.
                JobFinished = FailuresLeft-- <= 0;
                if (JobFinished) Done.Set();
            }
        }

        [Fact]
        public void JobListRunsDueJobsAndRetriesFailedOnes()
        {
            var list = new VEJobList();
            var failing = new Job { FailuresLeft = 2, AllowNextTry = DateTime.MinValue };
            // Due one second after adding, so the list must hold this job until its time and then
            // run it once.
            var later = new Job { AllowNextTry = DateTime.Now.AddSeconds(1) };
            list.addJob(failing);
            list.addJob(later);
            Assert.True(failing.Done.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(3, failing.Runs);
            Assert.True(later.Done.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(1, later.Runs);
        }
    }
}
