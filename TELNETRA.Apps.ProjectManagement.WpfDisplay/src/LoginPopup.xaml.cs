/*
 * Login window that lists every person found across all projects' groups, checks a password for
 * those who have one, and records the chosen person on the ProjectInfo it was given. setupComboBox
 * gathers personnel from each project's catch-all group and then its other groups, merging repeats
 * by PersonGuid into one entry that lists every project the person appears in. Each entry becomes
 * a combo item whose Tag holds it. Selecting an item sets the person and their projects, and the
 * login button validates them. For anyone whose permissions are not None, login hides the projects
 * they are not part of. The window refuses to close until login succeeds.
 */
using TELNETRA.ZENDELIA.Security;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    public partial class LoginPopup : Window
    {
        private ProjectInfo mPi;
        /// <summary>
        /// One entry per person. Position comes from the first group item the person was found
        /// under.
        /// </summary>
        private class GroupedPersonnel
        {
            public ZENDELIA.Model.Management.BasePersonel Personnel { get; set; }
            public string Position { get; set; }
            public ObservableCollection<ZENDELIA.Model.Management.Project> AssociatedProject { get; set; }
        }

        private ObservableCollection<ZENDELIA.Model.Management.Project> mAssignedProjects = 
            new ObservableCollection<ZENDELIA.Model.Management.Project>();
        private ZENDELIA.Model.Management.BasePersonel mBp = null;
        /// <summary>
        /// Read by Window_Closing and set only by a successful login.
        /// </summary>
        private bool mAllowClose = false;

        public LoginPopup( ProjectInfo pi )
        {
            InitializeComponent();
            mPi = pi;

            // Both error images are made from the system error icon.
            tbPasswordError.Source = tbUserError.Source =
            System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Error.Handle,
            Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            setupComboBox();
        }

        private void setupComboBox()
        {
            List<GroupedPersonnel> personnel = new List<GroupedPersonnel>();

            foreach (ZENDELIA.Model.Management.Project p in mPi.Projects) {
                // Each project's catch-all group is scanned before its other groups, so a person
                // found there takes their Position from it. The same list is passed through every
                // call and grows.
                personnel = GetGroupedPersonnel(p, p.CatchAllGroup, personnel);

                foreach (ZENDELIA.Model.Management.Group g in p.Groups) {
                    personnel = GetGroupedPersonnel(p, g, personnel);
                }
            }

            PopulatePersonnel(personnel);
        }

        private List<GroupedPersonnel> GetGroupedPersonnel(ZENDELIA.Model.Management.Project proj, ZENDELIA.Model.Management.Group g, List<GroupedPersonnel> groupedPersonnel)
        {
            foreach (ZENDELIA.Model.Management.GroupItems gi in g.Personel) {
                foreach (ZENDELIA.Model.Management.BasePersonel bp in gi.Personel) {
                    GroupedPersonnel gp = null;

                    if (groupedPersonnel.Count != 0) {
                            // People are matched by PersonGuid rather than by object, so separate
                            // objects for the same person merge, and the first match is used.
                            List<GroupedPersonnel> gpl = groupedPersonnel.Where(existing => existing.Personnel.PersonGuid == bp.PersonGuid).ToList();
                        if (gpl != null && gpl.Count > 0) {
                            gp = gpl[0];
                        }
                    }

                    if (gp == null) {
                        gp = new GroupedPersonnel();
                        gp.Personnel = bp;
                        // Position is set only when the person is first seen. Later sightings add
                        // projects but keep this position.
                        gp.Position = gi.ObjectName;
                        gp.AssociatedProject = new ObservableCollection<ZENDELIA.Model.Management.Project>();
                        gp.AssociatedProject.Add(proj);
                        groupedPersonnel.Add(gp);
                    } else {
                        // The Contains check stops a project being listed twice when a person is
                        // in several of its groups.
                        if (!gp.AssociatedProject.Contains(proj)) {
                            gp.AssociatedProject.Add(proj);
                        }
                    }
                }
            }

            return groupedPersonnel;
        }

        private void PopulatePersonnel(List<GroupedPersonnel> groupedPersonnel)
        {
            foreach (GroupedPersonnel gp in groupedPersonnel) {
                System.Windows.Controls.StackPanel combo_Item = new System.Windows.Controls.StackPanel();
                // The Tag lets cbSelectUser_SelectionChanged get the entry back from the selected
                // item.
                combo_Item.Tag = gp;
                combo_Item.Orientation = System.Windows.Controls.Orientation.Horizontal;

                System.Windows.Controls.TextBlock position = new System.Windows.Controls.TextBlock();
                position.Text = gp.Position;
                position.Margin = new Thickness(0, 0, 5, 0);

                System.Windows.Controls.Border b = new System.Windows.Controls.Border();
                b.BorderThickness = new Thickness(0, 0, 2, 0);
                b.BorderBrush = System.Windows.Media.Brushes.LightGray;
                b.Child = position;
                combo_Item.Children.Add(b);

                System.Windows.Controls.TextBlock personnelName = new System.Windows.Controls.TextBlock();
                personnelName.Text = gp.Personnel.FullName;
                personnelName.Margin = new Thickness(5, 0, 0, 0);
                combo_Item.Children.Add(personnelName);

                cbSelectUser.Items.Add(combo_Item);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!mAllowClose) {
                // Cancels every close request, the title bar included, until a login succeeds.
                e.Cancel = true;
            }
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // mBp is set only in cbSelectUser_SelectionChanged, so without a selection the user
            // error is shown and login stops.
            if (cbSelectUser.SelectedItem == null) {
                tbUserError.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            
            if (mBp.HasPassword == true) {
                 // The typed password is compared with the decrypted stored password. On a
                 // mismatch the error icon is shown and the window stays open.
                 if (pbPwd.Password != Cryptography.Decrypt(mBp.Password, "DECRYPTION_KEY_PLACEHOLDER")) {
                     tbPasswordError.Visibility = System.Windows.Visibility.Visible;
                     return;
                 }
            }

            // Example: with projects A, B and C, a person only in A gets B and C moved to
            // HiddenProjects, and Projects becomes [A]. People whose permissions are None keep
            // every project.
            if (mBp.Permissions != ZENDELIA.Model.Management.PersonnelPermission.None) {
                mPi.HiddenProjects.AddRange(mPi.Projects.Except(mAssignedProjects));
                mPi.Projects = mAssignedProjects;
            }

            // This must be set before Close, or Window_Closing cancels the close.
            mAllowClose = true;
            mPi.LoggedInPersonnel = mBp;
            this.Close();
        }

        private void cbSelectUser_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbSelectUser.SelectedItem != null) {
                tbUserError.Visibility = System.Windows.Visibility.Hidden;
                System.Windows.Controls.StackPanel s = cbSelectUser.SelectedItem as System.Windows.Controls.StackPanel;
                GroupedPersonnel gp = s.Tag as GroupedPersonnel;

                mBp = gp.Personnel;
                // The password box is shown only for people who have a password.
                if (gp.Personnel.HasPassword) {
                    spPwd.Visibility = System.Windows.Visibility.Visible;
                } else {
                    spPwd.Visibility = System.Windows.Visibility.Hidden;
                }

                mAssignedProjects = gp.AssociatedProject;
            }
        }

        private void pbPwd_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any typing in the password box hides the previous password error.
            tbPasswordError.Visibility = System.Windows.Visibility.Hidden;
        }

        private void pbPwd_KeyDown_1(object sender, KeyEventArgs e)
        {
            // Enter in the password box does the same as clicking login.
            if (e.Key == Key.Return) {
                btnLogin_Click(sender, e);
            }
        }
    }
}
