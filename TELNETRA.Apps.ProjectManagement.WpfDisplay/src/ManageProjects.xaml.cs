/*
 * Lets the user move groups between projects, using a tree of projects with their groups beside a
 * flat list of every project's groups. The add menu item remembers the group selected in the list
 * in mGroupToAdd and opens a popup listing projects. Confirming adds that group to the chosen
 * project and rebinds the tree. Deleting removes the group selected in the tree from the one
 * project it was selected under.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using TELNETRA.Display.Windows.WPFModel;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    public partial class ManageProjects : UserControl
    {
        private RegisteredUC mRegisteredUC = RegisteredUC.Instance;

        public ManageProjects()
        {
            InitializeComponent();
            mProjectInfo = ProjectInfo.Instance;

            // The tree lists the projects with their groups; the list beside it has the groups of
            // every project, to be added to another project.
            tvProjects.DataContext = mProjectInfo.Projects;
            // Built once here, so a group that belongs to several projects appears once per
            // project. Later adds and removes do not refresh this list.
            List<ZENDELIA.Model.Management.Group> groups = new List<ZENDELIA.Model.Management.Group>();
            foreach (ZENDELIA.Model.Management.Project p in mProjectInfo.Projects) {
                groups.AddRange(p.Groups);
            }
            lbGroups.ItemsSource = groups;
        }

        private void miAddGroup_Click(object sender, RoutedEventArgs e)
        {
            ppAddToGroup.IsOpen = true;

            // This is null when nothing is selected in the list, and btnAddToProj_Click later adds
            // whatever it holds.
            mGroupToAdd = lbGroups.SelectedItem as ZENDELIA.Model.Management.Group;

            // The group is added to the project chosen here.
            cbAddProj.DataContext = null;
            // Clearing first makes the combo rebind even though the same collection is assigned
            // again.
            cbAddProj.DataContext = mProjectInfo.Projects;
        }

        /// <summary>
        /// Takes the group selected in the tree out of the project it stands under.
        /// </summary>
        private void miDel_Click(object sender, RoutedEventArgs e)
        {
            foreach (ZENDELIA.Model.Management.Project p in mProjectInfo.Projects) {
                // ContainerFromItem returns null for items without a generated container, so only
                // a project whose group node exists and is selected matches. The break limits
                // removal to that one project, even when the group is shared.
                TreeViewItem projectItem = tvProjects.ItemContainerGenerator.ContainerFromItem(p) as TreeViewItem;
                TreeViewItem groupItem = projectItem == null || tvProjects.SelectedItem == null ? null : projectItem.ItemContainerGenerator.ContainerFromItem(tvProjects.SelectedItem) as TreeViewItem;
                if (groupItem != null && groupItem.IsSelected) {
                    p.Groups.Remove(tvProjects.SelectedItem as ZENDELIA.Model.Management.Group);
                    break;
                }
            }
        }

        private void btnAddToProj_Click(object sender, RoutedEventArgs e)
        {
            if (cbAddProj.SelectedItem != null) {
                ppAddToGroup.IsOpen = false;

                ZENDELIA.Model.Management.Project p = cbAddProj.SelectedItem as ZENDELIA.Model.Management.Project;
                p.Groups.Add(mGroupToAdd);

                // The DataContext is reset to null and back so the tree rebuilds and shows the
                // added group.
                tvProjects.DataContext = null;
                tvProjects.DataContext = mProjectInfo.Projects;

            } else {
                // With no project chosen, the popup stays open and an Error output is reported.
                ZENDELIA.Model.Output error = new ZENDELIA.Model.Output();
                error.TypeEnum = ZENDELIA.Model.OutputType.Error;
                error.Position = 0;
                error.LineNumber = 0;
                error.Message = "A project name is required!";
                ReportErrors(error);
            }
        }
        private void ReportErrors(ZENDELIA.Model.Output output)
        {
            if (mRegisteredUC.ReportErrors != null) {
                mRegisteredUC.ReportErrors(output);
            }
        }
    }
}
