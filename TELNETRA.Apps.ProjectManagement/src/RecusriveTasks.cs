/*
 * Flattens a task and all tasks reachable through DependentTasks into one list, each parent before
 * its dependents.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TELNETRA.Apps.ProjectManagement
{
    public static class RecusriveTasks
    {
        public static void GetRecursiveTasks(ref List<TELNETRA.ZENDELIA.Model.Management.Task> retTasks,
                                     TELNETRA.ZENDELIA.Model.Management.Task task)
        {
            // A task reached by two paths is added once per path.
            retTasks.Add(task);
            foreach (var item in task.DependentTasks)
            {
                RecusriveTasks.GetRecursiveTasks(ref retTasks, item);
            }
        }
    }
}
