/*
 * Keeps in-memory AsyncTaskInfo entries keyed by IdAsyncTask in a ConcurrentDictionary, so several
 * threads can add, remove and query tasks; whether a task is running comes from each entry's Task
 * status.
 */
using Miratix.Kernel.Business;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Miratix.Kernel.Queue
{
    public class TaskPool
    {
        private ConcurrentDictionary<int, AsyncTaskInfo> Tasks;

        public TaskPool()
        {
            Tasks = new ConcurrentDictionary<int, AsyncTaskInfo>();
        }

        public bool IsTaskRunning(int id)
        {
            // An unknown id leaves activeTask null, so the check below returns false.
            AsyncTaskInfo activeTask;
            Tasks.TryGetValue(id, out activeTask);
            
            // Only TaskStatus.Running counts, so a task waiting to start or already finished also
            // gives false.
            return activeTask?.Task?.Status == TaskStatus.Running;
        }

        public void AddTask(AsyncTaskInfo info)
        {
            try
            {
                // Indexer assignment adds or replaces, so adding an id again swaps in the new
                // info.
                Tasks[info.IdAsyncTask] = info;
                Tasks.TryAdd(info.IdAsyncTask, info);
            }
            catch (System.Exception ex)
            {
                throw new BusinessException("Failed to add task", ex);
            }
        }

        public AsyncTaskInfo RemoveTask(int id)
        {
            try
            {
                AsyncTaskInfo deletedInfo = null;
                // Leaves deletedInfo null when the id is absent, so callers get null instead of an
                // exception.
                Tasks.TryRemove(id, out deletedInfo);
                return deletedInfo;
            }
            catch (System.Exception ex)
            {
                throw new BusinessException("Failed to remove task", ex);
            }
        }
    }
}
