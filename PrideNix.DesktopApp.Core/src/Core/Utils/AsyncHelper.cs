/*
 * Runs an asynchronous delegate to completion from synchronous code by starting it on the
 * thread-pool scheduler, unwrapping the returned inner task and blocking the caller until it
 * finishes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PrideNix.DesktopApp.Core.Utils
{
    /// <summary>
    /// From this: https://stackoverflow.com/questions/5095183/how-would-i-run-an-async-taskt-method-synchronously?noredirect=1&lq=1
    /// </summary>
    public class AsyncHelper
    {
        private static readonly TaskFactory _myTaskFactory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default);

        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            // Starting through the factory runs the delegate without the caller's synchronization
            // context; Unwrap yields the inner task, and GetAwaiter().GetResult() rethrows its
            // original exception rather than an AggregateException.
            return AsyncHelper._myTaskFactory.StartNew<Task<TResult>>(func).Unwrap<TResult>().GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            AsyncHelper._myTaskFactory.StartNew<Task>(func).Unwrap().GetAwaiter().GetResult();
        }
    }
}
