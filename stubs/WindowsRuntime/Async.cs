// Stand-in for the Windows Runtime async bridge: IAsyncAction/IAsyncOperation (Windows.Foundation),
// AsyncInfo and the event token table (System.Runtime.InteropServices.WindowsRuntime), and the
// AsTask/AsAsyncAction/GetAwaiter extensions (System.WindowsRuntimeSystemExtensions). Each async
// object wraps a .NET Task, so awaiting it awaits the Task.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Foundation
{
    public interface IAsyncAction { }

    public interface IAsyncOperation<TResult> { }

    internal sealed class TaskAsyncAction : IAsyncAction
    {
        internal readonly Task Task;
        internal TaskAsyncAction(Task task) { Task = task; }
    }

    internal sealed class TaskAsyncOperation<TResult> : IAsyncOperation<TResult>
    {
        internal readonly Task<TResult> Task;
        internal TaskAsyncOperation(Task<TResult> task) { Task = task; }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class AsyncInfo
    {
        public static IAsyncAction Run(Func<CancellationToken, Task> taskProvider)
        {
            return new TaskAsyncAction(taskProvider(CancellationToken.None));
        }

        public static IAsyncOperation<TResult> Run<TResult>(Func<CancellationToken, Task<TResult>> taskProvider)
        {
            return new TaskAsyncOperation<TResult>(taskProvider(CancellationToken.None));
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
            return ((TaskAsyncAction)source).Task;
        }

        public static Task AsTask(this IAsyncAction source, CancellationToken cancellationToken)
        {
            return ((TaskAsyncAction)source).Task.WaitAsync(cancellationToken);
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source)
        {
            return ((TaskAsyncOperation<TResult>)source).Task;
        }

        public static Task<TResult> AsTask<TResult>(this IAsyncOperation<TResult> source, CancellationToken cancellationToken)
        {
            return ((TaskAsyncOperation<TResult>)source).Task.WaitAsync(cancellationToken);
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
