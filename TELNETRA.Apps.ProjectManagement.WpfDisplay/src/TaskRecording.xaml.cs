/*
 * Two WPF views work on the current project's scheduling data. TaskRecording fills a combo box
 * with one row for each person entry found in the current project's groups, preselects the
 * logged-in person and lists that person's tasks. The logged-in person's permission decides
 * whether other people can be picked and whether tasks can be edited, and a fading popup reports a
 * missing login, no people or no tasks. Per-task handlers record state changes and open
 * description and metrics windows. TaskSettings edits the static CanvasDraw.HoursPerDay and
 * CanvasDraw.WorkDays: work days change as each box is ticked, while hours per day are validated
 * and stored only when the window closes.
 */
using TELNETRA.ZENDELIA.Model.Management;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    /// <summary>
    /// Interaction logic for TaskRecording.xaml
    /// </summary>
    public partial class TaskRecording : UserControl
    {
        /// <summary>
        /// Shared ProjectInfo singleton; supplies the current project's groups and the logged-in
        /// person that decide what this view shows.
        /// </summary>
        private ProjectInfo                 mProjectInfo;
        /// <summary>
        /// Window passed in by the caller, used as the owner of the modal task description dialog
        /// so that it centres on it.
        /// </summary>
        private Window                      mOwner;
        private ZENDELIA.Model.Management.Task    mBtnPressTag    = null;

        //======================================================================================================
        public TaskRecording(Window owner) {
            // Must run first: the named controls and the StatusFader resource used below exist
            // only after the XAML is loaded.
            InitializeComponent();

            mOwner          = owner;
            mProjectInfo    = ProjectInfo.Instance;

            // Fills and preselects the combo box, so it has to come before the item count check
            // and the selection read below.
            SetupComboBox();

            // With nobody logged in, the popup is opened and the fader storyboard is started on
            // it; StatusFader_Completed closes it when the animation ends.
            if(mProjectInfo.LoggedInPersonnel == null)
            {
                tbErrorLbl.Text = "Cannot Edit this Area without Logging In!";
                var fader = (Storyboard)this.Resources["StatusFader"];
                ppError.IsOpen = true;
                fader.Begin(ppError);
            }
            else if(cbAssignedPersonnel.Items.Count == 0)
            {
                var fader = (Storyboard)this.Resources["StatusFader"];
                ppError.IsOpen = true;
                fader.Begin(ppError);
            }
            else
            {
                // GetPersonnel selected the row whose person matches the logged-in person; if none
                // matched, SelectedItem is null and so is item.
                var panel   = cbAssignedPersonnel.SelectedItem as StackPanel;
                var item    = panel == null ? null : panel.Tag as ZENDELIA.Model.Management.BasePersonel;

                // Only the PM permission unlocks the combo box, letting that user view another
                // person's tasks; for every other permission it keeps its XAML state.
                if (mProjectInfo.LoggedInPersonnel.Permissions == ZENDELIA.Model.Management.PersonnelPermission.PM)
                {
                    cbAssignedPersonnel.IsEnabled    = true;
                }

                // Shows the notice when the logged-in person has no row or no tasks, and otherwise
                // binds the list straight to that person's task collection.
                if (item == null || item.Tasks.Count == 0)
                {
                    tbErrorLbl.Text = "No Tasks Assigned to this Individual!";
                    var fader   = (Storyboard)this.Resources["StatusFader"];
                    ppError.IsOpen  = true;
                    fader.Begin(ppError);
                }
                else
                {
                    lvAssignedTasks.ItemsSource = item.Tasks;
                }

                // Management users see the tasks but cannot interact with the list.
                if(mProjectInfo.LoggedInPersonnel.Permissions == PersonnelPermission.Management)
                {
                    lvAssignedTasks.IsEnabled    = false;
                }
            }
        }

        #region Populate ComboBox
        //======================================================================================================
        private void SetupComboBox()
        {
            // Walks every group of the current project; each call appends rows to the combo box,
            // so rows appear in group order.
            foreach(var grp in mProjectInfo.CurrentProject.Groups)
            {
                GetPersonnel(grp);
            }
        }

        //======================================================================================================
        private void GetPersonnel(Group g)
        {
            // Two levels: each entry of the group carries an ObjectName, shown as the row's label,
            // and its own Personel collection, whose members each become one row.
            foreach(var item in g.Personel)
            {
                foreach(var p in item.Personel)
                {
                    var sp              = new StackPanel();
                    // The person object rides on the row's Tag; the constructor and the selection
                    // handler read it back from there to find the tasks to show.
                    sp.Tag              = p;
                    sp.Orientation      = Orientation.Horizontal;

                    var tboGroupName    = new TextBlock();
                    tboGroupName.Text   = item.ObjectName;
                    tboGroupName.Margin = new Thickness(0, 0, 5, 0);

                    // The right-hand border of 2 draws a light grey divider between the label and
                    // the person's name.
                    var brdDivider      = new Border();
                    brdDivider.BorderThickness  = new Thickness(0, 0, 2, 0);
                    brdDivider.BorderBrush      = Brushes.LightGray;
                    brdDivider.Child            = tboGroupName;

                    sp.Children.Add(brdDivider);

                    var tboPersonName   = new TextBlock();
                    tboPersonName.Text  = p.FullName;
                    tboPersonName.Margin = new Thickness(5, 0, 0, 0);

                    sp.Children.Add(tboPersonName);

                    cbAssignedPersonnel.Items.Add(sp);

                    // Matched by PersonGuid. If the same person appears under two entries, both
                    // rows match and the later one stays selected.
                    if(mProjectInfo.LoggedInPersonnel != null && p.PersonGuid == mProjectInfo.LoggedInPersonnel.PersonGuid)
                    {
                        cbAssignedPersonnel.SelectedItem    = sp;
                    }
                }
            }
        }
        #endregion

        #region TextBox Events
        //======================================================================================================
        private void tbNumeric_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each piece of typed text is checked character by character; if any character is
            // neither a Unicode number nor '.', the event is marked handled and the whole piece is
            // dropped, e.g. '7' and '.' pass but 'a' does not.
            e.Handled   = !e.Text.ToCharArray().All(c => char.IsNumber(c) || c == '.');
        }

        //======================================================================================================
        private void tb_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb  = sender as TextBox;
            // A visible border is shown only while the text box has focus; tb_LostFocus sets it
            // back to zero.
            tb.BorderThickness  = new Thickness(1);
        }

        //======================================================================================================
        private void tb_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb  = sender as TextBox;
            tb.BorderThickness  = new Thickness(0);
        }

        //======================================================================================================
        private void btnAssociatedSource_Click(object sender, RoutedEventArgs e)
        {
            // The task comes from the Tag of the clicked button. The metrics view is opened
            // modeless with Show, so this view stays usable alongside it.
            Button btn              = e.Source as Button;
            Task task               = btn.Tag as Task;
            AssociatedMetricsView v = new AssociatedMetricsView(task.SourceAssociated, task.AssociatedMetrics);

            v.Show();
        }
        
        //======================================================================================================
        private void btnDisplayDescription_Click(object sender, RoutedEventArgs e)
        {
            Button btn                  = e.Source as Button;
            // ShowDialog is modal: this handler does not return until the description window is
            // closed.
            TaskDescription taskDesc    = new TaskDescription(btn.Tag as Task);
            taskDesc.Owner              = mOwner;
            taskDesc.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            taskDesc.ShowDialog();
        }
        #endregion

        #region ComboBox Events
        //======================================================================================================
        private void cbAssignedPersonnel_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Rows are StackPanels built in GetPersonnel, so the Tag cast yields the person that
            // row stands for.
            if (cbAssignedPersonnel.SelectedItem != null)
            {
                var item            = cbAssignedPersonnel.SelectedItem as StackPanel;
                var person          = item.Tag as ZENDELIA.Model.Management.BasePersonel;
                // Clearing ItemsSource before reassigning it makes the list rebuild even when the
                // new collection is the same instance that is already bound.
                lvAssignedTasks.ItemsSource = null;
                lvAssignedTasks.ItemsSource = person.Tasks;
            }
        }
        #endregion

        #region Animation
        //======================================================================================================
        private void StatusFader_Completed(object sender, EventArgs e)
        {
            // Runs when the fader storyboard finishes and hides the popup the constructor opened.
            ppError.IsOpen  = false;
        }
        #endregion

        #region Task List ComboBox
        //======================================================================================================
        private void cbState_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Each state combo box carries its task in Tag; SelectedItem has to hold a TaskState
            // for the casts below to succeed.
            var cb          = sender as ComboBox;
            var task        = cb.Tag as ZENDELIA.Model.Management.Task;

            // The completion date is stamped only on a change into Complete, using today's date
            // with no time, e.g. picking Complete again on a task that is already complete keeps
            // its earlier date.
            if(task.TasksState != (TaskState)cb.SelectedItem && (TaskState)cb.SelectedItem == TaskState.Complete)
            {
                task.ActualCompletionDate   = DateTime.Now.Date;
            }
            task.TasksState = (TaskState)cb.SelectedItem;
        }

        /// <summary>
        /// Depth-first walk down DependentTasks, comparing each node with the needle using ==. A
        /// match stops descent below that node, but sibling branches are still walked.
        /// </summary>
        private void ModifyTask(Task needle, Task haystack)
        {
            if (needle == haystack)
            {
                haystack.TasksState = needle.TasksState;
                return;
            }

            foreach (Task item in haystack.DependentTasks)
            {
                ModifyTask(needle, item);
            }
        }
        #endregion

        private void cbState_SelectionChanged_2(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// In WPF Key.Enter and Key.Return are the same enum value, so both tests match the one
        /// key; moving focus to the list takes it off the effort text box.
        /// </summary>
        private void tbEffort_KeyDown_1(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Enter || e.Key == Key.Return)
            {
                lvAssignedTasks.Focus();
            }
        }

    }

    /// <summary>
    /// Interaction logic for TaskSettings.xaml
    /// </summary>
    public partial class TaskSettings : Window
    {
        public TaskSettings()
        {
            InitializeComponent();

            #region Target Settings
            // Formats the current value with the current culture, which is also what the parse in
            // Window_Closing uses.
            tbHoursPerDay.Text = CanvasDraw.HoursPerDay.ToString();
            // Ticks the box for every day already in WorkDays; boxes for days not listed keep
            // their XAML state.
            foreach(DayOfWeek day in CanvasDraw.WorkDays)
            {
                switch(day)
                {
                    case DayOfWeek.Monday:    cbMonday.IsChecked    = true; break;
                    case DayOfWeek.Tuesday:   cbTuesday.IsChecked   = true; break;
                    case DayOfWeek.Wednesday: cbWednesday.IsChecked = true; break;
                    case DayOfWeek.Thursday:  cbThursday.IsChecked  = true; break;
                    case DayOfWeek.Friday:    cbFriday.IsChecked    = true; break;
                    case DayOfWeek.Saturday:  cbSaturday.IsChecked  = true; break;
                    case DayOfWeek.Sunday:    cbSunday.IsChecked    = true; break;
                }
            }
            #endregion
        }

        #region Check Box Events
        //======================================================================================================
        private void cbMonday_Checked_1(object sender, RoutedEventArgs e)
        {
            // The Contains guard keeps each day in WorkDays at most once, even if Checked is
            // raised for a day already listed, e.g. when the constructor or btnStandardWW ticks a
            // box after the day is already there.
            if (!CanvasDraw.WorkDays.Contains(DayOfWeek.Monday))
            {
                CanvasDraw.WorkDays.Add(DayOfWeek.Monday);
            }
        }

        //======================================================================================================
        private void cbMonday_Unchecked_1(object sender, RoutedEventArgs e)
        {
            // The Contains guard skips removal when the day is already missing, e.g. when
            // btnStandardWW unticks a weekend box after the list has been cleared.
            if (CanvasDraw.WorkDays.Contains(DayOfWeek.Monday))
            {
                CanvasDraw.WorkDays.Remove(DayOfWeek.Monday);
            }
        }

        //======================================================================================================
        private void cbTuesday_Checked_1(object sender, RoutedEventArgs e)
        {
            if (!CanvasDraw.WorkDays.Contains(DayOfWeek.Tuesday))
            {
                CanvasDraw.WorkDays.Add(DayOfWeek.Tuesday);
            }
        }

        //======================================================================================================
        private void cbTuesday_Unchecked_1(object sender, RoutedEventArgs e)
        {
            if (CanvasDraw.WorkDays.Contains(DayOfWeek.Tuesday))
            {
                CanvasDraw.WorkDays.Remove(DayOfWeek.Tuesday);
            }
        }

        //======================================================================================================
        private void cbWednesday_Checked_1(object sender, RoutedEventArgs e)
        {
            if (!CanvasDraw.WorkDays.Contains(DayOfWeek.Wednesday))
            {
                CanvasDraw.WorkDays.Add(DayOfWeek.Wednesday);
            }
        }

        //======================================================================================================
        private void cbWednesday_Unchecked_1(object sender, RoutedEventArgs e)
        {
            if (CanvasDraw.WorkDays.Contains(DayOfWeek.Wednesday))
            {
                CanvasDraw.WorkDays.Remove(DayOfWeek.Wednesday);
            }
        }

        //======================================================================================================
        private void cbThursday_Checked_1(object sender, RoutedEventArgs e)
        {
            if (!CanvasDraw.WorkDays.Contains(DayOfWeek.Thursday))
            {
                CanvasDraw.WorkDays.Add(DayOfWeek.Thursday);
            }
        }

        //======================================================================================================
        private void cbThursday_Unchecked_1(object sender, RoutedEventArgs e)
        {
            if (CanvasDraw.WorkDays.Contains(DayOfWeek.Thursday))
            {
                CanvasDraw.WorkDays.Remove(DayOfWeek.Thursday);
            }
        }

        //======================================================================================================
        private void cbFriday_Checked_1(object sender, RoutedEventArgs e)
        {
            if (!CanvasDraw.WorkDays.Contains(DayOfWeek.Friday))
            {
                CanvasDraw.WorkDays.Add(DayOfWeek.Friday);
            }
        }

        //======================================================================================================
        private void cbFriday_Unchecked_1(object sender, RoutedEventArgs e)
        {
            if (CanvasDraw.WorkDays.Contains(DayOfWeek.Friday))
            {
                CanvasDraw.WorkDays.Remove(DayOfWeek.Friday);
            }
        }

        //======================================================================================================
        private void cbSaturday_Checked_1(object sender, RoutedEventArgs e)
        {
            if (!CanvasDraw.WorkDays.Contains(DayOfWeek.Saturday))
            {
                CanvasDraw.WorkDays.Add(DayOfWeek.Saturday);
            }
        }

        //======================================================================================================
        private void cbSaturday_Unchecked_1(object sender, RoutedEventArgs e)
        {
            if (CanvasDraw.WorkDays.Contains(DayOfWeek.Saturday))
            {
                CanvasDraw.WorkDays.Remove(DayOfWeek.Saturday);
            }
        }

        //======================================================================================================
        private void cbSunday_Checked_1(object sender, RoutedEventArgs e)
        {
            if (!CanvasDraw.WorkDays.Contains(DayOfWeek.Sunday))
            {
                CanvasDraw.WorkDays.Add(DayOfWeek.Sunday);
            }
        }

        //======================================================================================================
        private void cbSunday_Unchecked_1(object sender, RoutedEventArgs e)
        {
            if (CanvasDraw.WorkDays.Contains(DayOfWeek.Sunday))
            {
                CanvasDraw.WorkDays.Remove(DayOfWeek.Sunday);
            }
        }
        #endregion

        #region TextBox Events
        //======================================================================================================
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed piece that contains a character other than a number or '.'. A
            // string such as "1..2" can still be built, but the TryParse in Window_Closing refuses
            // it.
            e.Handled = !e.Text.ToCharArray().All(c => char.IsNumber(c) || c == '.');
        }
        #endregion

        //======================================================================================================
        private void btnDone_Click_1(object sender, RoutedEventArgs e)
        {
            // Closing raises Window_Closing, so this button goes through the same validation as
            // the title bar close and can leave the window open.
            Close();
        }

        //======================================================================================================
        private void btnStandardWW_Click_1(object sender, RoutedEventArgs e)
        {
            // After the Clear the list is empty, and it is rebuilt as Monday to Friday whatever
            // was selected before, already in ascending order.
            CanvasDraw.WorkDays.Clear();
            if (CanvasDraw.WorkDays.Contains(DayOfWeek.Sunday))
            {
                CanvasDraw.WorkDays.Remove(DayOfWeek.Sunday);
            }
            if (CanvasDraw.WorkDays.Contains(DayOfWeek.Saturday))
            {
                CanvasDraw.WorkDays.Remove(DayOfWeek.Saturday);
            }
            cbSunday.IsChecked      = false;
            cbSaturday.IsChecked    = false;

            // Each day is added before its box is ticked, so a Checked handler that runs for that
            // box finds the day present and adds nothing.
            CanvasDraw.WorkDays.Add(DayOfWeek.Monday);
            cbMonday.IsChecked  = true;
            
            CanvasDraw.WorkDays.Add(DayOfWeek.Tuesday);
            cbTuesday.IsChecked = true;

            CanvasDraw.WorkDays.Add(DayOfWeek.Wednesday);
            cbWednesday.IsChecked   = true;

            CanvasDraw.WorkDays.Add(DayOfWeek.Thursday);
            cbThursday.IsChecked    = true;

            CanvasDraw.WorkDays.Add(DayOfWeek.Friday);
            cbFriday.IsChecked    = true;
        }

        //======================================================================================================
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            double holder = 0.0;
            // Setting e.Cancel keeps the window open so the user can correct the entry; WorkDays
            // has already changed by this point, only HoursPerDay waits for valid input.
            if(CanvasDraw.WorkDays.Count == 0)
            {
                MessageBox.Show("At least one day should be part of the work week.", "Invalid Entry", MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel    = true;
            }
            else if (string.IsNullOrEmpty(tbHoursPerDay.Text) || !(double.TryParse(tbHoursPerDay.Text, out holder)) || holder <= 0)
            {
                MessageBox.Show("Please supply a valid entry for Work Hours per Day.", "Invalid Entry", MessageBoxButton.OK, MessageBoxImage.Error);
                e.Cancel    = true;
            }
            else
            {
                // HoursPerDay changes only when the window actually closes with valid input.
                // WorkDays, by contrast, changes immediately with each check box, in click order,
                // and is put in ascending order here, as the date code expects.
                CanvasDraw.HoursPerDay  = holder;
                // Ascending follows the DayOfWeek values, Sunday 0 to Saturday 6, so a list built
                // as Friday, Sunday, Monday becomes Sunday, Monday, Friday.
                CanvasDraw.WorkDays.Sort();
            }
        }
    }
}
