/*
 * Lets a user assign one task to people in the current project and remove those assignments. The
 * constructor stores the task and the shared ProjectInfo instance, then fills two lists by walking
 * every group, group item and person: people whose guid is in the task's AssignedPersonnel go into
 * the tvAssigned tree, and all others go into the cbAssignPersonel combo box. Each assign or
 * remove action updates both sides of the link (the task's guid list and the person's Tasks list),
 * moves the display item to the other list, and raises CommonEvents.ModifiedProject when a handler
 * is attached.
 */
using System;
using System.Windows.Controls;
using TELNETRA.ZENDELIA.Model;
using TELNETRA.ZENDELIA.Model.Management;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    /// <summary>
    /// Interaction logic for AssignTaskTo.xaml
    /// </summary>
    public partial class AssignTaskTo
    {
        /// <summary>
        /// The task being edited; its AssignedPersonnel and each person's Tasks list are changed
        /// directly, with no cancel step.
        /// </summary>
        private Task mTask;
        private ProjectInfo mProjectInfo;

        public AssignTaskTo(Task task)
        {
            mTask = task;
            mProjectInfo = ProjectInfo.Instance;
            // InitializeComponent must run before SetupAssignPopup, because the setup fills
            // tvAssigned and cbAssignPersonel, which exist only after it.
            InitializeComponent();
            SetupAssignPopup();
        }

        private void SetupAssignPopup()
        {
            // Both lists are cleared first, so the popup is rebuilt from the project and the task
            // alone; the selection is reset before the combo items are removed.
            tvAssigned.Items.Clear();
            cbAssignPersonel.SelectedIndex = -1;
            cbAssignPersonel.Items.Clear();

            foreach (Group bg in mProjectInfo.CurrentProject.Groups)
            {
                foreach (GroupItems bgi in bg.Personel)
                {
                    foreach (BasePersonel bp in bgi.Personel)
                    {
                        bool found = false;
                        if (mTask.AssignedPersonnel.Count > 0)
                        {
                            foreach (Guid g in mTask.AssignedPersonnel)
                            {
                                // A person is matched by PersonGuid. The first match puts them in
                                // the tree and ends the guid search, so each visited person entry
                                // lands in exactly one of the two lists.
                                if (bp.PersonGuid == g)
                                {
                                    found = true;
                                    tvAssigned.Items.Add(new TreeViewItem() { Header = "Group: " + bg.Name + "-" + bgi.ObjectName + " Name: " + bp.FullName, Tag = bp });
                                    break;
                                }
                            }
                        }
                        if (!found)
                        {
                            cbAssignPersonel.Items.Add(new ComboBoxItem() { Content = "Group: " + bg.Name + "-" + bgi.ObjectName + " Name: " + bp.FullName, Tag = bp });
                        }
                    }
                }
            }
        }
        
        private void btnAssignOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if(cbAssignPersonel.SelectedItem != null)
            {
                ComboBoxItem cbi = cbAssignPersonel.SelectedItem as ComboBoxItem;
                BasePersonel bp = cbi.Tag as BasePersonel;

                //grab the person to assign task to in projectinfo
                bool found = false;
                // The nested loops find the project entry equal to the Tag person and link both
                // directions: the guid goes into the task and the task into the person's Tasks
                // list. The found flag breaks out of each level after the first match.
                foreach (Group bg in mProjectInfo.CurrentProject.Groups)
                {
                    foreach (GroupItems bgi in bg.Personel)
                    {
                        foreach (BasePersonel bpe in bgi.Personel)
                        {
                            if (bpe == bp)
                            {
                                mTask.AssignedPersonnel.Add(bpe.PersonGuid);
                                bpe.Tasks.Add(mTask);
                                found = true;
                                break;
                            }
                        }
                        if(found)
                        {
                            break;
                        }
                    }
                    if(found)
                    {
                        break;
                    }
                }
                // The combo item's text and Tag are reused, so the tree entry matches what
                // SetupAssignPopup would build.
                tvAssigned.Items.Add(new System.Windows.Controls.TreeViewItem() { Header = cbi.Content, Tag = cbi.Tag });
                cbAssignPersonel.Items.Remove(cbi);
                // Listeners are told of each assignment, and of each removal below.
                CommonEvents sce = CommonEvents.Instance;
                if(sce.ModifiedProject != null)
                {
                    sce.ModifiedProject();
                }
            }
        }

        private void btnAssignDone_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void miDelAssign_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Acts only on the selected tree item, which moves back to the combo box once its
            // links are undone.
            if(tvAssigned.SelectedItem != null)
            {
                System.Windows.Controls.TreeViewItem pm = tvAssigned.SelectedItem as System.Windows.Controls.TreeViewItem;
                BasePersonel bp = pm.Tag as BasePersonel;

                bool found = false;
                foreach (Group bg in mProjectInfo.CurrentProject.Groups)
                {
                    foreach (GroupItems bgi in bg.Personel)
                    {
                        foreach (BasePersonel bpe in bgi.Personel)
                        {
                            if (bpe == bp)
                            {
                                // Only the first guid equal to the person's is removed, and the
                                // break ends the enumeration right after the list changes.
                                foreach (Guid agu in mTask.AssignedPersonnel)
                                {
                                    if (bpe.PersonGuid == agu)
                                    {
                                        mTask.AssignedPersonnel.Remove(agu);
                                        break;
                                    }
                                }
                                found = true;
                                // The task leaves the person's Tasks list even if no guid matched.
                                bpe.Tasks.Remove(mTask);
                                break;
                            }
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }

                cbAssignPersonel.Items.Add(new ComboBoxItem() { Content = pm.Header, Tag = pm.Tag });
                tvAssigned.Items.Remove(pm);
                CommonEvents sce = CommonEvents.Instance;
                if (sce.ModifiedProject != null)
                {
                    sce.ModifiedProject();
                }
            }
        }
        
        private void miDelAll_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each tree item is unlinked the same way as in miDelAssign_Click and copied back to
            // the combo box. The tree is cleared only after the loop, because this foreach is
            // still walking its items.
            foreach(TreeViewItem tvi in tvAssigned.Items)
            {
                BasePersonel bp = tvi.Tag as BasePersonel;
                bool found = false;
                foreach (Group bg in mProjectInfo.CurrentProject.Groups)
                {
                    foreach (GroupItems bgi in bg.Personel)
                    {
                        foreach (BasePersonel bpe in bgi.Personel)
                        {
                            if (bpe == bp)
                            {
                                foreach (Guid agu in mTask.AssignedPersonnel)
                                {
                                    if (bpe.PersonGuid == agu)
                                    {
                                        mTask.AssignedPersonnel.Remove(agu);
                                        break;
                                    }
                                }
                                found = true;
                                bpe.Tasks.Remove(mTask);
                                break;
                            }
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                    if (found)
                    {
                        break;
                    }
                }

                cbAssignPersonel.Items.Add(new ComboBoxItem() { Content = tvi.Header, Tag = tvi.Tag });
            }

            tvAssigned.Items.Clear();
            // One ModifiedProject call covers the whole batch.
            CommonEvents sce = CommonEvents.Instance;
            if (sce.ModifiedProject != null)
            {
                sce.ModifiedProject();
            }
        }
    }
}
