using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TELNETRA.Apps.ProjectManagement;
using TELNETRA.Apps.TeamFoundationServer.Model;
using Task = TELNETRA.ZENDELIA.Model.Management.Task;

namespace TELNETRA.Apps.TeamFoundationServer
{
    /// <summary>
    /// Lets the user pick which of the work items that match no task become tasks of the current
    /// project. A work item reached through another's related link becomes a dependent of the
    /// task linked to that other work item, when there is one.
    /// </summary>
    public partial class WISelect : Window
    {
        private ProjectInfo mProjectInfo;
        private List<Task> mAllTasks;

        public WISelect(ProjectInfo projectInfo, List<TfsWorkItemData.TfsWorkItem> workItems, List<Task> allTasks)
        {
            InitializeComponent();
            mProjectInfo = projectInfo;
            mAllTasks = allTasks;
            lvWorkItems.DataContext = workItems;
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            LoadFromTfs loader = new LoadFromTfs(null, mProjectInfo);
            List<Task> tasks = new List<Task>(mAllTasks);
            foreach (TfsWorkItemData.TfsWorkItem item in lvWorkItems.SelectedItems.Cast<TfsWorkItemData.TfsWorkItem>().OrderBy(i => i.ParentId != int.MinValue))
            {
                Task task = loader.UpdateOrAddDataFromTFS(item.TheWorkItem);
                Task parent = tasks.FirstOrDefault(t => t.SourceControlLinkage.Any(s => s.SourceControlID == item.ParentId));
                if (parent != null)
                {
                    task.IsDependent = true;
                    parent.DependentTasks.Add(task);
                }
                else
                {
                    mProjectInfo.CurrentProject.Tasks.Add(task);
                }
                tasks.Add(task);
            }
            Close();
        }
    }
}
