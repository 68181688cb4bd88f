/*
 * Plots a project's budget limit against its cumulative actual and projected personnel costs over
 * time. The constructor binds to the shared current project, enables the budget box only when no
 * one is logged in or the logged-in person has permission None, and draws once. UpdateGraph calls
 * GetCosts twice, for actual and for projected costs, and stores both series on the current
 * project. It then widens the project's start and end dates to cover every costed day and binds
 * three series to the chart lists. Unmet preconditions and exceptions are sent as Info outputs
 * through the shared RegisteredUC callback, and typing a budget does not redraw until the update
 * button is clicked.
 */
using TELNETRA.Display.Windows.WPFModel;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    public partial class BudgetGraph : UserControl
    {
        /// <summary>
        /// Set to the shared ProjectInfo singleton in the constructor; every method reads the
        /// current project through it.
        /// </summary>
        private ProjectInfo mProjectInfo;
        private RegisteredUC mRegisteredUC = RegisteredUC.Instance;

        private double mExpectedBudget = 0;

        public BudgetGraph()
        {
            InitializeComponent();
            mProjectInfo = ProjectInfo.Instance;

            this.DataContext = mProjectInfo.CurrentProject;

            // The box starts disabled and is enabled only when nobody is logged in or the
            // logged-in person's permissions equal None.
            tbBudget.IsEnabled = false;
            if (mProjectInfo.LoggedInPersonnel == null || mProjectInfo.LoggedInPersonnel.Permissions == ZENDELIA.Model.Management.PersonnelPermission.None) {
                tbBudget.IsEnabled = true;
            }

            UpdateGraph();
        }

        private void tbBudget_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The budget is committed only on Enter. Empty or unparsable text, such as "1..2",
            // which the input filter lets through, leaves Budget unchanged.
            if (e.Key == Key.Return) {
                double budget;
                if (tbBudget.Text.Length > 0 && Double.TryParse(tbBudget.Text, out budget)) {
                    mProjectInfo.CurrentProject.Budget = budget;
                }
            }
        }

        private void tbBudget_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text that has any character other than a number or '.', so "12.5" is
            // accepted and "-3" is not.
            e.Handled = !e.Text.ToCharArray().All(c => Char.IsNumber(c) || c == '.');
        }

        /// <summary>
        /// Spreads each task's cost evenly over every calendar day from its start to its
        /// completion, inclusive, then returns one running total per day across the whole span.
        /// Example: 10 hours at 20 per hour from Monday to Wednesday gives 200 over 3 days, or
        /// about 66.67 a day, so the totals are 66.67, 133.33 and 200. Passing true uses planned
        /// hours and the expected completion date; passing false uses current effort and the actual
        /// completion date.
        /// </summary>
        private List<KeyValuePair<DateTime, double>> GetCosts( bool projected )
        {
            List<KeyValuePair<DateTime, double>> costs = new List<KeyValuePair<DateTime, double>>();
            List<KeyValuePair<DateTime, double>> individualCosts = new List<KeyValuePair<DateTime, double>>();
            DateTime minStart = DateTime.MaxValue;
            DateTime maxEnd = DateTime.MinValue;

            // With a zero budget or no groups, the list is returned empty. UpdateGraph checks the
            // same condition before calling.
            if (mProjectInfo.CurrentProject.Budget != 0 && mProjectInfo.CurrentProject.Groups.Count > 0) {

                foreach (ZENDELIA.Model.Management.Group g in mProjectInfo.CurrentProject.Groups) {
                    foreach (ZENDELIA.Model.Management.GroupItems gi in g.Personel) {
                        foreach (ZENDELIA.Model.Management.BasePersonel bp in gi.Personel) {
                            foreach (ZENDELIA.Model.Management.Task t in bp.Tasks) {

                                double totalCostOfTask;
                                double costPerDay;
                                DateTime taskDate;

                                if (projected) {
                                    totalCostOfTask = t.Hours * bp.SalaryPerHour;
                                    // The +1 counts both end days, so a task that starts and ends
                                    // on the same day divides by 1.
                                    costPerDay = totalCostOfTask / (t.ExpectedCompletionDate.Subtract(t.StartDate).Days + 1);
                                    taskDate = t.ExpectedCompletionDate;
                                } else {
                                    totalCostOfTask = t.CurrentEffort * bp.SalaryPerHour;
                                    costPerDay = totalCostOfTask / (t.ActualCompletionDate.Subtract(t.StartDate).Days + 1);
                                    taskDate = t.ActualCompletionDate;
                                }

                                // minStart and maxEnd track the span over all tasks. If there are
                                // groups but no tasks, they stay at MaxValue and MinValue, the day
                                // loop never runs, and the list comes back empty.
                                if (minStart.CompareTo(t.StartDate) > 0) minStart = t.StartDate;
                                if (maxEnd.CompareTo(taskDate) < 0) maxEnd = taskDate;

                                // Adds one entry per day the task covers, each holding that task's
                                // daily share.
                                for (DateTime loopDate = t.StartDate; loopDate <= taskDate; loopDate = loopDate.AddDays(1)) {
                                    individualCosts.Add(new KeyValuePair<DateTime,double>(loopDate, costPerDay));
                                }
                            }
                        }
                    }
                }
                
                double cumulativeSum = 0;
                // Each day, the code scans every per-task entry and adds those whose date is
                // exactly equal to it, so a time-of-day part in the dates affects the matches. A
                // day with no work still gets a point that carries the previous total.
                for (DateTime date = minStart; date.CompareTo(maxEnd) <= 0; date = date.AddDays(1)) {
                    foreach (KeyValuePair<DateTime, double> kvp in individualCosts) {
                        if (kvp.Key.CompareTo(date) == 0) cumulativeSum += kvp.Value;
                    }
                    costs.Add(new KeyValuePair<DateTime, double>(date, cumulativeSum));
                }
            }

            return costs;
        }

        public void UpdateGraph()
        {
            try {
                mExpectedBudget = Convert.ToDouble(0);
                ObservableCollection<KeyValuePair<DateTime, double>> value = new ObservableCollection<KeyValuePair<DateTime, double>>();
                DateTime minProStart = DateTime.MinValue;
                DateTime maxProEnd = DateTime.MaxValue;

                if( mProjectInfo.CurrentProject.Budget != 0 && mProjectInfo.CurrentProject.Groups.Count > 0 ) {

                    minProStart = mProjectInfo.CurrentProject.StartDate;
                    maxProEnd = mProjectInfo.CurrentProject.EndDate;

                    // Both series are stored on the project itself, and the lines below read them
                    // from there.
                    mProjectInfo.CurrentProject.ActualBudget = GetCosts(false);
                    mProjectInfo.CurrentProject.ExpectedBudget = GetCosts(true);

      
                    // Moves the project's own StartDate and EndDate outward to cover every date in
                    // both series. The change is written back to the project, so the range can
                    // only grow across redraws.
                    foreach (KeyValuePair<DateTime, double> kvp in mProjectInfo.CurrentProject.ActualBudget) {
                        if (DateTime.Compare(mProjectInfo.CurrentProject.StartDate, kvp.Key) > 0) {
                            mProjectInfo.CurrentProject.StartDate = kvp.Key;
                        }
                        if (DateTime.Compare(mProjectInfo.CurrentProject.EndDate, kvp.Key) < 0) {
                            mProjectInfo.CurrentProject.EndDate = kvp.Key;
                        }
                    }
                    foreach (KeyValuePair<DateTime, double> kvp in mProjectInfo.CurrentProject.ExpectedBudget) {
                        if (DateTime.Compare(mProjectInfo.CurrentProject.StartDate, kvp.Key) > 0) {
                            mProjectInfo.CurrentProject.StartDate = kvp.Key;
                        }
                        if (DateTime.Compare(mProjectInfo.CurrentProject.EndDate, kvp.Key) < 0) {
                            mProjectInfo.CurrentProject.EndDate = kvp.Key;
                        }
                    }

                    // The threshold is built and the charts are rebound only when both dates are
                    // set and differ. If not, the lists keep their previous ItemsSource.
                    if( DateTime.Compare(mProjectInfo.CurrentProject.StartDate, DateTime.MinValue) != 0 &&
                        DateTime.Compare(mProjectInfo.CurrentProject.EndDate, DateTime.MinValue) != 0 &&
                        DateTime.Compare(mProjectInfo.CurrentProject.EndDate, mProjectInfo.CurrentProject.StartDate) != 0)
                    {
                        // Two points at the same Budget value draw a flat line from project start
                        // to end.
                        KeyValuePair<DateTime, double> kvpBudgetStart = new KeyValuePair<DateTime,double>(mProjectInfo.CurrentProject.StartDate, mProjectInfo.CurrentProject.Budget);
                        KeyValuePair<DateTime, double> kvpBudgetEnd = new KeyValuePair<DateTime,double>(mProjectInfo.CurrentProject.EndDate, mProjectInfo.CurrentProject.Budget);
                        mProjectInfo.CurrentProject.BudgetThreshold = new ObservableCollection<KeyValuePair<DateTime, double>>();
                        mProjectInfo.CurrentProject.BudgetThreshold.Add(kvpBudgetStart);
                        mProjectInfo.CurrentProject.BudgetThreshold.Add(kvpBudgetEnd);

                        lsBudgetThres.ItemsSource = mProjectInfo.CurrentProject.BudgetThreshold;
                        lsBudgetActual.ItemsSource = mProjectInfo.CurrentProject.ActualBudget;
                        lsBudgetExpected.ItemsSource = mProjectInfo.CurrentProject.ExpectedBudget;
                    }

                } else {
                    // Shown when the budget is zero or there are no groups. It lists what is
                    // needed along with the current budget and task count.
                    ZENDELIA.Model.Output error = new ZENDELIA.Model.Output();
                    error.TypeEnum = ZENDELIA.Model.OutputType.Info;
                    error.Position = 0;
                    error.LineNumber = 0;
                    error.Message = "To calculate the project's budget, the following is needed\r\nProject Budget > 0. Current Value: " +
                        mProjectInfo.CurrentProject.Budget + ",\r\nProject Must have Tasks. Current Task Count: " + mProjectInfo.CurrentProject.Tasks.Count +
                        ",\r\nProject Must have a group with personel,\r\nPersonel Must have Tasks assigned";
                    ReportErrors(error);
                }
            } catch( Exception e ) {
                ZENDELIA.Model.Output error = new ZENDELIA.Model.Output();
                error.TypeEnum = ZENDELIA.Model.OutputType.Info;
                error.Position = 0;
                error.LineNumber = 0;
                error.Message = "Issue attempting to display the budget.\r\n" + e.Message;
                ReportErrors(error);
            }
        }
        /// <summary>
        /// Passes the output to the registered callback. If none is registered, the output is
        /// dropped.
        /// </summary>
        private void ReportErrors(ZENDELIA.Model.Output output)
        {
            if (mRegisteredUC.ReportErrors != null) {
                mRegisteredUC.ReportErrors(output);
            }
        }
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            UpdateGraph();
        }
    }
}
