// Stand-in for Windows.System.Threading.ThreadPool: the work item runs on the .NET thread pool.
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.System.Threading
{
    public delegate void WorkItemHandler(IAsyncAction operation);

    public static class ThreadPool
    {
        public static IAsyncAction RunAsync(WorkItemHandler handler)
        {
            TaskAsyncAction action = null;
            Task work = new Task(() => handler(action));
            action = new TaskAsyncAction(work);
            work.Start(TaskScheduler.Default);
            return action;
        }
    }
}
