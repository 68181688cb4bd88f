/*
 * Handles shared ribbon and toolbar actions for the project management screens. It moves back and
 * forward through the history stacks kept in ProjectInfo, exports every loaded project into one
 * Excel worksheet, and passes menu buttons on to the current screen when the logged-in user's
 * permissions allow. Navigation peeks and pops one stack and pushes the current screen onto the
 * other. It then either lets a TELNETRAUserControl swap itself or hands the target to the ChangeUC
 * callback that the host assigns. The export asks for a file on the calling thread, then builds
 * the sheet on a background task through helpers that share one row cursor passed by reference,
 * and reports cursor, progress and errors through RegisteredUC callbacks. One instance, reached
 * through Instance, holds the saving flag and both callbacks.
 */
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

using TELNETRA.ZENDELIA.Model.Management;
using TELNETRA.ZENDELIA.Model;
using TELNETRA.Display.Windows.WPFModel;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    #region Delegates for the Common Events
    /// <summary>
    /// Invoked with the NavObject to show, or with null when a history entry holds no control; the
    /// handler decides how the target is displayed.
    /// </summary>
    public delegate void ChangeUserControlHandler(NavObject aObject);
    /// <summary>
    /// Raised when a screen changes the project.
    /// </summary>
    public delegate void ModifiedProjectHandler();
    #endregion

    /// <summary>
    /// The constructor is private, so callers go through Instance, and the saving flag and both
    /// callbacks are the same for every caller.
    /// </summary>
    public class CommonEvents
    {
        #region ExcelColors
        /// <summary>
        /// Fill colours for the export, converted to OLE colour values with ColorTranslator.ToOle
        /// when a merged title range is painted.
        /// </summary>
        private Color mHeaderColor = Color.LightYellow;
        /// <summary>
        /// Fill for the project title and for the three budget section titles.
        /// </summary>
        private Color mProjColor = Color.LightGray;
        /// <summary>
        /// Fill for "Group:" titles, both in the group listing and in a task's assigned personnel
        /// block.
        /// </summary>
        private Color mGroupColor = Color.Aqua;
        /// <summary>
        /// Fill for the "Task is Linked to the following Source" title.
        /// </summary>
        private Color mAssociatedSourceColor = Color.Aqua;
        /// <summary>
        /// Fill for the "Task is Assigned To the Following Personnel" title.
        /// </summary>
        private Color mAssignedToColor = Color.LightSkyBlue;
        /// <summary>
        /// Fill for the "Tasks that are Dependent to this Task" title.
        /// </summary>
        private Color mDependentTaskColor = Color.LightGreen;
        /// <summary>
        /// Fill for each "Task:" title.
        /// </summary>
        private Color mTaskColor = Color.LimeGreen;
        #endregion

        #region Instance and Attributes
        /// <summary>
        /// The Singleton instance object for the CommonEvents
        /// </summary>
        private static CommonEvents mInstance;

        /// <summary>
        /// The instance of the ProjectInfo class to get access to the shared classes like Projects, LoggedInUser and LoggedInPersonnel
        /// </summary>
        private ProjectInfo mProjectInfo = ProjectInfo.Instance;

        /// <summary>
        /// Is true when the excel file is saving
        /// </summary>
        private bool mExcelIsSaving = false;

        /// <summary>
        /// The instance of the ControlParser to access the output window so that we can clear it if necessary
        /// </summary>
        private ControlParser mControlParser = ControlParser.Instance();

        private object mOwnerWindow;

        /// <summary>
        /// Set by the host and used by navigation whenever the target is not shown through a swap.
        /// If it is left null, those navigation paths change nothing on screen but still move the
        /// history stacks.
        /// </summary>
        private ChangeUserControlHandler mChangeUC;

        private ModifiedProjectHandler mModifiedProject;

        /// <summary>
        /// Private, so the only instance is the one Instance creates.
        /// </summary>
        private CommonEvents()
        {
        }

        /// <summary>
        /// Gets the Singleton instance of the CommonEvents
        /// </summary>
        public static CommonEvents Instance
        {
            get
            {
                // Created on first access and returned unchanged on every later access.
                if (mInstance == null)
                    mInstance = new CommonEvents();
                return mInstance;
            }
        }

        /// <summary>
        /// Plain get/set over mChangeUC, so assigning with = replaces any earlier handler.
        /// </summary>
        public ChangeUserControlHandler ChangeUC
        {
            get { return mChangeUC; }
            set { mChangeUC = value; }
        }

        public ModifiedProjectHandler ModifiedProject
        {
            get { return mModifiedProject; }
            set { mModifiedProject = value; }
        }
        #endregion

        /// <summary>
        /// Moves one step back through history. With BackNav holding A then B (B on top) and
        /// current screen C, B is peeked, C is pushed onto ForwardNav together with the current
        /// type to modify, B is popped, and B becomes the screen. Nothing happens when BackNav is
        /// empty, so the button can be pressed at any time.
        /// </summary>
        public void BackNavPressed(object sender, RoutedEventArgs e)
        {
            NavObject aNewDisplay = null;
            //If we can actually navigate backwards lets continue
            if (mProjectInfo.BackNav.Count > 0)
            {
                // Peeked before the pushes and the pop, so the target is read before either stack
                // changes; the entry pushed next is what ForwardNavPressed later returns to.
                aNewDisplay = mProjectInfo.BackNav.Peek();
                //Track the current view in our forward navigation stack so we can traverse the history
                mProjectInfo.ForwardNav.Push(new NavObject() { UserControl = mProjectInfo.CurrentDisplay, TypeToMod = mProjectInfo.CurrentTypeToModify });
                //Remove the next screen
                mProjectInfo.BackNav.Pop();
                // Only this branch updates CurrentDisplay. For a null or non-TELNETRAUserControl
                // target, the host's ChangeUC handler has to update the current display itself.
                if (aNewDisplay.UserControl is TELNETRAUserControl)
                {
                    TELNETRAUserControl aNewDisplayUser = aNewDisplay.UserControl as TELNETRAUserControl;
                    // When both screens are TELNETRAUserControl, the screen being left is asked to
                    // swap first, and the target's SwapDisplay is used only if the current one has
                    // none. Both handlers receive the old and new control names. If neither has a
                    // handler, nothing is invoked, yet CurrentDisplay still moves to the target.
                    if (mProjectInfo.CurrentDisplay is TELNETRAUserControl)
                    {
                        TELNETRAUserControl aCurrentDisplayUser = mProjectInfo.CurrentDisplay as TELNETRAUserControl;
                        if (aCurrentDisplayUser.SwapDisplay != null)
                            aCurrentDisplayUser.SwapDisplay.Invoke(aCurrentDisplayUser.Name, aNewDisplayUser.Name);
                        else if (aNewDisplayUser.SwapDisplay != null)
                            aNewDisplayUser.SwapDisplay.Invoke(aCurrentDisplayUser.Name, aNewDisplayUser.Name);
                    }
                    else
                    {
                        // The screen being left is not a TELNETRAUserControl and cannot swap, so
                        // the host is asked to replace the control.
                        if (mChangeUC != null)
                            mChangeUC(aNewDisplay);
                    }

                    // Set after the swap or callback, so CurrentDisplay still refers to the screen
                    // being left while they run. The target's TypeToMod is not applied to
                    // ProjectInfo here.
                    mProjectInfo.CurrentDisplay = aNewDisplayUser;
                }
                else if (aNewDisplay.UserControl == null)
                {
                    // A history entry without a control is passed on as null, not as the
                    // NavObject, so its TypeToMod does not reach the handler.
                    if (mChangeUC != null)
                        mChangeUC(null);
                }
                else
                {
                    // Any other control type is always shown by the host, which receives the whole
                    // NavObject.
                    if (mChangeUC != null)
                        mChangeUC(aNewDisplay);
                }
            }
        }
        /// <summary>
        /// Mirror of BackNavPressed: pops ForwardNav and pushes the current screen onto BackNav, so
        /// pressing back and then forward returns to the same screen. An empty ForwardNav means no
        /// action.
        /// </summary>
        public void ForwardNavPressed(object sender, RoutedEventArgs e)
        {
            NavObject aNewDisplay = null;
            //If we can actually navigate forwards lets continue
            if (mProjectInfo.ForwardNav.Count > 0)
            {
                // Read before the current screen is pushed onto BackNav and before the pop.
                aNewDisplay = mProjectInfo.ForwardNav.Peek();
                //Track the current view in our backward navigation stack so we can traverse the history
                mProjectInfo.BackNav.Push(new NavObject() { UserControl = mProjectInfo.CurrentDisplay, TypeToMod = mProjectInfo.CurrentTypeToModify });
                //Remove the next screen
                mProjectInfo.ForwardNav.Pop();
                if (aNewDisplay.UserControl is TELNETRAUserControl)
                {
                    TELNETRAUserControl aNewDisplayUser = aNewDisplay.UserControl as TELNETRAUserControl;
                    // A current screen that is not an TELNETRAUserControl cannot perform a swap, so
                    // the host is asked to change the control instead.
                    if (mProjectInfo.CurrentDisplay is TELNETRAUserControl)
                    {
                        TELNETRAUserControl aCurrentDisplayUser = mProjectInfo.CurrentDisplay as TELNETRAUserControl;
                        // Same preference as in BackNavPressed: the swap handler of the screen
                        // being left wins over the target's handler.
                        if (aCurrentDisplayUser.SwapDisplay != null)
                            aCurrentDisplayUser.SwapDisplay.Invoke(aCurrentDisplayUser.Name, aNewDisplayUser.Name);
                        else if (aNewDisplayUser.SwapDisplay != null)
                            aNewDisplayUser.SwapDisplay.Invoke(aCurrentDisplayUser.Name, aNewDisplayUser.Name);
                    }
                    else
                    {
                        if (mChangeUC != null)
                            mChangeUC(aNewDisplay);
                    }
                    // Updated only on this branch; the two branches below rely on the host to
                    // track the new screen.
                    mProjectInfo.CurrentDisplay = aNewDisplayUser;
                }
                else if (aNewDisplay.UserControl == null)
                {
                    // An entry without a control reaches the handler as null.
                    if (mChangeUC != null)
                        mChangeUC(null);
                }
                else
                {
                    if (mChangeUC != null)
                        mChangeUC(aNewDisplay);
                }
            }
        }
        /// <summary>
        /// Exports every loaded project to one .xlsx file chosen by the user. The dialog runs on
        /// the caller's thread and the workbook is built on a background task. The saving flag is
        /// cleared only by a cancel or by the continuation, so a second press while either is in
        /// progress is ignored.
        /// </summary>
        public void SaveExcel_Pressed(object sender, RoutedEventArgs e)
        {
            // mExcelIsSaving stays true from here until the dialog is cancelled or the
            // continuation runs.
            if (!mExcelIsSaving)
            {
                // Captured by both lambdas: the export task writes it and the continuation reads
                // it, and the continuation runs only after the task has ended.
                bool error = false;
                mExcelIsSaving = true;
                RegisteredUC aUC = RegisteredUC.Instance;
                // The wait cursor is shown before the dialog opens, so a cancel must restore the
                // default cursor and clear the flag before returning.
                if (aUC.DisplayWaitCursor != null)
                    aUC.DisplayWaitCursor();
                Microsoft.Win32.SaveFileDialog aDialog = new Microsoft.Win32.SaveFileDialog();
                aDialog.Filter = "Excel Files|*.xlsx";
                // Suggested name; the filter limits the dialog to .xlsx files.
                aDialog.FileName = "Project Management.xlsx";
                // ShowDialog returns a nullable bool, so both false and null count as a cancel.
                if (aDialog.ShowDialog() != true)
                {
                    mExcelIsSaving = false;
                    if (aUC.DisplayDefaultCursor != null)
                        aUC.DisplayDefaultCursor();
                    return;
                }
                // Copied out before the task starts, so the background work uses only the string
                // and not the dialog.
                string aFileName = aDialog.FileName;
                // Progress starts at 0 here and is set to 100 by the continuation, with no steps
                // reported in between.
                if (aUC.ReportProgress != null)
                    aUC.ReportProgress(0, "Creating Worksheets...");
                // The first task writes every project into one worksheet through the helpers. The
                // continuation runs once it completes and restores the cursor, reports 100
                // percent, and reports an error only when error is set.
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        // With no projects, nothing is written and no Excel instance is started.
                        // The continuation then reports 100 percent, followed by the "No Project
                        // Data" error.
                        error = mProjectInfo.Projects.Count == 0;
                        if (error)
                            return;
                        // Starts a new Excel application through COM. The new workbook comes with
                        // a default sheet, and Worksheets is indexed from 1.
                        Microsoft.Office.Interop.Excel.Application xlApp = new Microsoft.Office.Interop.Excel.Application();
                        Workbook xlWorkBook = xlApp.Workbooks.Add();
                        Worksheet xlWorkSheet = (Worksheet)xlWorkBook.Worksheets[1];
                        // Shared row cursor starting at the first sheet row. Each helper takes it
                        // by ref and leaves it on the next free row, so each project follows the
                        // previous one on the same sheet.
                        int Row = 1;
                        foreach (ZENDELIA.Model.Management.Project project in mProjectInfo.Projects)
                        {
                            // The project title is written by whichever section comes first: above
                            // the budget if the project has one, otherwise above its first group,
                            // otherwise above its first task. A project with no budget, groups or
                            // tasks gets no rows at all.
                            bool writeProjHeader = true;
                            // The budget series exist once the budget view has computed them.
                            if (project.ExpectedBudget != null && project.ActualBudget != null && project.BudgetThreshold != null)
                            {
                                SaveExcel_Budget(ref Row, xlWorkSheet, project, writeProjHeader);
                                writeProjHeader = false;
                            }
                            // One block per Group; once an earlier section has run, the title flag
                            // is already false.
                            foreach (Group group in project.Groups)
                            {
                                SaveExcel_Group(ref Row, xlWorkSheet, project, group, writeProjHeader);
                                writeProjHeader = false;
                            }
                            // Tasks always come last for a project, after its budget and groups.
                            SaveExcel_IterateTasks(ref Row, xlWorkSheet, project, writeProjHeader);
                        }
                        // SaveAs writes to the path from the dialog; Close and Quit then close the
                        // workbook and ask the Excel instance started above to exit.
                        xlWorkBook.SaveAs(aFileName);
                        xlWorkBook.Close();
                        xlApp.Quit();
                        // Worksheet, workbook and application are released in that order, children
                        // before the application.
                        foreach (object aComObject in new object[] { xlWorkSheet, xlWorkBook, xlApp })
                        {
                            if (Marshal.IsComObject(aComObject))
                                releaseObject(aComObject);
                        }
                    })
                    .ContinueWith(aTask => { //Happens after Task
                        // Cleared first, so a later press can start a new export however this one
                        // ended.
                        mExcelIsSaving = false;
                        // A faulted task carries an AggregateException, and the message of its
                        // first inner exception is reported.
                        if (aTask.Exception != null && aUC.ReportErrors != null)
                            aUC.ReportErrors(new Output() { TypeEnum = OutputType.GENERICERROR, Message = "Excel export failed: " + aTask.Exception.InnerException.Message });

                        if (aUC.DisplayDefaultCursor != null)
                            aUC.DisplayDefaultCursor();
                                
                        // Progress reaches 100 even after a failure or when there was no data;
                        // errors go separately through ReportErrors.
                        if (aUC.ReportProgress != null)
                            aUC.ReportProgress(100, "Done Saving EXCEL file!");

                        // The error flag is set only by the empty-project check, not by
                        // exceptions, which were reported above.
                        if (error)
                        {
                            Output aOutput = new Output();
                            aOutput.TypeEnum = OutputType.GENERICERROR;
                            aOutput.Position = 0;
                            aOutput.LineNumber = 0;
                            aOutput.Message = "No Project Data to Save to Excel.";
                            if (aUC.ReportErrors != null)
                                aUC.ReportErrors(aOutput);
                        }
                    });
            }
        }
        #region Task Save functions
        //Release COM-Object from RAM 
        private void releaseObject(object obj)
        {
            // Releases one runtime callable wrapper reference. A failure is reported through
            // ReportErrors instead of being thrown, and GC.Collect runs whether or not the release
            // succeeded.
            if (obj != null)
            {
                try
                {
                    Marshal.ReleaseComObject(obj);
                    obj = null;
                }
                catch (Exception ex)
                {
                    obj = null;
                    Output aOutput = new Output();
                    RegisteredUC aUC = RegisteredUC.Instance;
                    aOutput.TypeEnum = OutputType.GENERICERROR;
                    aOutput.Position = 0;
                    aOutput.LineNumber = 0;
                    aOutput.Message = "Exception Occured while releasing object " + ex.ToString();
                    if (aUC.ReportErrors != null)
                        aUC.ReportErrors(aOutput);
                }
                finally
                {
                    GC.Collect();
                }
            }
        }
        /// <summary>
        /// Writes three sections (Projected Budget, Actual Budget and Budget Threshold), each made
        /// of a merged title, a "Dates"/"Amount" column-title row and one row per date/amount pair
        /// in the series' enumeration order. It then adds a line chart with one series per section.
        /// Row is left on the row just after the last threshold entry.
        /// </summary>
        private void SaveExcel_Budget(ref int Row, Worksheet xlWorkSheet, ZENDELIA.Model.Management.Project project, bool writeProjHeader)
        {
            //If the worksheet should have the project name and header then lets add it to the worksheet
            if (writeProjHeader)
            {
                // The project title spans columns A to E, merged, bold, size 14.
                xlWorkSheet.Cells[Row, 1] = "Project: " + project.Name;
                var aRange = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 5]];
                aRange.Merge(Type.Missing);
                aRange.Interior.Color = System.Drawing.ColorTranslator.ToOle(mProjColor);
                dynamic aStyle = aRange.Style;
                aStyle.Font.Bold = true;
                aStyle.Font.Size = 14;
                Row++;
            }
            // IndexProj*, Index and IndexEnd* record where each section starts and where its data
            // ends, for the outline groups and chart ranges below.
            int Index, IndexProj;
            //Budget
            IndexProj = Row;
            xlWorkSheet.Cells[Row, 1] = "Projected Budget";
            dynamic aRangeBudget_Expected = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 5]];
            aRangeBudget_Expected.Merge(Type.Missing);
            aRangeBudget_Expected.Interior.Color = System.Drawing.ColorTranslator.ToOle(mProjColor);
            dynamic aStyleBudget_Expected = aRangeBudget_Expected.Style;
            aStyleBudget_Expected.Font.Bold = true;
            aStyleBudget_Expected.Font.Size = 14;
            Row++;
            xlWorkSheet.Cells[Row, 1] = "Dates";
            xlWorkSheet.Cells[Row, 2] = "Amount";
            var aRangeBudget_Expecteded = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 3]];
            aRangeBudget_Expecteded.BorderAround(Type.Missing, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, Type.Missing);
            aRangeBudget_Expecteded.EntireRow.AutoFit();
            aStyleBudget_Expected = aRangeBudget_Expected.Style;
            aStyleBudget_Expected.Font.Bold = true;
            aStyleBudget_Expected.Font.Size = 11;
            Row++;
            Index = Row;
            foreach (KeyValuePair<DateTime, double> anItem in project.ExpectedBudget)
            {
                xlWorkSheet.Cells[Row, 1] = anItem.Key;
                xlWorkSheet.Cells[Row, 2] = anItem.Value;
                Row++;
            }
            // With Row at 1 and a project title, "Projected Budget" lands on row 2 (IndexProj),
            // the column titles on row 3 and three entries on rows 4 to 6, which leaves Row and
            // IndexEnd at 7.
            int IndexEnd = Row;
            object aMissing = Type.Missing;
            // Outlines the rows from the section title to the last data row, columns A to H, so
            // the section can be collapsed in Excel. The Row++ below then leaves row 7 of the
            // example empty, and the next section starts on row 8.
            dynamic aRange2 = xlWorkSheet.Range[xlWorkSheet.Cells[IndexProj, 1], xlWorkSheet.Cells[(Row - 1), 8]];
            aRange2.EntireRow.OutlineLevel = 1;
            aRange2.EntireRow.Group(aMissing, aMissing, aMissing, aMissing);
            Row++;

            // Actual Budget uses the same layout as the projected section, with its rows outlined
            // at level 2.
            int IndexProj1 = Row;
            xlWorkSheet.Cells[Row, 1] = "Actual Budget";
            var aRangeBudget_Actual = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 5]];
            aRangeBudget_Actual.Merge(Type.Missing);
            aRangeBudget_Actual.Interior.Color = System.Drawing.ColorTranslator.ToOle(mProjColor);
            dynamic aStyleBudget_Actual = aRangeBudget_Actual.Style;
            aStyleBudget_Actual.Font.Bold = true;
            aStyleBudget_Actual.Font.Size = 14;
            Row++;
            xlWorkSheet.Cells[Row, 1] = "Dates";
            xlWorkSheet.Cells[Row, 2] = "Amount";
            var aRangeBudget_Actuale = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 3]];
            aRangeBudget_Actuale.BorderAround(Type.Missing, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, Type.Missing);
            aRangeBudget_Actuale.EntireRow.AutoFit();
            aStyleBudget_Actual = aRangeBudget_Actuale.Style;
            aStyleBudget_Actual.Font.Bold = true;
            aStyleBudget_Actual.Font.Size = 11;
            Row++;
            Index = Row;
            foreach (KeyValuePair<DateTime, double> anItem in project.ActualBudget)
            {
                xlWorkSheet.Cells[Row, 1] = anItem.Key;
                xlWorkSheet.Cells[Row, 2] = anItem.Value;
                Row++;
            }
            int IndexEnd1 = Row;
            aRange2 = xlWorkSheet.Range[xlWorkSheet.Cells[IndexProj1, 1], xlWorkSheet.Cells[(Row - 1), 8]];
            aRange2.EntireRow.OutlineLevel = 2;
            aRange2.EntireRow.Group(aMissing, aMissing, aMissing, aMissing);
            Row++;

            // Budget Threshold uses the same layout at outline level 3. No empty row follows it,
            // so Row stays at IndexEnd2.
            int IndexProj2 = Row;
            xlWorkSheet.Cells[Row, 1] = "Budget Threshold";
            var aRangeBudget_Threshold = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 5]];
            aRangeBudget_Threshold.Merge(Type.Missing);
            aRangeBudget_Threshold.Interior.Color = System.Drawing.ColorTranslator.ToOle(mProjColor);
            dynamic aStyleBudget_Threshold = aRangeBudget_Threshold.Style;
            aStyleBudget_Threshold.Font.Bold = true;
            aStyleBudget_Threshold.Font.Size = 14;
            Row++;
            xlWorkSheet.Cells[Row, 1] = "Dates";
            xlWorkSheet.Cells[Row, 2] = "Amount";
            var aRangeBudget_Threholde = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 3]];
            aRangeBudget_Threholde.BorderAround(Type.Missing, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, Type.Missing);
            aRangeBudget_Threholde.EntireRow.AutoFit();
            aStyleBudget_Threshold = aRangeBudget_Threholde.Style;
            aStyleBudget_Threshold.Font.Bold = true;
            aStyleBudget_Threshold.Font.Size = 11;
            Row++;
            Index = Row;
            foreach (KeyValuePair<DateTime, double> anItem in project.BudgetThreshold)
            {
                xlWorkSheet.Cells[Row, 1] = anItem.Key;
                xlWorkSheet.Cells[Row, 2] = anItem.Value;
                Row++;
            }
            int IndexEnd2 = Row;
            aRange2 = xlWorkSheet.Range[xlWorkSheet.Cells[IndexProj2, 1], xlWorkSheet.Cells[(Row - 1), 8]];
            aRange2.EntireRow.OutlineLevel = 3;
            aRange2.EntireRow.Group(aMissing, aMissing, aMissing, aMissing);

            // ChartObjects.Add takes left, top, width and height in points, so the chart floats at
            // a fixed spot over the sheet whatever Row is.
            ChartObjects xlCharts = (ChartObjects)xlWorkSheet.ChartObjects(Type.Missing);
            ChartObject myChart = xlCharts.Add(120, 20, 400, 400);
            Chart chartPage = myChart.Chart;

            // These series ranges hold a section's data rows only: below its title and column
            // titles, up to the row before IndexEnd. With the example above, that is A4:A6 and
            // B4:B6.
            Range xValues = xlWorkSheet.get_Range("A" + (IndexProj + 2), "A" + (IndexEnd - 1));
            Range yValues = xlWorkSheet.get_Range("B" + (IndexProj + 2), "B" + (IndexEnd - 1));

            // Called with Type.Missing, SeriesCollection returns the whole collection, and
            // NewSeries appends to it, so the series appear in the order they are added.
            SeriesCollection seriesCollection = chartPage.SeriesCollection(Type.Missing);
            Series series = seriesCollection.NewSeries();
            series.XValues = xValues;
            series.Name = "Projected Budget";
            series.Values = yValues;
            chartPage.ChartType = XlChartType.xlLine;

            // Same row arithmetic for the actual series: IndexProj1 + 2 is its first data row and
            // IndexEnd1 - 1 its last.
            Range xValues1 = xlWorkSheet.get_Range("A" + (IndexProj1 + 2), "A" + (IndexEnd1 - 1));
            Range yValues1 = xlWorkSheet.get_Range("B" + (IndexProj1 + 2), "B" + (IndexEnd1 - 1));

            SeriesCollection seriesCollection1 = chartPage.SeriesCollection(Type.Missing);
            Series series1 = seriesCollection1.NewSeries();
            series1.XValues = xValues1;
            series1.Name = "Actual Budget";
            series1.Values = yValues1;
            chartPage.ChartType = XlChartType.xlLine;

            // Same arithmetic for the threshold series, which uses IndexProj2 and IndexEnd2.
            Range xValues2 = xlWorkSheet.get_Range("A" + (IndexProj2 + 2), "A" + (IndexEnd2 - 1));
            Range yValues2 = xlWorkSheet.get_Range("B" + (IndexProj2 + 2), "B" + (IndexEnd2 - 1));

            SeriesCollection seriesCollection2 = chartPage.SeriesCollection(Type.Missing);
            Series series2 = seriesCollection2.NewSeries();
            series2.XValues = xValues2;
            series2.Name = "Budget Threshold";
            series2.Values = yValues2;
            chartPage.ChartType = XlChartType.xlLine;

            // Customize chart
            chartPage.ChartWizard(Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,project.Name + " Budget" , "Date", "Value", Type.Missing);
        }
        /// <summary>
        /// Writes the project title if asked. Then, for each item in the group's Personel list, it
        /// writes a merged "Group:" title, a First Name/Last Name/Role column-title row and the
        /// item's personnel. Everything from the first item title to the last row written is
        /// outlined as one level-1 block.
        /// </summary>
        private void SaveExcel_Group(ref int Row, Worksheet xlWorkSheet, ZENDELIA.Model.Management.Project project, Group group, bool writeProjHeader)
        {
            //If the worksheet should have the project name and header then lets add it to the worksheet
            if (writeProjHeader)
            {
                xlWorkSheet.Cells[Row, 1] = "Project: " + project.Name;
                var aRange = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 5]];
                aRange.Merge(Type.Missing);
                aRange.Interior.Color = System.Drawing.ColorTranslator.ToOle(mProjColor);
                dynamic aStyle = aRange.Style;
                aStyle.Font.Bold = true;
                aStyle.Font.Size = 14;
                Row++;
            }

            //Lets add the group header data to the worksheet
            int Index = Row;
            // Index is captured before the loop, so the outline below covers every item of this
            // group together.
            foreach (GroupItems anItem in group.Personel)
            {
                xlWorkSheet.Cells[Row, 1] = "Group: " + anItem.ObjectName;
                var aRange2 = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 5]];
                aRange2.Merge(Type.Missing);
                aRange2.Interior.Color = System.Drawing.ColorTranslator.ToOle(mGroupColor);
                dynamic aStyle = aRange2.Style;
                aStyle.Font.Bold = true;
                aStyle.Font.Size = 12;
                Row++;
                xlWorkSheet.Cells[Row, 1] = "First Name";
                xlWorkSheet.Cells[Row, 2] = "Last Name";
                xlWorkSheet.Cells[Row, 3] = "Role";
                var aRange3 = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 3]];
                aRange3.BorderAround(Type.Missing, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, Type.Missing);
                aRange3.EntireRow.AutoFit();
                aStyle = aRange3.Style;
                aStyle.Font.Bold = true;
                aStyle.Font.Size = 11;
                Row++;
                // One row of name and role per person, taken in the item's Personel order.
                foreach (BasePersonel aPersonel in anItem.Personel)
                {
                    //First Name
                    xlWorkSheet.Cells[Row, 1] = aPersonel.FirstName;
                    //Last Name
                    xlWorkSheet.Cells[Row, 2] = aPersonel.LastName;
                    //Role
                    xlWorkSheet.Cells[Row, 3] = aPersonel.Role;
                    aRange2.EntireRow.AutoFit();
                    aStyle = aRange2.Style;
                    aStyle.Font.Bold = false;
                    aStyle.Font.Size = 11;
                    Row++;
                    Row++;
                }
            }

            object aMissing = Type.Missing;
            Range aGroupRange = xlWorkSheet.Range[xlWorkSheet.Cells[Index, 1], xlWorkSheet.Cells[(Row - 1), 8]];
            aGroupRange.EntireRow.OutlineLevel = 1;
            aGroupRange.EntireRow.Group(aMissing, aMissing, aMissing, aMissing);
        }
        /// <summary>
        /// Writes every task of the project in order, each followed by a full section for every
        /// task in its DependentTasks. Only the first task can carry the project title, because the
        /// flag is cleared right after it and before its dependents are written. A task that
        /// appears both in Tasks and in another task's DependentTasks gets a section in both
        /// places.
        /// </summary>
        private void SaveExcel_IterateTasks(ref int Row, Worksheet xlWorkSheet, ZENDELIA.Model.Management.Project project, bool writeProjectHeader)
        {
            foreach (Task aTask in project.Tasks)
            {
                //Write the task, then iterate its dependent tasks
                SaveExcel_Task(ref Row, xlWorkSheet, project, aTask, writeProjectHeader);
                writeProjectHeader = false;

                // Only one level deep: dependents of a dependent are listed in the dependent table
                // of that dependent's section, without sections of their own.
                foreach (Task aChildTask in aTask.DependentTasks)
                {
                    SaveExcel_Task(ref Row, xlWorkSheet, project, aChildTask, writeProjectHeader);
                }
            }
        }
        /// <summary>
        /// Writes one task's section: an optional project title, a merged "Task:" title, an
        /// eight-column header row and the task's data row. Three blocks follow, for assigned
        /// personnel, linked source files and dependent tasks, each outlined at level 1. Row ends
        /// just past the last dependent row.
        /// </summary>
        private void SaveExcel_Task(ref int Row, Worksheet xlWorkSheet, ZENDELIA.Model.Management.Project project, Task task, bool writeProjHeader)
        {
            //If the worksheet should have the project name and header then lets add it to the worksheet
            if (writeProjHeader)
            {
                xlWorkSheet.Cells[Row, 1] = "Project: " + project.Name;
                var aRange = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 5]];
                aRange.Merge(Type.Missing);
                aRange.Interior.Color = System.Drawing.ColorTranslator.ToOle(mProjColor);
                dynamic aStyle = aRange.Style;
                aStyle.Font.Bold = true;
                aStyle.Font.Size = 14;
                Row++;
            }

            //Lets add the task header data to the worksheet
            xlWorkSheet.Cells[Row, 1] = "Task: " + task.Name;
            var aRange3 = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 5]];
            aRange3.Merge(Type.Missing);
            aRange3.Interior.Color = System.Drawing.ColorTranslator.ToOle(mTaskColor);
            dynamic aStyle3 = aRange3.Style;
            aStyle3.Font.Bold = true;
            aStyle3.Font.Size = 12;
            Row++;
            xlWorkSheet.Cells[Row, 1] = "Name";
            xlWorkSheet.Cells[Row, 2] = "State";
            xlWorkSheet.Cells[Row, 3] = "Description";
            xlWorkSheet.Cells[Row, 4] = "Start Date";
            xlWorkSheet.Cells[Row, 5] = "Expected Effort";
            xlWorkSheet.Cells[Row, 6] = "Current Effort";
            xlWorkSheet.Cells[Row, 7] = "Expected End Date";
            xlWorkSheet.Cells[Row, 8] = "Actual End Date";
            var aRange4 = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 8]];
            aRange4.EntireRow.AutoFit();
            aRange4.BorderAround(Type.Missing, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, Type.Missing);
            aStyle3 = aRange4.Style;
            aStyle3.Font.Bold = true;
            aStyle3.Font.Size = 11;
            Row++;
            xlWorkSheet.Cells[Row, 1] = task.Name;
            // The state is written as its enum name.
            xlWorkSheet.Cells[Row, 2] = task.TasksState.ToString();
            xlWorkSheet.Cells[Row, 3] = task.Description;
            xlWorkSheet.Cells[Row, 4] = task.StartDate;
            xlWorkSheet.Cells[Row, 5] = task.Hours;
            xlWorkSheet.Cells[Row, 6] = task.CurrentEffort;
            xlWorkSheet.Cells[Row, 7] = task.ExpectedCompletionDate;
            // DateTime.MinValue marks a task without an actual completion date, which is shown as
            // "N/A" instead of a date.
            if (task.ActualCompletionDate.CompareTo(DateTime.MinValue) == 0)
                xlWorkSheet.Cells[Row, 8] = "N/A";
            else
                xlWorkSheet.Cells[Row, 8] = task.ActualCompletionDate;

            // Text wrapping is turned on before AutoFit, so AutoFit sizes the row to the wrapped
            // text and replaces the fixed height of 100.
            var aRanget = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 8]];
            aRanget.EntireRow.WrapText = true;
            aRanget.RowHeight = 100;
            aRanget.EntireRow.AutoFit();
            aStyle3 = aRanget.Style;
            aStyle3.Font.Bold = false;
            aStyle3.Font.Size = 11;
            Row++;
            xlWorkSheet.Cells[Row, 1] = "Task is Assigned To the Following Personnel";
            var aRange5 = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 5]];
            aRange5.Merge(Type.Missing);
            aRange5.Interior.Color = System.Drawing.ColorTranslator.ToOle(mAssignedToColor);
            dynamic aStyle5 = aRange5.Style;
            aStyle5.Font.Bold = true;
            aStyle5.Font.Size = 12;
            Row++;
            // First row of the assigned-personnel block, used for its outline range.
            int Index = Row;
            // Finds the assigned people by walking every group item of every project group and
            // matching each person's PersonGuid against the task's AssignedPersonnel. Each match
            // writes three rows: a "Group:" title with the item name, column titles and the
            // person's row. The break stops after the first matching guid, so a person is written
            // at most once per group item, but a person in two items appears twice. For example,
            // AssignedPersonnel {g1}, with g1 in one item, gives three rows.
            foreach (Group aGroup in project.Groups)
            {
                foreach (GroupItems anItem in aGroup.Personel)
                {
                    foreach (BasePersonel aPersonnel in anItem.Personel)
                    {
                        if (task.AssignedPersonnel.Count > 0)
                        {
                            foreach (Guid guid in task.AssignedPersonnel)
                            {
                                if (aPersonnel.PersonGuid == guid)
                                {
                                    xlWorkSheet.Cells[Row, 1] = "Group: " + anItem.ObjectName;
                                    var aRange6 = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 5]];
                                    aRange6.Merge(Type.Missing);
                                    aRange6.Interior.Color = System.Drawing.ColorTranslator.ToOle(mGroupColor);
                                    dynamic aStyle6 = aRange6.Style;
                                    aStyle6.Font.Bold = true;
                                    aStyle6.Font.Size = 12;
                                    Row++;
                                    xlWorkSheet.Cells[Row, 1] = "First Name";
                                    xlWorkSheet.Cells[Row, 2] = "Last Name";
                                    xlWorkSheet.Cells[Row, 3] = "Role";
                                    var aRange7 = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 3]];
                                    aRange7.BorderAround(Type.Missing, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, Type.Missing);
                                    aRange7.EntireRow.AutoFit();
                                    aStyle6 = aRange7.Style;
                                    aStyle6.Font.Bold = true;
                                    aStyle6.Font.Size = 11;
                                    Row++;
                                    //First Name
                                    xlWorkSheet.Cells[Row, 1] = aPersonnel.FirstName;
                                    //Last Name
                                    xlWorkSheet.Cells[Row, 2] = aPersonnel.LastName;
                                    //Role
                                    xlWorkSheet.Cells[Row, 3] = aPersonnel.Role;
                                    aRange6.EntireRow.AutoFit();
                                    aStyle6 = aRange6.Style;
                                    aStyle6.Font.Bold = false;
                                    aStyle6.Font.Size = 11;
                                    Row++;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            object aMissing = Type.Missing;
            // Outlines the assigned-personnel rows written above, from Index up to the last row
            // written.
            Range aAssignedRange = xlWorkSheet.Range[xlWorkSheet.Cells[Index, 1], xlWorkSheet.Cells[(Row - 1), 8]];
            aAssignedRange.EntireRow.OutlineLevel = 1;
            aAssignedRange.EntireRow.Group(aMissing, aMissing, aMissing, aMissing);
            xlWorkSheet.Cells[Row, 1] = "Task is Linked to the following Source";
            var aRange8 = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 5]];
            aRange8.Merge(Type.Missing);
            aRange8.Interior.Color = System.Drawing.ColorTranslator.ToOle(mAssociatedSourceColor);
            dynamic aStyle8 = aRange8.Style;
            aStyle8.Font.Bold = true;
            aStyle8.Font.Size = 12;
            Row++;
            // Index2 is taken on the column-title row, so the source outline includes the column
            // titles but not the merged title above them.
            int Index2 = Row;
            xlWorkSheet.Cells[Row, 1] = "File Name";
            xlWorkSheet.Cells[Row, 2] = "File Path";
            xlWorkSheet.Cells[Row, 3] = "Has Metrics";
            var aRange9 = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 3]];
            aRange9.EntireRow.AutoFit();
            aRange9.BorderAround(Type.Missing, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, Type.Missing);
            aStyle8 = aRange9.Style;
            aStyle8.Font.Bold = true;
            aStyle8.Font.Size = 11;
            Row++;
            foreach (AssociatedSource aSource in task.SourceAssociated)
            {
                //File Name
                xlWorkSheet.Cells[Row, 1] = System.IO.Path.GetFileName(aSource.Path);
                //File Path
                xlWorkSheet.Cells[Row, 2] = System.IO.Path.GetDirectoryName(aSource.Path);
                //Has Metrics
                xlWorkSheet.Cells[Row, 3] = aSource.HasMetrics;
                var aRange10 = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 3]];
                aRange10.EntireRow.WrapText = true;
                aRange10.EntireRow.RowHeight = 100;
                // ColumnWidth applies to the whole of columns A to C, so every row on the sheet
                // gets width 50 once any source is written.
                aRange10.EntireColumn.ColumnWidth = 50;
                aRange10.EntireRow.AutoFit();
                aStyle8 = aRange10.Style;
                aStyle8.Font.Bold = false;
                aStyle8.Font.Size = 11;
                Row++;
            }
            Range aRange2 = xlWorkSheet.Range[xlWorkSheet.Cells[Index2, 1], xlWorkSheet.Cells[(Row - 1), 8]];
            aRange2.EntireRow.OutlineLevel = 1;
            aRange2.EntireRow.Group(aMissing, aMissing, aMissing, aMissing);
            xlWorkSheet.Cells[Row, 1] = "Tasks that are Dependent to this Task";
            var aRange11 = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 5]];
            aRange11.Merge(Type.Missing);
            aRange11.Interior.Color = System.Drawing.ColorTranslator.ToOle(mDependentTaskColor);
            dynamic aStyle11 = aRange11.Style;
            aStyle11.Font.Bold = true;
            aStyle11.Font.Size = 12;
            Row++;
            // Like Index2, Index3 starts at the column titles of the dependent table.
            int Index3 = Row;
            xlWorkSheet.Cells[Row, 1] = "Name";
            xlWorkSheet.Cells[Row, 2] = "State";
            xlWorkSheet.Cells[Row, 3] = "Description";
            xlWorkSheet.Cells[Row, 4] = "Start Date";
            xlWorkSheet.Cells[Row, 5] = "Expected Effort";
            xlWorkSheet.Cells[Row, 6] = "Current Effort";
            xlWorkSheet.Cells[Row, 7] = "Expected End Date";
            xlWorkSheet.Cells[Row, 8] = "Actual End Date";
            var aRange12 = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 8]];
            aRange12.EntireRow.AutoFit();
            aRange12.BorderAround(Type.Missing, XlBorderWeight.xlThin, XlColorIndex.xlColorIndexAutomatic, Type.Missing);
            aStyle3 = aRange12.Style;
            aStyle3.Font.Bold = true;
            aStyle3.Font.Size = 11;
            Row++;
            // One row per dependent, with the same eight columns as the task row. Their personnel
            // and sources are not repeated here.
            foreach (Task aTask in task.DependentTasks)
            {
                xlWorkSheet.Cells[Row, 1] = aTask.Name;
                xlWorkSheet.Cells[Row, 2] = aTask.TasksState.ToString();
                xlWorkSheet.Cells[Row, 3] = aTask.Description;
                xlWorkSheet.Cells[Row, 4] = aTask.StartDate;
                xlWorkSheet.Cells[Row, 5] = aTask.Hours;
                xlWorkSheet.Cells[Row, 6] = aTask.CurrentEffort;
                xlWorkSheet.Cells[Row, 7] = aTask.ExpectedCompletionDate;
                if (aTask.ActualCompletionDate.CompareTo(DateTime.MinValue) == 0)
                    xlWorkSheet.Cells[Row, 8] = "N/A";
                else
                    xlWorkSheet.Cells[Row, 8] = aTask.ActualCompletionDate;
                var aRangete = xlWorkSheet.Range[xlWorkSheet.Cells[Row, 1], xlWorkSheet.Cells[Row, 8]];
                aRangete.EntireRow.WrapText = true;
                aRangete.RowHeight = 100;
                aRangete.EntireRow.AutoFit();
                aStyle3 = aRangete.Style;
                aStyle3.Font.Bold = false;
                aStyle3.Font.Size = 11;
                Row++;
            }
            // Outlines the dependent table, from its column titles to the last dependent row.
            Range aRange13 = xlWorkSheet.Range[xlWorkSheet.Cells[Index3, 1], xlWorkSheet.Cells[(Row - 1), 8]];
            aRange13.EntireRow.OutlineLevel = 1;
            aRange13.EntireRow.Group(aMissing, aMissing, aMissing, aMissing);
        }
        #endregion

        #region Menu Events
        /// <summary>
        /// Acts only when no personnel is logged in or the logged-in personnel is an ADMIN, and
        /// only when the current screen is a ManageGroups; otherwise the click does nothing.
        /// </summary>
        public void btnAddNewGroup_Click(object sender, RoutedEventArgs e)
        {
            if (mProjectInfo.LoggedInPersonnel == null || mProjectInfo.LoggedInPersonnel.Permissions == PersonnelPermission.ADMIN)
            {
                ManageGroups aDisplay = mProjectInfo.CurrentDisplay as ManageGroups;
                if (aDisplay != null)
                    aDisplay.btnAddGroup_Click(sender ,e);
            }
        }
        /// <summary>
        /// Same ADMIN-or-nobody rule; the click is forwarded only when the current screen is a
        /// TaskGraph.
        /// </summary>
        public void btnTaskSettings_Click(object sender, RoutedEventArgs e)
        {
            if (mProjectInfo.LoggedInPersonnel == null || mProjectInfo.LoggedInPersonnel.Permissions == PersonnelPermission.ADMIN)
            {
                TaskGraph aDisplay = mProjectInfo.CurrentDisplay as TaskGraph;
                if (aDisplay != null)
                    aDisplay.btnTaskSettings_Click(sender, e);
            }
        }
        /// <summary>
        /// Less strict than the settings button: any permission other than READONLY may add a task.
        /// </summary>
        public void btnAddTask_Click(object sender, RoutedEventArgs e)
        {
            if (mProjectInfo.LoggedInPersonnel == null || mProjectInfo.LoggedInPersonnel.Permissions != PersonnelPermission.READONLY)
            {
                TaskGraph aDisplay = mProjectInfo.CurrentDisplay as TaskGraph;
                if (aDisplay != null)
                    aDisplay.btnAddTask_Click(sender, e);
            }
        }
        /// <summary>
        /// The Agile and Gantt buttons call the same toggle on the TaskGraph. Each then hides
        /// itself and shows its associated button, so only the button for the other view stays
        /// visible. The sender is expected to be a GenericRibbonButtons.
        /// </summary>
        public void btnViewAgile_Click(object sender, RoutedEventArgs e)
        {
            TaskGraph aDisplay = mProjectInfo.CurrentDisplay as TaskGraph;
            if (aDisplay != null)
            {
                aDisplay.btnToggleView_Click(sender, e);
                GenericRibbonButtons aAgileButton = sender as GenericRibbonButtons;
                aAgileButton.setCollapsed(true);
                aAgileButton.associatedGenericButton.setCollapsed(false);
            }
        }
        /// <summary>
        /// Counterpart of btnViewAgile_Click: toggles the TaskGraph view, hides this button and
        /// shows its paired button. Nothing happens when the current screen is not a TaskGraph.
        /// </summary>
        public void btnViewGantt_Click(object sender, RoutedEventArgs e)
        {
            TaskGraph aDisplay = mProjectInfo.CurrentDisplay as TaskGraph;
            if (aDisplay != null)
            {
                aDisplay.btnToggleView_Click(sender, e);
                GenericRibbonButtons aGanttButton = sender as GenericRibbonButtons;
                aGanttButton.setCollapsed(true);
                aGanttButton.associatedGenericButton.setCollapsed(false);
            }
        }
        #endregion
    }
}
