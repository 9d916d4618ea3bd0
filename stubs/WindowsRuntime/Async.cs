// Stand-in for the Windows Runtime async bridge: IAsyncAction/IAsyncOperation (Windows.Foundation),
// AsyncInfo and the event token table (System.Runtime.InteropServices.WindowsRuntime), and the
// AsTask/AsAsyncAction/GetAwaiter extensions (System.WindowsRuntimeSystemExtensions). Each async
// object wraps a .NET Task, so awaiting it awaits the Task; one made by AsyncInfo.Run is cancelled
// through the token handed to AsTask, as the real one is.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    /// <summary>
    /// Empty in this stub, unlike the Windows Runtime interface, which inherits IAsyncInfo (Id,
    /// Status, ErrorCode, Cancel, Close) and adds Completed and GetResults; here it can only be
    /// awaited or turned into a Task.
    /// </summary>
    public interface IAsyncAction { }

    public interface IAsyncOperation<TResult> { }

    internal sealed class TaskAsyncAction : IAsyncAction
    {
        internal readonly Task Task;
        internal readonly CancellationTokenSource Cancellation;
        internal TaskAsyncAction(Task task, CancellationTokenSource cancellation = null) { Task = task; Cancellation = cancellation; }
    }

    internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        internal readonly Task<TResult> Task;
        internal readonly CancellationTokenSource Cancellation;
        internal TaskAsyncOperation(Task<TResult> task, CancellationTokenSource cancellation = null) { Task = task; Cancellation = cancellation; }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class AsyncInfo
    {
        public static IAsyncAction Run(Func<CancellationToken, Task> taskProvider)
        {
            CancellationTokenSource cancellation = new CancellationTokenSource();
            return new TaskAsyncAction(taskProvider(cancellation.Token), cancellation);
        }

        public static IAsyncOperation<TResult> Run<TResult>(Func<CancellationToken, Task<TResult>> taskProvider)
        {
            CancellationTokenSource cancellation = new CancellationTokenSource();
            return new TaskAsyncOperation<TResult>(taskProvider(cancellation.Token), cancellation);
        }
    }

    public struct EventRegistrationToken
    {
        internal long Value;
    }

    public sealed class EventRegistrationTokenTable<T> where T : class
    {
        private readonly System.Collections.Generic.Dictionary<long, T> handlers = new System.Collections.Generic.Dictionary<long, T>();
        private long next;

        public static EventRegistrationTokenTable<T> GetOrCreateEventRegistrationTokenTable(ref EventRegistrationTokenTable<T> refEventTable)
        {
            if (refEventTable == null)
                Interlocked.CompareExchange(ref refEventTable, new EventRegistrationTokenTable<T>(), null);
            return refEventTable;
        }

        public EventRegistrationToken AddEventHandler(T handler)
        {
            lock (handlers)
            {
                EventRegistrationToken token = new EventRegistrationToken { Value = ++next };
                if (handler != null)
                    handlers[token.Value] = handler;
                return token;
            }
        }

        public void RemoveEventHandler(EventRegistrationToken token)
        {
            lock (handlers) handlers.Remove(token.Value);
        }

        /// <summary>Removes the latest registration of handler, if any.</summary>
        public void RemoveEventHandler(T handler)
        {
            lock (handlers)
            {
                long latest = 0;
                foreach (System.Collections.Generic.KeyValuePair<long, T> entry in handlers)
                    if (entry.Key > latest && Equals(entry.Value, handler))
                        latest = entry.Key;
                handlers.Remove(latest);
            }
        }

        /// <summary>All registered handlers combined into one delegate, or null when there are none.</summary>
        public T InvocationList
        {
            get
            {
                lock (handlers)
                {
                    Delegate all = null;
                    foreach (T h in handlers.Values)
                        all = Delegate.Combine(all, (Delegate)(object)h);
                    return (T)(object)all;
                }
            }
        }
    }
}

namespace System
{
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task AsTask(this IAsyncAction source)
        {
            // The cast means only actions made by this stub (AsyncInfo.Run or AsAsyncAction) work;
            // any other IAsyncAction throws InvalidCastException, whereas the Windows Runtime
            // extension adapts any implementation.
            return ((TaskAsyncAction)source).Task;
        }

        public static Task AsTask(this IAsyncAction source, CancellationToken cancellationToken)
        {
            TaskAsyncAction action = (TaskAsyncAction)source;
            return Cancellable(action.Task, action.Cancellation, cancellationToken);
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return ((TaskAsyncOperation<TResult>)source).Task;
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source, CancellationToken cancellationToken)
        {
            TaskAsyncOperation<TResult> operation = (TaskAsyncOperation<TResult>)source;
            return Cancellable(operation.Task, operation.Cancellation, cancellationToken);
        }

        // A cancelled token cancels the work and ends the returned task as cancelled
        // (TaskCanceledException), whatever the work threw on its way out.
        private static async Task Cancellable(Task task, CancellationTokenSource work, CancellationToken cancellationToken)
        {
            try { await task.WaitAsync(cancellationToken); }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                work?.Cancel();
                throw new TaskCanceledException();
            }
        }

        private static async Task<TResult> Cancellable<TResult>(Task<TResult> task, CancellationTokenSource work, CancellationToken cancellationToken)
        {
            try { return await task.WaitAsync(cancellationToken); }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
            {
                work?.Cancel();
                throw new TaskCanceledException();
            }
        }

        public static TaskAwaiter GetAwaiter(this IAsyncAction source)
        {
            return source.AsTask().GetAwaiter();
        }

        public static TaskAwaiter<TResult> GetAwaiter<TResult>(this IAsyncOperation<TResult> source)
        {
            return source.AsTask().GetAwaiter();
        }

        public static IAsyncAction AsAsyncAction(this Task source)
        {
            return new TaskAsyncAction(source);
        }
    }
}
