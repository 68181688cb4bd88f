/*
 * Shows the current project's groups in a tree and lets an administrator put personnel into them,
 * either through right-click menus with a confirming popup or by dragging from four role lists
 * onto the tree. Each list is filled from the catch-all group and every group, keeping only
 * entries whose ObjectName is that role and whose people are not already listed. A menu click or
 * drag start records the role in mTypeToMod, and the person in mObjToAdd for menus or the drag
 * payload for drops. AddToGroup then edits the shared ProjectInfo.Instance project. Deleting from
 * the tree hands entries back to the catch-all group.
 */
using TELNETRA.ZENDELIA.Model;
using TELNETRA.ZENDELIA.Model.Management;
using TELNETRA.Display.Windows.WPFModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    /// <summary>
    /// Interaction logic for ManageGroups.xaml
    /// </summary>
    public partial class ManageGroups : UserControl
    {
        /// <summary>
        /// Shared singleton whose CurrentProject supplies the groups and catch-all group that every
        /// handler reads and edits.
        /// </summary>
        private ProjectInfo mProjectInfo;
        /// <summary>
        /// Role chosen by the last menu click or drag start. AddToGroup reads it to decide which
        /// ObjectName to look up and create, so it must be set before AddToGroup runs.
        /// </summary>
        private TypeToModify mTypeToMod;
        private object mObjToAdd;              // Use for drag/drop and adding through context menu (Right click in groups)
        /// <summary>
        /// Singleton holding the error callback that ReportErrors forwards messages to.
        /// </summary>
        private RegisteredUC mRegisteredUC = RegisteredUC.Instance;
        /// <summary>
        /// TreeViewItem last found under the cursor by tvGroups_DragOver. tvGroups_Drop uses it to
        /// decide where a drop goes.
        /// </summary>
        private TreeViewItem mItem;
        /// <summary>
        /// ListBox where the current drag began, set at every left-button press on a role list.
        /// </summary>
        private ListBox dragSource = null;

        /// <summary>
        /// Binds the tree and the four role lists to project data. It then disables all of them for
        /// a logged-in user without Administrator permission. If no one is logged in,
        /// LoggedInPersonnel is null and the controls stay enabled.
        /// </summary>
        public ManageGroups()
        {
            this.InitializeComponent();
            this.mProjectInfo = ProjectInfo.Instance;
            
            this.tvGroups.DataContext = this.mProjectInfo.CurrentProject.Groups;

            // Each list gets its own new ObservableCollection, built from the groups as they are
            // at construction.
            this.lbManagers.DataContext = this.UniqueManagers();
            this.lbDevelopers.DataContext = this.UniqueDevelopers();
            this.lbTesters.DataContext = this.UniqueTesters();
            this.lbQA.DataContext = this.UniqueQAs();

            if (this.mProjectInfo.LoggedInPersonnel != null)
            {
                // Only Administrator is checked here. Any other permission value turns off both
                // drag sources and the drop target.
                if (this.mProjectInfo.LoggedInPersonnel.Permissions != PersonnelPermission.Administrator)
                {
                    this.lbDevelopers.IsEnabled = false;
                    this.lbManagers.IsEnabled = false;
                    this.lbQA.IsEnabled = false;
                    this.lbTesters.IsEnabled = false;
                    this.tvGroups.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Collects the "Managers" entries for the managers list. The catch-all group is scanned
        /// before the named groups, so when two entries share a person, the catch-all one is the
        /// one kept.
        /// </summary>
        private ObservableCollection<GroupItems> UniqueManagers()
        {
            ObservableCollection<GroupItems> retVal = new ObservableCollection<GroupItems>();
            Group catchAllGroup = this.mProjectInfo.CurrentProject.CatchAllGroup;

            // The ObjectName match is exact and case-sensitive. An entry named "managers" would
            // not appear.
            foreach (GroupItems gi in catchAllGroup.Personel)
            {
                if (gi.ObjectName == "Managers")
                    this.DetermineAddGI(retVal, gi);
            }

            foreach (Group group in this.mProjectInfo.CurrentProject.Groups)
            {
                foreach (GroupItems gi in group.Personel)
                {
                    if (gi.ObjectName == "Managers")
                        this.DetermineAddGI(retVal, gi);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same scan as UniqueManagers, but it keeps entries whose ObjectName is "Developers".
        /// </summary>
        private ObservableCollection<GroupItems> UniqueDevelopers()
        {
            ObservableCollection<GroupItems> retVal = new ObservableCollection<GroupItems>();
            Group catchAllGroup = this.mProjectInfo.CurrentProject.CatchAllGroup;

            foreach (GroupItems gi in catchAllGroup.Personel)
            {
                if (gi.ObjectName == "Developers")
                    this.DetermineAddGI(retVal, gi);
            }

            foreach (Group group in this.mProjectInfo.CurrentProject.Groups)
            {
                foreach (GroupItems gi in group.Personel)
                {
                    if (gi.ObjectName == "Developers")
                        this.DetermineAddGI(retVal, gi);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same scan as UniqueManagers, but it keeps entries whose ObjectName is "Testers".
        /// </summary>
        private ObservableCollection<GroupItems> UniqueTesters()
        {
            ObservableCollection<GroupItems> retVal = new ObservableCollection<GroupItems>();
            Group catchAllGroup = this.mProjectInfo.CurrentProject.CatchAllGroup;

            foreach (GroupItems gi in catchAllGroup.Personel)
            {
                if (gi.ObjectName == "Testers")
                    this.DetermineAddGI(retVal, gi);
            }

            foreach (Group group in this.mProjectInfo.CurrentProject.Groups)
            {
                foreach (GroupItems gi in group.Personel)
                {
                    if (gi.ObjectName == "Testers")
                        this.DetermineAddGI(retVal, gi);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same scan as UniqueManagers, but it keeps entries whose ObjectName is the full string
        /// "Quality Assurance".
        /// </summary>
        private ObservableCollection<GroupItems> UniqueQAs()
        {
            ObservableCollection<GroupItems> retVal = new ObservableCollection<GroupItems>();
            Group catchAllGroup = this.mProjectInfo.CurrentProject.CatchAllGroup;

            foreach (GroupItems gi in catchAllGroup.Personel)
            {
                if (gi.ObjectName == "Quality Assurance")
                    this.DetermineAddGI(retVal, gi);
            }

            foreach (Group group in this.mProjectInfo.CurrentProject.Groups)
            {
                foreach (GroupItems gi in group.Personel)
                {
                    if (gi.ObjectName == "Quality Assurance")
                        this.DetermineAddGI(retVal, gi);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Adds the whole entry gi to retVal unless any of its people shares a PersonGuid with
        /// anyone already in retVal. Example: retVal holds an entry with A and B. An entry with B
        /// and C is skipped entirely, so C is not listed through it. An entry with C and D is
        /// added.
        /// </summary>
        private void DetermineAddGI(ObservableCollection<GroupItems> retVal, GroupItems gi)
        {
            // The first entry is always taken, even if it lists the same person twice.
            if (retVal.Count == 0)
                retVal.Add(gi);
            else
            {
                // isMatch starts true, so an entry with no people passes every check and is always
                // added.
                bool isMatch = true;
                // The three nested loops compare GUIDs, not object references. Each break exits
                // one level, so the first shared GUID ends the whole search.
                foreach (BasePersonel bp in gi.Personel)
                {
                    foreach (GroupItems item in retVal)
                    {
                        foreach (BasePersonel intBp in item.Personel)
                        {
                            if (intBp.PersonGuid == bp.PersonGuid)
                            {
                                isMatch = false;
                                break;
                            }
                        }

                        if (!isMatch)
                            break;
                    }

                    if (!isMatch)
                        break;
                }

                if (isMatch)
                    retVal.Add(gi);
            }
        }

        /// <summary>
        /// Sends output to the registered callback if one exists. With no callback, the message is
        /// dropped and nothing else happens.
        /// </summary>
        private void ReportErrors(Output output)
        {
            if (this.mRegisteredUC.ReportErrors != null)
                this.mRegisteredUC.ReportErrors(output);
        }

        /// <summary>
        /// Opens the new-group popup and puts the cursor in its name box. btnAddNewToGroup_Click
        /// does the actual work.
        /// </summary>
        public void btnAddGroup_Click(object sender, RoutedEventArgs e)
        {
            this.ppAddNewGroup.IsOpen = true;
            this.tbNewGroupName.Focus();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Removes whatever is selected in the tree. A Group is deleted outright. A role entry or a
        /// person is taken out, and the affected entry is put into the catch-all group if it is not
        /// already there.
        /// </summary>
        private void miDel_Click(object sender, RoutedEventArgs e)
        {
            if (this.tvGroups.SelectedItem != null)
            {
                // When a group is removed, its entries are not copied to the catch-all group.
                if (this.tvGroups.SelectedItem is Group)
                    this.mProjectInfo.CurrentProject.Groups.Remove((Group)this.tvGroups.SelectedItem);
                else if (this.tvGroups.SelectedItem is GroupItems)
                {
                    GroupItems gi = (GroupItems)this.tvGroups.SelectedItem;

                    // Only the first group holding this entry loses it. The break stops the search
                    // there.
                    foreach (Group group in this.mProjectInfo.CurrentProject.Groups)
                    {
                        if (group.Personel.Contains(gi))
                        {
                            group.Personel.Remove(gi);
                            // The catch-all group keeps a single copy of the entry, so deleting
                            // the same entry again does not duplicate it there.
                            if (!this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Contains(gi))
                            {
                                this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Add(gi);
                            }

                            break;
                        }
                    }
                    
                }
                else if (this.tvGroups.SelectedItem is BasePersonel)
                {
                    // Removes the person from the first entry in each group that contains them.
                    // That entry, now without the person, is then placed in the catch-all group.
                    BasePersonel bp = (BasePersonel)this.tvGroups.SelectedItem;

                    foreach (Group group in this.mProjectInfo.CurrentProject.Groups)
                    {
                        foreach (GroupItems gi in group.Personel)
                        {
                            if (gi.Personel.Contains(bp))
                            {
                                gi.Personel.Remove(bp);
                                if (!this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Contains(gi))
                                {
                                    this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Add(gi);
                                }
                                // This break ends only the scan of this group's entries. The outer
                                // loop goes on, so the same person is also removed from one entry
                                // in each later group.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the menu path for adding a manager. It records the role and the selected list
        /// item, then opens the group picker. btnAddToGroup_Click completes the add.
        /// </summary>
        private void miAddManager_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbManagers.SelectedItem != null)
            {
                // Setting DataContext to null and back forces the combo box to rebind. Assigning
                // the same collection again would not raise a change, and groups added since the
                // last opening would not be shown.
                this.cbAddGroups.DataContext = null;
                this.cbAddGroups.DataContext = this.mProjectInfo.CurrentProject.Groups;
                this.mTypeToMod = TypeToModify.Manager;
                // Whatever the list holds as SelectedItem is stored as is. AddToGroup later treats
                // it as a BasePersonel.
                this.mObjToAdd = this.lbManagers.SelectedItem;
                this.ppAddToGroup.IsOpen = true;
                this.cbAddGroups.Focus();
            }
            else
            {
                // Output is filled with zero Position and LineNumber because the message does not
                // refer to a source location.
                Output output = new Output();
                output.TypeEnum = OutputType.Error;
                output.Position = 0;
                output.LineNumber = 0;
                output.Message = "Select a Manager first.";

                this.ReportErrors(output);
            }
        }

        /// <summary>
        /// Same as miAddManager_Click for the developers list and role, except that a missing
        /// selection is reported as Info rather than Error.
        /// </summary>
        private void miAddDev_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbDevelopers.SelectedItem != null)
            {
                this.cbAddGroups.DataContext = null;
                this.cbAddGroups.DataContext = this.mProjectInfo.CurrentProject.Groups;
                this.mTypeToMod = TypeToModify.Developer;
                this.mObjToAdd = this.lbDevelopers.SelectedItem;
                this.ppAddToGroup.IsOpen = true;
                this.cbAddGroups.Focus();
            }
            else
            {
                Output output = new Output();
                output.TypeEnum = OutputType.Info;
                output.Position = 0;
                output.LineNumber = 0;
                output.Message = "Unknown Item to Add.  Select a Developer first.";

                this.ReportErrors(output);
            }
        }

        /// <summary>
        /// Same as miAddManager_Click for the testers list and role. A missing selection is
        /// reported as Info.
        /// </summary>
        private void miAddTester_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbTesters.SelectedItem != null)
            {
                this.cbAddGroups.DataContext = null;
                this.cbAddGroups.DataContext = this.mProjectInfo.CurrentProject.Groups;
                this.mTypeToMod = TypeToModify.Tester;
                this.mObjToAdd = this.lbTesters.SelectedItem;
                this.ppAddToGroup.IsOpen = true;
                this.cbAddGroups.Focus();
            }
            else
            {
                Output output = new Output();
                output.TypeEnum = OutputType.Info;
                output.Position = 0;
                output.LineNumber = 0;
                output.Message = "Unknown Item to Add.  Select a Tester first.";

                this.ReportErrors(output);
            }
        }

        /// <summary>
        /// Same as miAddManager_Click for the quality assurance list and role. A missing selection
        /// is reported as Error.
        /// </summary>
        private void miAddQA_Click(object sender, RoutedEventArgs e)
        {
            if (this.lbQA.SelectedItem != null)
            {
                this.cbAddGroups.DataContext = null;
                this.cbAddGroups.DataContext = this.mProjectInfo.CurrentProject.Groups;
                this.mTypeToMod = TypeToModify.QA;
                this.mObjToAdd = this.lbQA.SelectedItem;
                this.ppAddToGroup.IsOpen = true;
                this.cbAddGroups.Focus();
            }
            else
            {
                Output output = new Output();
                output.TypeEnum = OutputType.Error;
                output.Position = 0;
                output.LineNumber = 0;
                output.Message = "Unknown Item to Add. Select a Quality Assurance Personel first.";

                this.ReportErrors(output);
            }
        }

        /// <summary>
        /// Confirms the group picker. It closes the popup and adds mObjToAdd to the chosen group
        /// under mTypeToMod, both set by the miAdd handler that opened the popup.
        /// </summary>
        private void btnAddToGroup_Click(object sender, RoutedEventArgs e)
        {
            if (this.cbAddGroups.SelectedItem != null)
            {
                this.ppAddToGroup.IsOpen = false;
                // The cast uses as, so a selected item that is not a Group arrives in AddToGroup
                // as null.
                Group group = this.cbAddGroups.SelectedItem as Group;

                this.AddToGroup(group);
            }
            else
            {
                Output output = new Output();
                output.TypeEnum = OutputType.Error;
                output.Position = 0;
                output.LineNumber = 0;
                output.Message = "Select a Group to add to first.";

                this.ReportErrors(output);
            }
        }

        /// <summary>
        /// Adds mObjToAdd to group under the role in mTypeToMod. If the group has no entry for that
        /// role, a new one is made. If the person is already in that entry, an error is reported
        /// instead. Nothing is added unless the catch-all group has at least one entry with that
        /// role name.
        /// </summary>
        private void AddToGroup(Group group)
        {
            // ModifiedProject is raised before any change and whatever the outcome, including when
            // nothing ends up being added.
            CommonEvents ce = CommonEvents.Instance;
            if (ce.ModifiedProject != null)
                ce.ModifiedProject();

            // This query is deferred. It runs each time Count() is called on it below.
            var devRight = (from p in this.mProjectInfo.CurrentProject.CatchAllGroup.Personel
                            where p.ObjectName == "Developers"
                            select p);

            
            // Set when the group already has an entry for the role. It keeps the add from also
            // creating a second entry for that role.
            bool matchFound = false;

            switch (this.mTypeToMod)
            {
                case TypeToModify.Developer:
                    {
                        // Gate: with no "Developers" entry in the catch-all group, a developer add
                        // does nothing and reports no error.
                        if (devRight.Count() > 0)
                        {
                            // A group with no entries gets a new role entry holding just this
                            // person. If mObjToAdd is not a BasePersonel, as yields null and null
                            // is what goes into the entry.
                            if (group.Personel.Count == 0)
                            {
                                GroupItems gi = new GroupItems();
                                gi.ObjectName = "Developers";
                                gi.Personel.Add(this.mObjToAdd as BasePersonel);
                                // Removes an entry equal to the new one from the catch-all group,
                                // using GroupItems equality, so the person is not listed both
                                // there and in a group.
                                if (this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Contains(gi))
                                {
                                    this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Remove(gi);
                                }
                                group.Personel.Add(gi);
                            }
                            else
                            {
                                // Example: group holds Managers{A} and Developers{B}. Adding
                                // developer C finds Developers, sets matchFound and adds C. Adding
                                // developer B reports the error instead.
                                foreach (GroupItems gi in group.Personel)
                                {
                                    if (gi.ObjectName == "Developers")
                                    {
                                        BasePersonel bp = this.mObjToAdd as BasePersonel;
                                        matchFound = true;
                                        // The person is matched by Contains, using BasePersonel
                                        // equality, not by PersonGuid as DetermineAddGI does.
                                        if (gi.Personel.Contains(bp))
                                        {
                                            Output output = new Output();
                                            output.TypeEnum = OutputType.Error;
                                            output.Position = 0;
                                            output.LineNumber = 0;
                                            output.Message = "Personel already exists in the group!";

                                            this.ReportErrors(output);
                                            // The break stops the scan at the first entry that
                                            // already holds the person. Entries after it are not
                                            // visited.
                                            break;
                                        }

                                        // There is no break after a successful add, so if a group
                                        // has more than one entry with this role, the person is
                                        // added to each of them.
                                        gi.Personel.Add(bp);
                                    }
                                }

                                // Reached when the group has entries but none for this role. A new
                                // role entry with the person is appended.
                                if (!matchFound)
                                {
                                    GroupItems gi = new GroupItems();
                                    gi.ObjectName = "Developers";
                                    gi.Personel.Add(this.mObjToAdd as BasePersonel);
                                    if (this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Contains(gi))
                                    {
                                        this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Remove(gi);
                                    }
                                    group.Personel.Add(gi);
                                }
                            }
                        }     
                    }
                    break;
                // Same steps as the Developer case, gated on a "Managers" entry in the catch-all
                // group.
                case TypeToModify.Manager:
                    {
                        var manRight = from p in this.mProjectInfo.CurrentProject.CatchAllGroup.Personel
                                       where p.ObjectName == "Managers"
                                       select p;

                        if (manRight.Count() > 0)
                        {
                            if (group.Personel.Count == 0)
                            {
                                GroupItems gi = new GroupItems();
                                gi.ObjectName = "Managers";
                                gi.Personel.Add(this.mObjToAdd as BasePersonel);
                                if (this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Contains(gi))
                                {
                                    this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Remove(gi);
                                }
                                group.Personel.Add(gi);
                            }
                            else
                            {
                                foreach (GroupItems gi in group.Personel)
                                {
                                    if (gi.ObjectName == "Managers")
                                    {
                                        matchFound = true;
                                        BasePersonel bp = this.mObjToAdd as BasePersonel;

                                        if (gi.Personel.Contains(bp))
                                        {
                                            Output output = new Output();
                                            output.TypeEnum = OutputType.Error;
                                            output.Position = 0;
                                            output.LineNumber = 0;
                                            output.Message = "Personel already exists in the group!";

                                            this.ReportErrors(output);
                                            break;
                                        }

                                        gi.Personel.Add(bp);
                                    }
                                }

                                if (!matchFound)
                                {
                                    GroupItems gi = new GroupItems();
                                    gi.ObjectName = "Managers";
                                    gi.Personel.Add(this.mObjToAdd as BasePersonel);
                                    if (this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Contains(gi))
                                    {
                                        this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Remove(gi);
                                    }
                                    group.Personel.Add(gi);
                                }
                            }
                        }
                    }
            
                    break;
                // Same steps as the Developer case, gated on a "Quality Assurance" entry in the
                // catch-all group.
                case TypeToModify.QA:
                    {
                        var qaRight = from p in this.mProjectInfo.CurrentProject.CatchAllGroup.Personel
                                      where p.ObjectName == "Quality Assurance"
                                      select p;

                        if (qaRight.Count() > 0)
                        {
                            if (group.Personel.Count == 0)
                            {
                                GroupItems gi = new GroupItems();
                                gi.ObjectName = "Quality Assurance";
                                gi.Personel.Add(this.mObjToAdd as BasePersonel);
                                if (this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Contains(gi))
                                {
                                    this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Remove(gi);
                                }
                                group.Personel.Add(gi);
                            }
                            else
                            {
                                foreach (GroupItems gi in group.Personel)
                                {
                                    if (gi.ObjectName == "Quality Assurance")
                                    {
                                        matchFound = true;
                                        BasePersonel bp = this.mObjToAdd as BasePersonel;

                                        if (gi.Personel.Contains(bp))
                                        {
                                            Output output = new Output();
                                            output.TypeEnum = OutputType.Error;
                                            output.Position = 0;
                                            output.LineNumber = 0;
                                            output.Message = "Personel already exists in the group!";

                                            this.ReportErrors(output);
                                            break;
                                        }

                                        gi.Personel.Add(bp);
                                    }
                                }

                                if (!matchFound)
                                {
                                    GroupItems gi = new GroupItems();
                                    gi.ObjectName = "Quality Assurance";
                                    gi.Personel.Add(this.mObjToAdd as BasePersonel);
                                    group.Personel.Add(gi);
                                }
                            }
                        }   
                    }
                    break;
                // Same steps as the Developer case, gated on a "Testers" entry in the catch-all
                // group.
                case TypeToModify.Tester:
                    {
                        var testerRight = from p in this.mProjectInfo.CurrentProject.CatchAllGroup.Personel
                                     where p.ObjectName == "Testers"
                                     select p;

                        if (testerRight.Count() > 0)
                        {
                            if (group.Personel.Count == 0)
                            {
                                GroupItems gi = new GroupItems();
                                gi.ObjectName = "Testers";
                                gi.Personel.Add(this.mObjToAdd as BasePersonel);
                                if (this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Contains(gi))
                                {
                                    this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Remove(gi);
                                }
                                group.Personel.Add(gi);
                            }
                            else
                            {
                                foreach (GroupItems gi in group.Personel)
                                {
                                    if (gi.ObjectName == "Testers")
                                    {
                                        matchFound = true;
                                        BasePersonel bp = this.mObjToAdd as BasePersonel;

                                        if (gi.Personel.Contains(bp))
                                        {
                                            Output output = new Output();
                                            output.TypeEnum = OutputType.Error;
                                            output.Position = 0;
                                            output.LineNumber = 0;
                                            output.Message = "Personel already exists in the group!";

                                            this.ReportErrors(output);
                                            break;
                                        }

                                        gi.Personel.Add(bp);
                                    }
                                }

                                if (!matchFound)
                                {
                                    GroupItems gi = new GroupItems();
                                    gi.ObjectName = "Testers";
                                    gi.Personel.Add(this.mObjToAdd as BasePersonel);
                                    if (this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Contains(gi))
                                    {
                                        this.mProjectInfo.CurrentProject.CatchAllGroup.Personel.Remove(gi);
                                    }
                                    group.Personel.Add(gi);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates a group from the popup's text box and adds it to the project. It then forces the
        /// tree to rebind by clearing and resetting its DataContext.
        /// </summary>
        private void btnAddNewToGroup_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty or null name is refused. Whitespace-only names and names already used
            // by another group are accepted.
            if (!String.IsNullOrEmpty(this.tbNewGroupName.Text))
            {
                this.ppAddNewGroup.IsOpen = false;

                Group newGroup = new Group();
                newGroup.Name = this.tbNewGroupName.Text;
                this.mProjectInfo.CurrentProject.Groups.Add(newGroup);

                this.tvGroups.DataContext = null;
                this.tvGroups.DataContext = this.mProjectInfo.CurrentProject.Groups;
            }
            else
            {
                Output output = new Output();
                output.TypeEnum = OutputType.Error;
                output.Position = 0;
                output.LineNumber = 0;
                output.Message = "Enter the group name first!";

                this.ReportErrors(output);
            }
        }
        #region Drag/Drop Methods

        #region Drag Group (Group or single object)
                
        /// <summary>
        /// Starts a drag from the managers list when the press lands on an item. Pressing on empty
        /// list space finds no item and starts nothing.
        /// </summary>
        private void lbManagers_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBox lbSources = (ListBox)sender;
            this.dragSource = lbSources;

            // GetDataFromLB returns the bound item under the pointer, not its visual container.
            Object data = GetDataFromLB(dragSource, e.GetPosition(lbSources));

            if (data != null)
            {
                this.mTypeToMod = TypeToModify.Manager;
                try
                {
                    // DoDragDrop returns only after the drop or cancel has finished. Any exception
                    // thrown during the drag is caught here and ignored.
                    DragDrop.DoDragDrop(lbSources, data, DragDropEffects.Move);
                }
                catch
                {
                } 
            }
        }

        /// <summary>
        /// Same as lbManagers_PreviewMouseLeftButtonDown, but the dragged item is tagged with the
        /// Developer role.
        /// </summary>
        private void lbDevelopers_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBox lbSources = (ListBox)sender;
            this.dragSource = lbSources;

            Object data = GetDataFromLB(dragSource, e.GetPosition(lbSources));

            if (data != null)
            {
                this.mTypeToMod = TypeToModify.Developer;
                try
                {
                    DragDrop.DoDragDrop(lbSources, data, DragDropEffects.Move);
                }
                catch
                {
                }                
            }
        }

        /// <summary>
        /// Same as lbManagers_PreviewMouseLeftButtonDown, but the dragged item is tagged with the
        /// Tester role.
        /// </summary>
        private void lbTesters_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBox lbSources = (ListBox)sender;
            this.dragSource = lbSources;

            var data = GetDataFromLB(this.dragSource, e.GetPosition(lbSources));

            if (data != null)
            {
                this.mTypeToMod = TypeToModify.Tester;
                try
                {
                    DragDrop.DoDragDrop(lbSources, data, DragDropEffects.Move);
                }
                catch
                {
                }   
            }
        }

        /// <summary>
        /// Same as lbManagers_PreviewMouseLeftButtonDown, but the dragged item is tagged with the
        /// QA role.
        /// </summary>
        private void lbQA_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBox lbSources = (ListBox)sender;
            this.dragSource = lbSources;

            Object data = GetDataFromLB(dragSource, e.GetPosition(lbSources));

            if (data != null)
            {
                this.mTypeToMod = TypeToModify.QA;
                try
                {
                    DragDrop.DoDragDrop(lbSources, data, DragDropEffects.Move);
                }
                catch
                {
                } 
            }
        }

        /// <summary>
        /// Finds the data item under point. It hit-tests the list, then climbs visual parents until
        /// one is a ListBoxItem container the generator recognizes. Example: a click on the text
        /// inside an item hits a TextBlock, which yields UnsetValue. The climb reaches the
        /// ListBoxItem, and its bound item is returned.
        /// </summary>
        private static object GetDataFromLB(ListBox lbSource, Point point)
        {
            // InputHitTest gives the innermost element at the point. A miss returns null, and the
            // method returns null.
            UIElement element1 = lbSource.InputHitTest(point) as UIElement;
            if (element1 != null)
            {
                object data = DependencyProperty.UnsetValue;
                // UnsetValue is what ItemFromContainer returns for an element that is not one of
                // the list's item containers.
                while (data == DependencyProperty.UnsetValue)
                {
                    data = lbSource.ItemContainerGenerator.ItemFromContainer(element1);
                    if (data == DependencyProperty.UnsetValue)
                    {
                        element1 = VisualTreeHelper.GetParent(element1) as UIElement;
                    }

                    // Reaching the ListBox itself means the press was on list chrome or empty
                    // space rather than an item, so no drag data is returned.
                    if (element1 == lbSource)
                    {
                        return null;
                    }
                }
                if (data != DependencyProperty.UnsetValue)
                {
                    return data;
                }
            }
            return null;
        }

        #endregion

        #region Drop Group (Individual or group item)

        /// <summary>
        /// Adds the dragged person to a group picked by the tree node last highlighted in DragOver.
        /// That node may be a group, a person inside a group, or a role entry.
        /// </summary>
        private void tvGroups_Drop(object sender, DragEventArgs e)
        {            
            // A drop with no tree node beneath it adds nothing.
            if (this.mItem == null)
            {
                return;
            }
            // GetData yields null when the drag carries nothing stored under the BasePersonel
            // format. That null is then passed into AddToGroup.
            this.mObjToAdd = e.Data.GetData(typeof(BasePersonel));

            // Group was selected
            if (this.mItem.Header is Group)
            {
                this.mObjToAdd = e.Data.GetData(typeof(BasePersonel));
                this.AddToGroup((Group)this.mItem.Header);
            }
            // Individual item was selected
            else if (this.mItem.Header is BasePersonel)
            {
                // Dropping on a person adds to the first group that lists that person, not to that
                // person's role entry. The role comes from mTypeToMod set at drag start.
                foreach (Group group in this.mProjectInfo.CurrentProject.Groups)
                {
                    foreach (GroupItems gi in group.Personel)
                    {
                        if (gi.Personel.Contains((BasePersonel)this.mItem.Header))
                        {
                            this.AddToGroup(group);
                            return;
                        }
                    }
                }
            }
            else if(this.mItem.Header is GroupItems)
            {
                // Dropping on a role entry adds to the first group that owns that entry.
                foreach (Group group in this.mProjectInfo.CurrentProject.Groups)
                {
                    if (group.Personel.Contains((GroupItems)this.mItem.Header))
                    {
                        this.AddToGroup(group);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps mItem pointing at the tree node under the cursor and selects and expands it, so a
        /// drop onto a collapsed group still lands on that group.
        /// </summary>
        private void tvGroups_DragOver(object sender, DragEventArgs e)
        {
            // Walk up the visual tree to the tree view item under the cursor
            FrameworkElement hit = e.OriginalSource as FrameworkElement;
            if (hit != null)
            {
                // The loop moves to the parent before testing it, so the element under the cursor
                // is never itself taken as the item. If no TreeViewItem ancestor exists, the last
                // assignment leaves mItem null and the next drop is ignored.
                while (VisualTreeHelper.GetParent(hit) != null)
                {
                    hit = VisualTreeHelper.GetParent(hit) as FrameworkElement;
                    this.mItem = hit as TreeViewItem;
                    if (this.mItem != null)
                    {
                        this.mItem.IsSelected = true;
                        this.mItem.IsExpanded = true;
                        return;
                    }
                    
                }
            }
        }

        private void tvGroups_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void tvGroups_MouseMove(object sender, MouseEventArgs e)
        {

            if (this.mObjToAdd != null && e.LeftButton == MouseButtonState.Pressed)
            {
                Point pt = e.GetPosition(this);
                HitTestResult res = VisualTreeHelper.HitTest(this, pt);
            }
        }

        #endregion

#endregion

        #region Keyboard Events

        /// <summary>
        /// Return in the group picker moves focus to the Add button. It does not press it.
        /// </summary>
        private void cbAddGroups_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                this.btnAddToGroup.Focus();
        }

        /// <summary>
        /// Return in the group name box moves focus to the create button. It does not create the
        /// group.
        /// </summary>
        private void tbNewGroupName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                this.btnAddNewToGroup.Focus();
        }

        #endregion

        private void ContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Closes the group picker without clearing mTypeToMod or mObjToAdd. They stay set until
        /// the next menu click or drag replaces them.
        /// </summary>
        private void btnCancelAddToGroup_Click(object sender, RoutedEventArgs e)
        {
            this.ppAddToGroup.IsOpen = false;
        }

        /// <summary>
        /// Closes the new-group popup. The typed name stays in the text box for the next opening.
        /// </summary>
        private void btnCancelAddNewGroup_Click(object sender, RoutedEventArgs e)
        {
            this.ppAddNewGroup.IsOpen = false;
        }
    }
}
