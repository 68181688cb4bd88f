/*
 * Draws a one-week Gantt view of a project. Each drawn task gets its own 51-pixel grid row holding
 * a 336-pixel canvas, which is seven 48-pixel day columns. The task's drawn dependents follow it
 * depth-first in the rows below. drawChildren creates each row and passes the canvas first to
 * drawBorders for the background and today's band, then to drawOnCanvas for the bar, milestones
 * and effort lines. Bar length and effort that run past the right edge are left in the CanvasDraw
 * lists, keyed by row number, and CanvasDraw.TimeLoc[0] gives the week's start, so charts built
 * one after another continue each other's rows. Context-menu choices and mouse presses on single
 * and dependent task bars are passed on through the public events, with the task as the sender.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TELNETRA.ZENDELIA.Model.Management;
using TELNETRA.Apps.ProjectManagement;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    public partial class GanttChart : UserControl
    {
        /// <summary>
        /// Raised when a mouse button goes down on a single or dependent task Border. The sender
        /// passed is that Border's Tag, the Task, not the Border itself. Parent polygons never
        /// raise it.
        /// </summary>
        public event MouseButtonEventHandler mMouseDownEvent;
        /// <summary>
        /// Raised by a bar's "Assign Task To" menu item, with the item's Task as the sender.
        /// </summary>
        public event RoutedEventHandler mAssignTo;
        /// <summary>
        /// Raised by a bar's "Show/Edit Description" menu item, with the item's Task as the sender.
        /// </summary>
        public event RoutedEventHandler mDescription;
        /// <summary>
        /// Raised by a bar's "Associate Source" menu item, with the item's Task as the sender.
        /// </summary>
        public event RoutedEventHandler mAssociate;

        /// <summary>
        /// Index of the grid row being drawn. drawChildren steps it before each drawn child, and
        /// the constructor steps it after each drawn task it visits, so rows follow depth-first
        /// order. The same numbers serve as keys into the CanvasDraw carry-over lists.
        /// </summary>
        private int rowLoc = 0;
        /// <summary>
        /// First day of the displayed week. drawBorders and drawDayLine count whole days from it to
        /// place today's marker, and drawOnCanvas tests whether the current time falls within the
        /// seven days after it.
        /// </summary>
        private DateTime mCanvasStartDate;
        /// <summary>
        /// Project being drawn. It supplies the tasks the constructor walks, and its
        /// EnforceDateColor flag is read for the carried single-task bar.
        /// </summary>
        private ProjectInfo mProjInfo;
        /// <summary>
        /// Colour set for the four-stop gradients of the completed, past-due, to-do and working
        /// states.
        /// </summary>
        private CanvasColors mCanvasColors = new CanvasColors();
        

        #region Constructor
        
        /// <summary>
        /// Builds every row during construction, so the chart is complete when this returns.
        /// canvasStartDate only places today's marker; bar positions are measured from
        /// CanvasDraw.TimeLoc[0]. The marker lines up with the bars only when the two name the same
        /// week.
        /// </summary>
        public GanttChart(ProjectInfo projInfo, DateTime canvasStartDate)
        {
            // Creates the XAML elements, including tasksGrid, before any row is added to it.
            InitializeComponent();

            mCanvasStartDate = canvasStartDate;
            mProjInfo = projInfo;           

            // A task's dependents are not drawn by this loop directly; drawChildren reaches them
            // by recursion and puts them in the rows right under it.
            foreach (Task task in mProjInfo.CurrentProject.Tasks)
            {                
                // drawChildren may advance rowLoc for drawn dependents, so afterwards rowLoc
                // points at the last row it used, and the increment below moves past it. Example:
                // task A with drawn dependents B and C fills rows 0, 1 and 2, and the next task
                // here starts at row 3.
                drawChildren(task);
                // Only a drawn task takes a row.
                if (task.IsDrawn == true)
                {
                    rowLoc++;
                }
            }
            // Removes this week's start time only after every row has read CanvasDraw.TimeLoc[0],
            // so the next chart built reads the following entry at index 0. The list must hold at
            // least one entry here and during drawing, or the indexing throws.
            CanvasDraw.TimeLoc.RemoveAt(0);

            ColumnDefinition column = gParent.ColumnDefinitions[0];
            var chartWidth = column.Width.Value;
        }


        #endregion

        #region Draw on Canvas (Private)
        /// <summary>
        /// Places one task's shapes on its row canvas, using one of two paths. If the row has a
        /// carried bar length in CanvasDraw.CanLoc, the bar continues from x 0 for that length, is
        /// clipped at 336, and any rest is pushed back for the next chart. Otherwise the bar is
        /// positioned from the task's StartDate and ExpectedCompletionDate relative to
        /// CanvasDraw.TimeLoc[0], and any overflow is pushed into the lists. Parents with
        /// dependents become polygons with milestones, other tasks become Borders with context
        /// menus, and effort lines are drawn over either.
        /// </summary>
        private void drawOnCanvas(Task task, double dubRow, Canvas cTask)
        {
            // Set only when the current time lies within the seven days from mCanvasStartDate, so
            // drawDayLine marks today only on the week that contains it.
            bool drawDateLine = false;
            int tempRow;
            double canLoc;
            double canLength;
            DateTime startTime;
            double lenForTime;
            double effortLength;
            double progressTime;
            // Becomes true only when an effort carry exists for this row. Carried bars draw effort
            // lines only in that case.
            bool isPastEffort = false;
            
            DateTime now = System.DateTime.Now;
            // Includes the start instant itself (Compare > -1) and excludes the instant seven days
            // later.
            if (System.DateTime.Compare(now, mCanvasStartDate) > -1 && System.DateTime.Compare(now, mCanvasStartDate.AddDays(7)) < 0)
            {
                drawDateLine = true;
            }
            // CanLocRow and CanLoc are parallel lists: entry i of one pairs with entry i of the
            // other, so both are always removed and added at the same index. LastIndexOf picks the
            // most recent carry recorded for this row.
            if (CanvasDraw.CanLocRow.LastIndexOf(dubRow) > -1)
            {
                tempRow = CanvasDraw.CanLocRow.LastIndexOf(dubRow);
                // The carry is consumed here. It is added back below only if part of it still does
                // not fit this week.
                CanvasDraw.CanLocRow.RemoveAt(tempRow);
                canLoc = CanvasDraw.CanLoc[tempRow];
                CanvasDraw.CanLoc.RemoveAt(tempRow);

                // A carried bar begins at the left edge and may use the full 336-pixel width, so
                // canLength is 0 and lenForTime is the whole canvas.
                canLength = 0;
                startTime = CanvasDraw.TimeLoc[0];
                lenForTime = 336;
                effortLength = 0;
                // Half the bar height: bars span 25.5 ± 10, centred in the 51-pixel row, and
                // milestone tips reach 15 below the centre.
                progressTime = 10;

                // Example: a carry of 400 draws 336 here and leaves 64 for the next chart with the
                // same row. A carry of 200 is drawn whole and nothing is added back.
                if (lenForTime < canLoc)
                {
                    CanvasDraw.CanLocRow.Add(dubRow);
                    CanvasDraw.CanLoc.Add(canLoc - lenForTime);
                }

                //Check for Actual Effort
                if (CanvasDraw.EffLocRow.LastIndexOf(dubRow) > -1)
                {
                    isPastEffort = true;
                    // Effort carries follow the same parallel-list rule as bar carries: matching
                    // indexes are removed from EffLocRow and EffLoc together.
                    tempRow = CanvasDraw.EffLocRow.LastIndexOf(dubRow);
                    CanvasDraw.EffLocRow.RemoveAt(tempRow);
                    effortLength = CanvasDraw.EffLoc[tempRow];
                    CanvasDraw.EffLoc.RemoveAt(tempRow);
                }
                // Effort that still exceeds the week is pushed on the same way. When no effort
                // carry was found, effortLength stays 0 and nothing is added.
                if (effortLength > lenForTime)
                {
                    CanvasDraw.EffLocRow.Add(dubRow);
                    CanvasDraw.EffLoc.Add(effortLength - lenForTime);
                }



                // A task that is not dependent but has dependents is drawn as a polygon bar plus
                // an end milestone, not as a Border. It therefore gets no context menu and no
                // mouse handler.
                if (task.IsDependent == false && task.DependentTasks.Count > 0)
                {
                    // Closed rectangle from x 0 to the bar's end, 20 pixels high. Its right side
                    // is the canvas edge at 336 when the bar continues into the next chart.
                    Polygon parentLine = new Polygon();
                    parentLine.StrokeThickness = 1.0;
                    parentLine.Stroke = Brushes.Black;
                    parentLine.Points.Add(new Point(canLength, 25.5 - progressTime));

                    // The rectangle's right side is the canvas edge when the bar overflows, or the
                    // carried length canLoc when it ends this week.
                    if (canLoc > lenForTime)
                    {
                        parentLine.Points.Add(new Point(336, 25.5 - progressTime));
                        parentLine.Points.Add(new Point(336, 25.5 + progressTime));
                    }
                    else if (canLoc <= lenForTime)
                    {
                        parentLine.Points.Add(new Point(canLength + canLoc, 25.5 - progressTime));
                        parentLine.Points.Add(new Point(canLength + canLoc, 25.5 + progressTime));
                    }
                    parentLine.Points.Add(new Point(canLength, 25.5 + progressTime));


                    LinearGradientBrush parentGDBrush = new LinearGradientBrush();

                    parentGDBrush.StartPoint = new Point(.5, 0);
                    parentGDBrush.EndPoint = new Point(.5, 1);

                    if (task.TasksState == TaskState.COMPLETE)
                    {
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed1, 0.0));
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed2, .15));
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed3, .2));
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed4, 1.0));
                    }
                    else if (System.DateTime.Compare(task.ExpectedCompletionDate, System.DateTime.Now) < 0)
                    {
                        // This branch compares the due date with the current time including the
                        // hour, so a task due earlier today already counts as past due. The
                        // milestone and bar checks elsewhere compare dates only.
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue1, 0.0));
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue2, .15));
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue3, .2));
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue4, 1.0));
                    }
                    else if (task.TasksState == TaskState.TODO)
                    {
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO1, 0.0));
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO2, .15));
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO3, .2));
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO4, 1.0));
                    }
                    else if (task.TasksState == TaskState.WORKING)
                    {
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working1, 0.0));
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working2, .15));
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working3, .2));
                        parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working4, 1.0));
                    }

                    // The gradient replaces any fill, giving the bar its state colour.
                    parentLine.Fill = parentGDBrush;

                    cTask.Children.Add(parentLine);

                    // A bar that still overflows ends after this week, so its end milestone is
                    // left for a later chart. The method draws the day line and the black effort
                    // clipped to the width, then returns before the final drawDayLine call.
                    if (canLoc > lenForTime)
                    {
                        drawDayLine(cTask, drawDateLine);
                        if (isPastEffort == true)
                        {
                            if (effortLength < lenForTime)
                            {
                                drawEffortLine(effortLength, cTask, canLength, 25.5, false);
                            }
                            else
                            {
                                drawEffortLine(lenForTime, cTask, canLength, 25.5, false);
                            }
                        }
                        return;
                    }

                    // End milestone: a 20-pixel square centred on the bar's end, with a point 5
                    // pixels below it (x−10 to x+10, y 15.5 to 35.5, tip at 40.5). The black fill
                    // set first is replaced by the gradient below.
                    Polygon milestoneShape = new Polygon();
                    milestoneShape.StrokeThickness = 1.0;
                    milestoneShape.Stroke = Brushes.Black;
                    milestoneShape.Points.Add(new Point(canLength + canLoc - progressTime, 25.5 - progressTime));
                    milestoneShape.Points.Add(new Point(canLength + canLoc + progressTime, 25.5 - progressTime));
                    milestoneShape.Points.Add(new Point(canLength + canLoc + progressTime, 25.5 + progressTime));
                    milestoneShape.Points.Add(new Point(canLength + canLoc, 25.5 + progressTime + progressTime / 2));
                    milestoneShape.Points.Add(new Point(canLength + canLoc - progressTime, 25.5 + progressTime));
                    milestoneShape.Fill = Brushes.Black;
                    LinearGradientBrush parentMileBrush = new LinearGradientBrush();

                    parentMileBrush.StartPoint = new Point(.5, 0);
                    parentMileBrush.EndPoint = new Point(.5, 1);

                    if (task.TasksState == TaskState.COMPLETE)
                    {
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed1, 0.0));
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed2, .15));
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed3, .2));
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed4, 1.0));
                    }
                    else if (System.DateTime.Compare(task.ExpectedCompletionDate.Date, System.DateTime.Now.Date) < 0)
                    {
                        // Reached when the due date, compared by date only, is before today; a
                        // task due today is not yet past due here.
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue1, 0.0));
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue2, .15));
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue3, .2));
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue4, 1.0));
                    }
                    else if (task.TasksState == TaskState.TODO)
                    {
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO1, 0.0));
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO2, .15));
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO3, .2));
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO4, 1.0));
                    }
                    else if (task.TasksState == TaskState.WORKING)
                    {
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working1, 0.0));
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working2, .15));
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working3, .2));
                        parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working4, 1.0));
                    }
                    
                    milestoneShape.Fill = parentMileBrush;
                    // The milestone is added after the bar, so it is drawn over the bar's right
                    // end.
                    cTask.Children.Add(milestoneShape);

                    // Effort up to the bar's end is drawn black, and effort beyond the end is
                    // drawn red after it, stopped at the right edge. Example: canLoc 100 with
                    // effort 150 gives black 0–100 and red 100–150; effort 400 gives black 0–100
                    // and red 100–336.
                    if (isPastEffort == true)
                    {
                        //Draw time line under task
                        if (effortLength > canLoc)
                        {
                            drawEffortLine(canLoc, cTask, canLength, 25.5, false);

                            if (effortLength > lenForTime)
                            {
                                drawEffortLine(lenForTime - (canLength + canLoc), cTask, canLength + canLoc, 25.5, true);
                            }
                            else
                            {
                                drawEffortLine(effortLength - canLoc, cTask, canLength + canLoc, 25.5, true);
                            }
                        }
                        else
                        {
                            drawEffortLine(effortLength, cTask, canLength, 25.5, false);
                        }
                    }

                }
                else if (task.IsDependent == false && task.DependentTasks.Count <= 0)
                {
                    // single task

                    #region Context Menu for TASK EDIT
                    /////////////////
                    //CONTEXT-MENU //
                    ///////////////
                    Border rect = new Border();

                    // Add MouseDown event
                    rect.MouseDown += this.curvedRect_MouseDown;
                    // The Border and every menu item hold the task in Tag. The click and mouse
                    // handlers pass that Tag on as the event sender.
                    rect.ContextMenu = new ContextMenu();

                    MenuItem miAssignTo = new MenuItem();
                    miAssignTo.Name = "miAssignTo";
                    miAssignTo.Header = "Assign Task To";
                    miAssignTo.Tag = task;
                    miAssignTo.Click += new RoutedEventHandler(miAssignTo_Click);
                    rect.ContextMenu.Items.Add(miAssignTo);

                    MenuItem miShowDescription = new MenuItem();
                    miShowDescription.Name = "miShowDescription";
                    miShowDescription.Header = "Show/Edit Description";
                    miShowDescription.Tag = task;
                    miShowDescription.Click += new RoutedEventHandler(miShowDescription_Click);
                    rect.ContextMenu.Items.Add(miShowDescription);

                    MenuItem miAssociate = new MenuItem();
                    miAssociate.Name = "miAssociate";
                    miAssociate.Header = "Associate Source";
                    miAssociate.Tag = task;
                    miAssociate.Click += new RoutedEventHandler(miAssociate_Click);
                    rect.ContextMenu.Items.Add(miAssociate);

                    #endregion

                    rect.Tag = task;
                    // Twenty pixels tall, the same as the polygon bars.
                    rect.Height = 2 * progressTime;
                    rect.BorderThickness = new Thickness(1);
                    rect.BorderBrush = Brushes.Black;
                    // Left edge at 0 because a carried bar continues from the previous chart. A
                    // top of 15.5 centres the 20-pixel bar on 25.5.
                    Canvas.SetLeft(rect, canLength);

                    Canvas.SetTop(rect, 25.5 - progressTime);

                    LinearGradientBrush ParentAddBrush = new LinearGradientBrush();

                    ParentAddBrush.StartPoint = new Point(.5, 0);
                    ParentAddBrush.EndPoint = new Point(.5, 1);
                    if (task.TasksState == TaskState.COMPLETE)
                    {
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed1, 0.0));
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed2, .15));
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed3, .2));
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed4, 1.0));
                    }
                    else if (System.DateTime.Compare(task.ExpectedCompletionDate, System.DateTime.Now) < 0 && mProjInfo.EnforceDateColor == true)
                    {
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue1, 0.0));
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue2, .15));
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue3, .2));
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue4, 1.0));
                    }
                    else if (task.TasksState == TaskState.TODO)
                    {
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO1, 0.0));
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO2, .15));
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO3, .2));
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO4, 1.0));
                    }
                    else if (task.TasksState == TaskState.WORKING)
                    {
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working1, 0.0));
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working2, .15));
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working3, .2));
                        ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working4, 1.0));
                    }
                    

                    // A bar that still overflows fills the width with square corners, since it
                    // runs on at both edges. Otherwise only the right corners are rounded, because
                    // the bar ends here but began in an earlier chart.
                    if (canLoc > lenForTime)
                    {
                        rect.Width = lenForTime;
                        rect.CornerRadius = new CornerRadius(0);
                    }
                    else if (canLoc <= lenForTime)
                    {
                        if (canLoc == 0)
                        {
                            // Make sure a task of zero length still displays something.
                            canLoc = 2 * progressTime;
                        }
                        // The 20-pixel minimum also becomes the canLoc used by the effort
                        // comparisons below, so effort up to 20 stays black.
                        rect.Width = canLoc;
                        
                        rect.CornerRadius = new CornerRadius(0, 5, 5, 0);
                    }
                    rect.Background = ParentAddBrush;
                    cTask.Children.Add(rect);
                    // Effort is split at the bar's end: black up to canLoc, then red beyond it up
                    // to the effort length or the right edge, whichever comes first.
                    if (isPastEffort == true)
                    {
                        if (effortLength > canLoc)
                        {
                            drawEffortLine(canLoc, cTask, canLength, 25.5, false);

                            if (effortLength > lenForTime)
                            {
                                drawEffortLine(lenForTime - (canLength + canLoc), cTask, canLength + canLoc, 25.5, true);
                            }
                            else
                            {
                                drawEffortLine(effortLength - canLoc, cTask, canLength + canLoc, 25.5, true);
                            }
                        }
                        else
                        {
                            drawEffortLine(effortLength, cTask, canLength, 25.5, false);
                        }

                    }
                }
                else if (task.IsDependent == true)
                {
                    // Child task

                    #region Context Menu for TASK EDIT
                    Border rect = new Border();

                    // Dependent-task bars are built like the single-task bar above. The one
                    // difference is that their past-due check ignores EnforceDateColor and
                    // compares dates only.
                    rect.MouseDown += this.curvedRect_MouseDown;
                    
                    rect.Tag = task;
                    rect.ContextMenu = new ContextMenu();

                    MenuItem miAssignTo = new MenuItem();
                    miAssignTo.Name = "miAssignTo";
                    miAssignTo.Header = "Assign Task To";
                    miAssignTo.Tag = task;
                    miAssignTo.Click += new RoutedEventHandler(miAssignTo_Click);
                    rect.ContextMenu.Items.Add(miAssignTo);

                    MenuItem miShowDescription = new MenuItem();
                    miShowDescription.Name = "miShowDescription";
                    miShowDescription.Header = "Show/Edit Description";
                    miShowDescription.Tag = task;
                    miShowDescription.Click += new RoutedEventHandler(miShowDescription_Click);
                    rect.ContextMenu.Items.Add(miShowDescription);

                    MenuItem miAssociate = new MenuItem();
                    miAssociate.Name = "miAssociate";
                    miAssociate.Header = "Associate Source";
                    miAssociate.Tag = task;
                    miAssociate.Click += new RoutedEventHandler(miAssociate_Click);
                    rect.ContextMenu.Items.Add(miAssociate);

                    #endregion

                    // Same 20-pixel height and centred placement as the other carried bars.
                    rect.Height = 2 * progressTime;
                    rect.BorderThickness = new Thickness(1);
                    rect.BorderBrush = Brushes.Black;
                    Canvas.SetLeft(rect, canLength);

                    Canvas.SetTop(rect, 25.5 - progressTime);

                    #region Pretty Brushes
                    LinearGradientBrush childBrush = new LinearGradientBrush();

                    childBrush.StartPoint = new Point(.5, 0);
                    childBrush.EndPoint = new Point(.5, 1);
                    if (task.TasksState == TaskState.COMPLETE)
                    {
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed1, 0.0));
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed2, .15));
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed3, .2));
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed4, 1.0));
                    }
                    else if (System.DateTime.Compare(task.ExpectedCompletionDate.Date, System.DateTime.Now.Date) < 0)
                    {
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue1, 0.0));
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue2, .15));
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue3, .2));
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue4, 1.0));
                    }
                    else if (task.TasksState == TaskState.TODO)
                    {
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO1, 0.0));
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO2, .15));
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO3, .2));
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO4, 1.0));
                    }
                    else if (task.TasksState == TaskState.WORKING)
                    {
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working1, 0.0));
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working2, .15));
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working3, .2));
                        childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working4, 1.0));
                    }
                    
                    #endregion
                    // Same width and corner rules as the carried single-task bar: square corners
                    // when overflowing, right-rounded when ending here.
                    if (canLoc > lenForTime)
                    {
                        rect.Width = lenForTime;
                        rect.CornerRadius = new CornerRadius(0);
                    }
                    else if (canLoc <= lenForTime)
                    {
                        if (canLoc == 0)
                        {
                            // Make sure a task of zero length still displays something.
                            canLoc = 2 * progressTime;
                        }
                        rect.Width = canLoc;
                        rect.CornerRadius = new CornerRadius(0, 5, 5, 0);
                    }
                    rect.Background = childBrush;
                    cTask.Children.Add(rect);
                    // Effort is drawn only when a carry existed for this row, split black and red
                    // at the bar's end as for the single-task bar.
                    if (isPastEffort == true)
                    {
                        if (effortLength > canLoc)
                        {
                            drawEffortLine(canLoc, cTask, canLength, 25.5, false);

                            if (effortLength > lenForTime)
                            {
                                drawEffortLine(lenForTime - (canLength + canLoc), cTask, canLength + canLoc, 25.5, true);
                            }
                            else
                            {
                                drawEffortLine(effortLength - canLoc, cTask, canLength + canLoc, 25.5, true);
                            }
                        }
                        else
                        {
                            drawEffortLine(effortLength, cTask, canLength, 25.5, false);
                        }

                    }
                }                
            }
            else
            {
                // add it to future dates

                startTime = CanvasDraw.TimeLoc[0];
                // Not a carry, so positions are measured from this chart's start time, the first
                // entry of CanvasDraw.TimeLoc.
                canLength = 0;
                canLoc = 0;
                lenForTime = 0;
                progressTime = 10;
                effortLength = 0;

                // The task started before this chart, so no bar is drawn here. Only a leftover
                // effort carry for the row is drawn, in red from x 0, and the method returns
                // without a day line.
                if (System.DateTime.Compare(startTime, task.StartDate) > 0)
                {
                    if(CanvasDraw.EffLocRow.LastIndexOf(dubRow) > -1)
                    {
                        tempRow = CanvasDraw.EffLocRow.LastIndexOf(dubRow);
                        CanvasDraw.EffLocRow.RemoveAt(tempRow);
                        effortLength = CanvasDraw.EffLoc[tempRow];
                        CanvasDraw.EffLoc.RemoveAt(tempRow);
                        // Example: an effort carry of 500 draws red 0–336 and pushes 164 on for
                        // the next chart with this row.
                        if (effortLength > 336)
                        {
                            CanvasDraw.EffLocRow.Add(dubRow);
                            CanvasDraw.EffLoc.Add(effortLength - 336);
                            drawEffortLine(336, cTask, 0, 25.5, true);
                        }
                        else
                        {
                            drawEffortLine(effortLength, cTask, 0, 25.5, true);
                        }
                    }
                    return;
                }

                // The task starts within the seven days. A start on or after startTime plus seven
                // days falls to the final else, which draws nothing and records no carry.
                if (System.DateTime.Compare(startTime.AddDays(7), task.StartDate) > 0)
                {
                    // Each day before the start adds one 48-pixel column. The loop also advances
                    // startTime, and the completion loop below continues from there. Example: a
                    // start two days after startTime at the same time of day gives 96.
                    while (System.DateTime.Compare(startTime, task.StartDate) < 0)
                    {
                        canLength += 48;
                        startTime = startTime.AddDays(1);
                    }
                    // The half-day step puts the start in the middle of its day column, so the
                    // example above gives 120.
                    canLength += 24; //move to the middle of the day

                    // A start late in the last day can push canLength to 360, past the 336 width,
                    // in which case no room is left.
                    if (canLength > 336)
                    {
                        lenForTime = 0;
                    }
                    else
                    {
                        // Room from the bar's start to the right edge, for example 336 − 120 =
                        // 216.
                        lenForTime = 336 - canLength;
                    }

                    // The bar's length is 48 pixels per day, counted from where the start loop
                    // stopped to the expected completion. Example: a completion three days after
                    // the start gives canLoc 144. A completion on or before that point leaves
                    // canLoc 0.
                    while (System.DateTime.Compare(startTime, task.ExpectedCompletionDate) < 0)
                    {
                        canLoc += 48;
                        startTime = startTime.AddDays(1);
                    }

                    // Example: canLength 120 (room 216) with canLoc 288 draws 216 here and carries
                    // 72, which the next chart with this row draws from x 0.
                    if (canLoc > lenForTime)
                    {
                        CanvasDraw.CanLocRow.Add(dubRow);
                        CanvasDraw.CanLoc.Add(canLoc - lenForTime);
                    }
                    // Effort hours are converted to days of HoursPerDay and then to 48-pixel
                    // columns. For example, 16 hours at 8 per day is 2 days, or 96 pixels.
                    effortLength = (task.CurrentEffort / CanvasDraw.HoursPerDay) * 48;
                    // Effort beyond the room left is carried in EffLoc, keyed by row, just as the
                    // bar is carried in CanLoc.
                    if (effortLength > lenForTime)
                    {
                        CanvasDraw.EffLocRow.Add(dubRow);
                        CanvasDraw.EffLoc.Add(effortLength - lenForTime);
                    }

                    // Parent with dependents: a start milestone at canLength, then a bar between
                    // the milestones, then an end milestone if the end falls in this chart.
                    if (task.IsDependent == false && task.DependentTasks.Count > 0)
                    {
                        // Same pentagon as the end milestone, centred on the start position. It is
                        // added before the bar, so the bar covers nothing of it to the left.
                        Polygon milestoneShape = new Polygon();
                        milestoneShape.StrokeThickness = 1.0;
                        milestoneShape.Stroke = Brushes.Black;
                        milestoneShape.Points.Add(new Point(canLength - progressTime, 25.5 - progressTime));
                        milestoneShape.Points.Add(new Point(canLength + progressTime, 25.5 - progressTime));
                        milestoneShape.Points.Add(new Point(canLength + progressTime, 25.5 + progressTime));
                        milestoneShape.Points.Add(new Point(canLength, 25.5 + progressTime + progressTime / 2));
                        milestoneShape.Points.Add(new Point(canLength - progressTime, 25.5 + progressTime));
                        milestoneShape.Fill = Brushes.Black;

                        LinearGradientBrush parentMileBrush = new LinearGradientBrush();

                        parentMileBrush.StartPoint = new Point(.5, 0);
                        parentMileBrush.EndPoint = new Point(.5, 1);

                        if (task.TasksState == TaskState.COMPLETE)
                        {
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed1, 0.0));
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed2, .15));
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed3, .2));
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed4, 1.0));
                        }
                        else if (System.DateTime.Compare(task.ExpectedCompletionDate.Date, System.DateTime.Now.Date) < 0)
                        {
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue1, 0.0));
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue2, .15));
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue3, .2));
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue4, 1.0));
                        }
                        else if (task.TasksState == TaskState.TODO)
                        {
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO1, 0.0));
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO2, .15));
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO3, .2));
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO4, 1.0));
                        }
                        else if (task.TasksState == TaskState.WORKING)
                        {
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working1, 0.0));
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working2, .15));
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working3, .2));
                            parentMileBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working4, 1.0));
                        }

                        milestoneShape.Fill = parentMileBrush;
                        cTask.Children.Add(milestoneShape);

                        // The bar runs from the start milestone's right side (canLength + 10) to
                        // the end milestone's left side (canLength + canLoc − 10), or to the right
                        // edge when overflowing.
                        Polygon parentLine = new Polygon();
                        parentLine.StrokeThickness = 1.0;
                        parentLine.Stroke = Brushes.Black;
                        parentLine.Points.Add(new Point(canLength + progressTime, 25.5 - progressTime));

                        if (canLoc > lenForTime)
                        {
                            parentLine.Points.Add(new Point(336, 25.5 - progressTime));
                            parentLine.Points.Add(new Point(336, 25.5 + progressTime));
                        }
                        else if (canLoc <= lenForTime)
                        {
                            parentLine.Points.Add(new Point(canLength + canLoc - progressTime, 25.5 - progressTime));
                            parentLine.Points.Add(new Point(canLength + canLoc - progressTime, 25.5 + progressTime));
                        }
                        parentLine.Points.Add(new Point(canLength + progressTime, 25.5 + progressTime));

                        LinearGradientBrush parentGDBrush = new LinearGradientBrush();

                        parentGDBrush.StartPoint = new Point(.5, 0);
                        parentGDBrush.EndPoint = new Point(.5, 1);

                        if (task.TasksState == TaskState.COMPLETE)
                        {
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed1, 0.0));
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed2, .15));
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed3, .2));
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed4, 1.0));
                        }
                        else if (System.DateTime.Compare(task.ExpectedCompletionDate.Date, System.DateTime.Now.Date) < 0)
                        {
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue1, 0.0));
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue2, .15));
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue3, .2));
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue4, 1.0));
                        }
                        else if (task.TasksState == TaskState.TODO)
                        {
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO1, 0.0));
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO2, .15));
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO3, .2));
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO4, 1.0));
                        }
                        else if (task.TasksState == TaskState.WORKING)
                        {
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working1, 0.0));
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working2, .15));
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working3, .2));
                            parentGDBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working4, 1.0));
                        }

                        parentLine.Fill = parentGDBrush;
                        cTask.Children.Add(parentLine);


                        // Overflow: draws the day line and black effort clipped to the room left,
                        // then returns, so no end milestone is drawn in this chart.
                        if (canLoc > lenForTime)
                        {
                            drawDayLine(cTask, drawDateLine);
                            //Draw time line under task
                            if (effortLength > lenForTime)
                            {
                                drawEffortLine(lenForTime, cTask, canLength, 25.5, false);
                            }
                            else
                            {
                                drawEffortLine((effortLength), cTask, canLength, 25.5, false);
                            }
                            return;
                        }

                        
                        // End milestone centred at canLength + canLoc, coloured like the start
                        // milestone.
                        Polygon shape2 = new Polygon();
                        shape2.StrokeThickness = 1.0;
                        shape2.Stroke = Brushes.Black;
                        shape2.Points.Add(new Point(canLength + canLoc - progressTime, 25.5 - progressTime));
                        shape2.Points.Add(new Point(canLength + canLoc + progressTime, 25.5 - progressTime));
                        shape2.Points.Add(new Point(canLength + canLoc + progressTime, 25.5 + progressTime));
                        shape2.Points.Add(new Point(canLength + canLoc, 25.5 + progressTime + progressTime / 2));
                        shape2.Points.Add(new Point(canLength + canLoc - progressTime, 25.5 + progressTime));
                        shape2.Fill = Brushes.Black;

                        LinearGradientBrush milestoneBrush = new LinearGradientBrush();

                        milestoneBrush.StartPoint = new Point(.5, 0);
                        milestoneBrush.EndPoint = new Point(.5, 1);

                        if (task.TasksState == TaskState.COMPLETE)
                        {
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed1, 0.0));
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed2, .15));
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed3, .2));
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed4, 1.0));
                        }
                        else if (System.DateTime.Compare(task.ExpectedCompletionDate.Date, System.DateTime.Now.Date) < 0)
                        {
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue1, 0.0));
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue2, .15));
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue3, .2));
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue4, 1.0));
                        }
                        else if (task.TasksState == TaskState.TODO)
                        {
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO1, 0.0));
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO2, .15));
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO3, .2));
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO4, 1.0));
                        }
                        else if (task.TasksState == TaskState.WORKING)
                        {
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working1, 0.0));
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working2, .15));
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working3, .2));
                            milestoneBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working4, 1.0));
                        }

                        shape2.Fill = milestoneBrush;
                        cTask.Children.Add(shape2);

                        // Effort is split at the end milestone: black over the bar, red past it,
                        // clipped at 336. Example: canLength 120, canLoc 96 and effort 150 give
                        // black 120–216 and red 216–270.
                        if (effortLength > canLoc)
                        {
                            drawEffortLine(canLoc, cTask, canLength, 25.5, false);
                            //Draw time line under task
                            if (effortLength > lenForTime)
                            {
                                drawEffortLine(336 - (canLength + canLoc), cTask, canLength + canLoc, 25.5, true);
                            }
                            else
                            {
                                drawEffortLine(effortLength - canLoc, cTask, canLength + canLoc, 25.5, true);
                            }
                        }
                        else
                        {
                            drawEffortLine(effortLength, cTask, canLength, 25.5, false);
                        }

                    }
                    else if (task.IsDependent == false && task.DependentTasks.Count <= 0)
                    {
                        // single task
                        #region Context Menu for TASK EDIT
                        Border rect = new Border();
                        // Mouse and menu wiring match the carried bars, with Tag holding the task
                        // for the handlers.
                        rect.MouseDown += this.curvedRect_MouseDown;
                        rect.Tag = task;
                        rect.ContextMenu = new ContextMenu();

                        MenuItem miAssignTo = new MenuItem();
                        miAssignTo.Name = "miAssignTo";
                        miAssignTo.Header = "Assign Task To";
                        miAssignTo.Tag = task;
                        miAssignTo.Click += new RoutedEventHandler(miAssignTo_Click);
                        rect.ContextMenu.Items.Add(miAssignTo);

                        MenuItem miShowDescription = new MenuItem();
                        miShowDescription.Name = "miShowDescription";
                        miShowDescription.Header = "Show/Edit Description";
                        miShowDescription.Tag = task;
                        miShowDescription.Click += new RoutedEventHandler(miShowDescription_Click);
                        rect.ContextMenu.Items.Add(miShowDescription);

                        MenuItem miAssociate = new MenuItem();
                        miAssociate.Name = "miAssociate";
                        miAssociate.Header = "Associate Source";
                        miAssociate.Click += new RoutedEventHandler(miAssociate_Click);
                        miAssociate.Tag = task;
                        rect.ContextMenu.Items.Add(miAssociate);

                        #endregion

                        rect.Height = 2 * progressTime;
                        rect.BorderThickness = new Thickness(1);
                        rect.BorderBrush = Brushes.Black;
                        // The bar begins in the middle of its start day at canLength and is
                        // centred vertically on 25.5.
                        Canvas.SetLeft(rect, canLength);

                        Canvas.SetTop(rect, 25.5 - progressTime);

                        #region Pretty Brushes
                        // Past due here compares dates only and ignores EnforceDateColor.
                        LinearGradientBrush ParentAddBrush = new LinearGradientBrush();

                        ParentAddBrush.StartPoint = new Point(.5, 0);
                        ParentAddBrush.EndPoint = new Point(.5, 1);
                        if (task.TasksState == TaskState.COMPLETE)
                        {
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed1, 0.0));
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed2, .15));
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed3, .2));
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed4, 1.0));
                        }
                        else if (System.DateTime.Compare(task.ExpectedCompletionDate.Date, System.DateTime.Now.Date) < 0)
                        {
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue1, 0.0));
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue2, .15));
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue3, .2));
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue4, 1.0));
                        }
                        else if (task.TasksState == TaskState.TODO)
                        {
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO1, 0.0));
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO2, .15));
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO3, .2));
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO4, 1.0));
                        }
                        else if (task.TasksState == TaskState.WORKING)
                        {
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working1, 0.0));
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working2, .15));
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working3, .2));
                            ParentAddBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working4, 1.0));
                        }
                        #endregion
                        // An overflowing bar fills the room to the right edge with only its left
                        // corners rounded, since it continues in the next chart. A bar that ends
                        // here has all four corners rounded.
                        if (canLoc > lenForTime)
                        {
                            rect.Width = lenForTime;
                            rect.CornerRadius = new CornerRadius(5, 0, 0, 5);

                        }
                        else if (canLoc <= lenForTime)
                        {
                            if (canLoc == 0)
                            {
                                // Make sure a task of zero length still displays something.
                                canLoc = 2 * progressTime;
                            }
                            rect.Width = canLoc;
                            rect.CornerRadius = new CornerRadius(5);
                        }
                        rect.Background = ParentAddBrush;
                        cTask.Children.Add(rect);
                        // Effort is drawn by cases, checked in order. If it passes the right edge,
                        // it is black to the bar's end and then red to 336, or black to 336 when
                        // the bar itself reaches the edge. If it passes only the bar's end, it is
                        // black then red. Otherwise it is black for its length. Example: canLength
                        // 120, canLoc 96 and effort 240 give black 120–216 and red 216–336.
                        if (effortLength > lenForTime)
                        {
                            if (canLoc < lenForTime)
                            {
                                drawEffortLine(canLoc, cTask, canLength, 25.5, false);
                                drawEffortLine(336 - (canLength + canLoc), cTask, canLength + canLoc, 25.5, true);
                            }
                            else
                            {
                                drawEffortLine(lenForTime, cTask, canLength, 25.5, false);
                            }
                        }
                        else if (effortLength > canLoc)
                        {
                            drawEffortLine(canLoc, cTask, canLength, 25.5, false);
                            // The red part starts exactly where the bar ends. With canLoc raised
                            // to 20 for a zero-length task, effort of 30 gives black for 20 and
                            // red for 10.
                            drawEffortLine(effortLength - canLoc, cTask, canLength + canLoc, 25.5, true);
                        }
                        else if (effortLength <= canLoc)
                        {
                            drawEffortLine(effortLength, cTask, canLength, 25.5, false);
                        }



                    }
                    else if (task.IsDependent == true)
                    {
                        //child task

                        #region Context Menu for TASK EDIT
                        Border rect = new Border();

                        // Built like the single-task bar in this branch, with identical colour,
                        // width, corner and effort rules.
                        rect.MouseDown += this.curvedRect_MouseDown;
                        rect.Tag = task;
                        rect.ContextMenu = new ContextMenu();

                        MenuItem miAssignTo = new MenuItem();
                        miAssignTo.Name = "miAssignTo";
                        miAssignTo.Header = "Assign Task To";
                        miAssignTo.Tag = task;
                        miAssignTo.Click += new RoutedEventHandler(miAssignTo_Click);
                        rect.ContextMenu.Items.Add(miAssignTo);

                        MenuItem miShowDescription = new MenuItem();
                        miShowDescription.Name = "miShowDescription";
                        miShowDescription.Header = "Show/Edit Description";
                        miShowDescription.Tag = task;
                        miShowDescription.Click += new RoutedEventHandler(miShowDescription_Click);
                        rect.ContextMenu.Items.Add(miShowDescription);

                        MenuItem miAssociate = new MenuItem();
                        miAssociate.Name = "miAssociate";
                        miAssociate.Header = "Associate Source";
                        miAssociate.Click += new RoutedEventHandler(miAssociate_Click);
                        miAssociate.Tag = task;
                        rect.ContextMenu.Items.Add(miAssociate);
                        #endregion

                        rect.Height = 2 * progressTime;
                        rect.BorderThickness = new Thickness(1);
                        rect.BorderBrush = Brushes.Black;
                        Canvas.SetLeft(rect, canLength);

                        Canvas.SetTop(rect, 25.5 - progressTime);

                        #region Color Shape
                        LinearGradientBrush childBrush = new LinearGradientBrush();

                        childBrush.StartPoint = new Point(.5, 0);
                        childBrush.EndPoint = new Point(.5, 1);
                        if (task.TasksState == TaskState.COMPLETE)
                        {
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed1, 0.0));
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed2, .15));
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed3, .2));
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Completed4, 1.0));
                        }
                        else if (System.DateTime.Compare(task.ExpectedCompletionDate.Date, System.DateTime.Now.Date) < 0)
                        {
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue1, 0.0));
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue2, .15));
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue3, .2));
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.PastDue4, 1.0));
                        }
                        else if (task.TasksState == TaskState.TODO)
                        {
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO1, 0.0));
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO2, .15));
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO3, .2));
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.TODO4, 1.0));
                        }
                        else if (task.TasksState == TaskState.WORKING)
                        {
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working1, 0.0));
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working2, .15));
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working3, .2));
                            childBrush.GradientStops.Add(new GradientStop(mCanvasColors.Working4, 1.0));
                        }
                        #endregion
                        // Same width and corner rules as the single-task bar above: left-rounded
                        // when overflowing, fully rounded otherwise.
                        if (canLoc > lenForTime)
                        {
                            rect.Width = lenForTime;
                            rect.CornerRadius = new CornerRadius(5, 0, 0, 5);

                        }
                        else if (canLoc <= lenForTime)
                        {
                            if (canLoc == 0)
                            {
                                // Make sure a task of zero length still displays something.
                                canLoc = 2 * progressTime;
                            }
                            rect.Width = canLoc;
                            rect.CornerRadius = new CornerRadius(5);
                        }
                        rect.Background = childBrush;
                        cTask.Children.Add(rect);
                        // Same case order as the single-task effort drawing: edge overflow first,
                        // then past the bar's end, then within the bar.
                        if (effortLength > lenForTime)
                        {
                            if (canLoc < lenForTime)
                            {
                                drawEffortLine(canLoc, cTask, canLength, 25.5, false);
                                drawEffortLine(336 - (canLength + canLoc), cTask, canLength + canLoc, 25.5, true);
                            }
                            else
                            {
                                drawEffortLine(lenForTime, cTask, canLength, 25.5, false);
                            }
                        }
                        else if (effortLength > canLoc)
                        {
                            drawEffortLine(canLoc, cTask, canLength, 25.5, false);
                            drawEffortLine(effortLength - canLoc, cTask, canLength + canLoc, 25.5, true);
                        }
                        else if (effortLength <= canLoc)
                        {
                            drawEffortLine(effortLength, cTask, canLength, 25.5, false);
                        }



                    }
                }
                else
                {
                    // The task starts seven or more days after this chart's start, so nothing is
                    // drawn and no carry is recorded for the row.
                    return;
                }

            }

            // Added last, so today's line sits above the task shapes. drawBorders already drew one
            // underneath the bar.
            drawDayLine(cTask, drawDateLine);

        }

        #endregion

        #region Contect-Menu Events

        /// <summary>
        /// Only the menu items created in drawOnCanvas use this handler, so the sender is a
        /// MenuItem whose Tag is the task. With no subscribers, the click is ignored.
        /// </summary>
        void miAssociate_Click(object sender, RoutedEventArgs e)
        {
            if (this.mAssociate != null)
            {
                MenuItem app = sender as MenuItem;
                this.mAssociate(app.Tag, e);
            }
        }

        /// <summary>
        /// Same pattern as the associate handler: the item's task is passed as the sender to
        /// mDescription subscribers, if any.
        /// </summary>
        void miShowDescription_Click(object sender, RoutedEventArgs e)
        {
            if (this.mDescription != null)
            {
                MenuItem app = sender as MenuItem;
                this.mDescription(app.Tag, e);
            }
        }

        /// <summary>
        /// Same pattern: the item's task is passed as the sender to mAssignTo subscribers, if any.
        /// </summary>
        void miAssignTo_Click(object sender, RoutedEventArgs e)
        {
            if (this.mAssignTo != null)
            {
                MenuItem app = sender as MenuItem;
                this.mAssignTo(app.Tag, e);
            }
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Only Borders created in drawOnCanvas subscribe to this handler. It forwards the press
        /// with the Border's Tag, the task, as the sender and passes the original mouse arguments
        /// unchanged.
        /// </summary>
        void curvedRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.mMouseDownEvent != null)
            {

                Border app = sender as Border;
                this.mMouseDownEvent(app.Tag, e);
            }
        }

        /// <summary>
        /// Draws a dark blue vertical line through the middle of today's column, across the full
        /// 51-pixel row, and only when drawDateLine is set.
        /// </summary>
        private void drawDayLine(Canvas cTask, bool drawDateLine)
        {
            DateTime tasktime;
            double canLength;
            canLength = 0;
            tasktime = System.DateTime.Now;

            if (drawDateLine == true)
            {
                // Counts days back from today to mCanvasStartDate by date only. Example: today
                // three days after the start gives 144, so the line is drawn at x 168.
                while (System.DateTime.Compare(tasktime.Date, mCanvasStartDate.Date) > 0)
                {
                    canLength += 48;
                    tasktime = tasktime.AddDays(-1);
                }

                Line line = new Line();

                line.X1 = canLength + 24;
                line.X2 = canLength + 24;
                line.Y1 = 0;
                // Spans the whole row height, matching the 51-pixel RowDefinition.
                line.Y2 = 51;
                line.Stroke = Brushes.DarkBlue;
                line.StrokeThickness = 1;

                cTask.Children.Add(line);
            }
        }

        /// <summary>
        /// Recursive: draws the task's row, then each drawn dependent below it, so a task and its
        /// descendants occupy consecutive rows. A task that is not drawn is skipped together with
        /// all of its dependents.
        /// </summary>
        private void drawChildren(Task task)
        {
            if (task.IsDrawn == true)
            {
                // The row number as a double is the key for this row's entries in the CanvasDraw
                // carry lists. Keys match across charts only when rows come out in the same order.
                double dubRow = Convert.ToDouble(rowLoc);

                RowDefinition rowDef = new RowDefinition();
                // 51 matches the drawing height: bars are centred at 25.5 and day lines run from 0
                // to 51.
                rowDef.Height = new GridLength(51);
                tasksGrid.RowDefinitions.Add(rowDef);
                Canvas newCan = new Canvas();
                // 336 is seven 48-pixel days, the width that all drawing code clips to.
                newCan.Width = 336;

                Border newBorder = new Border();
                newBorder.BorderBrush = Brushes.Black;
                // Only a bottom edge, so stacked rows are separated by single lines.
                newBorder.BorderThickness = new Thickness(0, 0, 0, 1);
                newBorder.Child = newCan;

                // The leading underscore keeps the name a valid element name even when the cleaned
                // task name starts with a digit or is empty.
                newCan.Name = "_" + RemoveSpecialCharacters(task.Name);

                newBorder.SetValue(Grid.RowProperty, rowLoc);
                tasksGrid.Children.Add(newBorder);

                // The background and today's band go on first, so the shapes added by drawOnCanvas
                // are drawn above them.
                drawBorders(newCan);

                drawOnCanvas(task, dubRow, newCan);

                foreach (Task child in task.DependentTasks)
                {
                    if (child.IsDrawn == true)
                    {
                        // rowLoc advances before each drawn child so the child takes the next row.
                        // Deeper descendants advance it further before control returns here.
                        rowLoc++;
                        drawChildren(child);
                    }
                }
            }
        }

        /// <summary>
        /// Paints the row background as a horizontal gradient used as hard-edged bands: light grey
        /// over the first and last day columns and white between. When today is in this week, it
        /// adds an AliceBlue band over the middle half of today's column and a day line.
        /// </summary>
        private void drawBorders(Canvas cTask)
        {
            double addDays = 0;
            DateTime now = System.DateTime.Now;
            double startLenght;
            bool urgentLine = false;
            // Today counts only when strictly after mCanvasStartDate and before seven days later.
            if (System.DateTime.Compare(now, mCanvasStartDate) > 0)
            {
                if(System.DateTime.Compare(now,mCanvasStartDate.AddDays(7))<0)
                {
                    urgentLine = true;
                }
            }

            // One seventh is one 48-pixel day column of the 336-pixel width.
            double lightPointStart = 1/7d;
            double lightPointEnd = 1 - lightPointStart;

            LinearGradientBrush backgroundBrush = new LinearGradientBrush();
            backgroundBrush.StartPoint = new Point(0, 0.5);
            backgroundBrush.EndPoint = new Point(1, 0.5);
            backgroundBrush.GradientStops.Add(new GradientStop(Colors.LightGray, lightPointStart));
            // Placing stops 0.000001 apart makes a sharp colour change instead of a blend.
            backgroundBrush.GradientStops.Add(new GradientStop(Colors.White, lightPointStart + 0.000001));

            if (urgentLine == true)
            {
                // Counts whole days back to the start, by date. Example: day 2 gives addDays 96, a
                // line at 120, and a band from 108/336 to 132/336.
                while (System.DateTime.Compare(now.Date, mCanvasStartDate.Date) > 0)
                {
                    addDays += 48;
                    now = now.AddDays(-1);
                }

                Line line = new Line();

                line.X1 = addDays + 24;
                line.X2 = addDays + 24;
                line.Y1 = 0;
                line.Y2 = 51;
                line.Stroke = Brushes.DarkBlue;
                line.StrokeThickness = 1;

                cTask.Children.Add(line);
                // Gradient offsets are fractions of the width, hence the division by 336. The band
                // spans 12 pixels on either side of the line.
                startLenght = (addDays + 12) / 336;
                double endLenght = (addDays + 36) / 336;
                backgroundBrush.GradientStops.Add(new GradientStop(Colors.White, startLenght - 0.000001));
                backgroundBrush.GradientStops.Add(new GradientStop(Colors.AliceBlue, startLenght));
                backgroundBrush.GradientStops.Add(new GradientStop(Colors.AliceBlue, endLenght));
                backgroundBrush.GradientStops.Add(new GradientStop(Colors.White, endLenght + 0.000001));
            }
            // Closes the white area just before the last day column, which returns to light grey.
            backgroundBrush.GradientStops.Add(new GradientStop(Colors.White, lightPointEnd - 0.000001));
            backgroundBrush.GradientStops.Add(new GradientStop(Colors.LightGray, lightPointEnd));
            cTask.Background = backgroundBrush;
               
        }
        
        #endregion

        /// <summary>
        /// Draws a 3-pixel horizontal line from x to x + effortLength at height y. Callers pass
        /// past = false for effort within the task's span and true for effort beyond its end or
        /// carried in from before the chart, giving black or red respectively.
        /// </summary>
        private void drawEffortLine(double effortLength, Canvas can, double x, double y, bool past = false)
        {
            Line effortLine = new Line();
            effortLine.X1 = x;
            effortLine.Y1 = y;
            // A length of 0 gives a line with no visible extent.
            effortLine.X2 = x + effortLength;
            effortLine.Y2 = y;
            effortLine.StrokeThickness = 3;
            if (!past)
            {
                effortLine.Stroke = Brushes.Black;
            }
            else
            {
                effortLine.Stroke = Brushes.Red;
            }

            can.Children.Add(effortLine);

        }
        
        /// <summary>
        /// Only ASCII letters, digits and '_' are kept, as an element name allows. Every other character, including
        /// spaces and non-ASCII letters, is dropped, so an empty or all-symbol name yields an empty
        /// string.
        /// </summary>
        private String RemoveSpecialCharacters(string str) 
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c == '_'))
                {
                    sb.Append(c);
                }
            }

            return sb.ToString();
        }
    }
}
