/*
 * Runs an async delegate to completion from synchronous code. The delegate is started on the
 * thread-pool scheduler, so its continuations do not need the caller's blocked thread. Unwrap
 * flattens the nested task, and GetAwaiter().GetResult() rethrows the original exception rather
 * than an AggregateException.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace DMTransferClient
{
    public static class AsyncHelper
    { 
        private static readonly TaskFactory _taskFactory = new
            TaskFactory(CancellationToken.None,
            TaskCreationOptions.None,
            TaskContinuationOptions.None,
            TaskScheduler.Default);

        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
            => _taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();

        public static void RunSync(Func<Task> func)
            => _taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
    } 
}
