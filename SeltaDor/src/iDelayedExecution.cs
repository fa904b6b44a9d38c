using System;

namespace SeltaDor
{
    /// <summary>
    /// A task, like a stick of dynamite, that must only be executed once on a separate thread.
    /// Usually, these are complex or long-running tasks that should be executed on a thread
    /// to remain async to the user experience.
    /// </summary>
    public interface iDelayedExecution
    {
        /// <summary>
        /// Executes the task described in the implementation
        /// </summary>
        void DoTask();
        /// <summary>
        /// The task is finished.
        /// </summary>
        bool JobFinished { get; }
        /// <summary>
        /// It's ok to run the task again since <see cref="AllowNextTry"/> has been triggered.
        /// </summary>
        DateTime AllowNextTry { get; }
        /// <summary>
        /// When set, the job will execute indefinitely (until the program terminates)
        /// </summary>
        bool Persist { get; }
    }
}
