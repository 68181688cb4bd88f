/*
 * Builds a three-column board of task cards (not started, in progress, completed) from a project's
 * task tree, and lets the user drag cards within and between columns. The constructor draws two
 * column dividers and calls divideTasks. divideTasks sorts every task into one of three lists by
 * state, sizes the view, gives each task a slot in a two-wide grid (ReferencePoint) and a pixel
 * position, then builds one card per task. While a card is dragged, the header mouse handlers move
 * it, call ChangeTaskByState when the pointer crosses a column boundary, and call ShuffleTasks to
 * swap or push neighbours; AnimationFire turns a slot back into canvas coordinates. The three
 * lists, mStackPanel, mPoint and mMouseDown are the state these handlers share, and menu items and
 * header clicks raise public events that carry the Task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

using TELNETRA.ZENDELIA.Model.Management;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    /// <summary>
    /// Interaction logic for AgileTasks.xaml
    /// </summary>
    public partial class AgileTasks : UserControl
    {
        #region Private Data Members
        /// <summary>
        /// Each list holds the tasks of one column. divideTasks fills them, ChangeTaskByState moves
        /// a task from one list to another, and ShuffleTasks replaces each list with a copy sorted
        /// by slot.
        /// </summary>
        private List<Task> todoTaskList = new List<Task>();
        private List<Task> workingTaskList = new List<Task>();
        private List<Task> completedTaskList = new List<Task>();

        /// <summary>
        /// True between a left-button press and release on a card header; tempStack_MouseMove only
        /// moves a card while this is set.
        /// </summary>
        private bool mMouseDown = false;
        /// <summary>
        /// The outer card panel last pressed, set from the header's parent on press. It is not
        /// reset on release, and ChangeTaskByState recolours this panel whatever task it is given.
        /// </summary>
        private StackPanel mStackPanel = null;
        /// <summary>
        /// Vertical dividers drawn from y 30 to 400: the first at the end of the to-do column, the
        /// second at the start of the completed column.
        /// </summary>
        private Line mBorderLine1 = new Line();
        private Line mBorderLine2 = new Line();

        /// <summary>
        /// Last pointer position in agileGPGrid coordinates. Each MouseMove shifts the card by the
        /// distance from this point and then stores the new position here.
        /// </summary>
        private Point mPoint = new Point();
        /// <summary>
        /// Source of the card width and height used by every layout step; divideTasks also writes
        /// the computed view height back into it.
        /// </summary>
        private AgileTask mAgileTask = null;
        /// <summary>
        /// Palette that drawCanvasColors reads for the initial card colours.
        /// </summary>
        private CanvasColors mCanvasColors = new CanvasColors();

        /// <summary>
        /// Read by drawCanvasColors through its EnforceDateColor flag, so it has to be set before
        /// any card is drawn.
        /// </summary>
        private ProjectInfo mProjInfo = null;
        #endregion

        #region Events
        /// <summary>
        /// Each of these events is raised with the clicked Task as the sender argument, not this
        /// control, so handlers must cast sender to Task.
        /// </summary>
        public event MouseButtonEventHandler mMouseDownEvent;
        public event RoutedEventHandler mAssignTo;
        public event RoutedEventHandler mDescription;
        public event RoutedEventHandler mAssociate;
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters here: InitializeComponent creates agileGPGrid before the divider lines are
        /// added to it, and mAgileTask and mProjInfo are both assigned before divideTasks, which
        /// reads layout sizes and the date-colour flag.
        /// </summary>
        public AgileTasks(ProjectInfo projInfo, AgileTask agileTask)
        {
            InitializeComponent();
            mAgileTask = agileTask;

            mBorderLine1.StrokeThickness = 1;
            mBorderLine1.Stroke = Brushes.Black;
            mBorderLine1.X1 = AgileTask.todoEnd;
            mBorderLine1.Y1 = 30;
            mBorderLine1.X2 = AgileTask.todoEnd;
            mBorderLine1.Y2 = 400;
            agileGPGrid.Children.Add(mBorderLine1);

            // Divider placed at x = completedStart, the left edge of the completed column.
            mBorderLine2.StrokeThickness = 1;
            mBorderLine2.Stroke = Brushes.Black;
            mBorderLine2.X1 = AgileTask.completedStart;
            mBorderLine2.Y1 = 30;
            mBorderLine2.X2 = AgileTask.completedStart;
            mBorderLine2.Y2 = 400;
            agileGPGrid.Children.Add(mBorderLine2);

            mProjInfo = projInfo;
            divideTasks(mProjInfo);
        }
        #endregion

        #region Draw Methods
        /// <summary>
        /// Fills the three column lists, sizes the view for the tallest column, computes slots and
        /// pixel positions, then builds the cards. The lists are only appended to, so calling this
        /// a second time would add duplicates.
        /// </summary>
        private void divideTasks(ProjectInfo projInfo)
        {
            //build up lists for divison
            foreach (Task t in projInfo.CurrentProject.Tasks)
            {
                // doDivision also descends into dependent tasks, so nested tasks appear as cards
                // at the same level as their parents.
                doDivision(t);
            }

            // Picks the largest of the three column counts, because the view must fit the tallest
            // column.
            int maxHeight = todoTaskList.Count;
            if (maxHeight < workingTaskList.Count)
            {
                maxHeight = workingTaskList.Count;
            }
            if (maxHeight < completedTaskList.Count)
            {
                maxHeight = completedTaskList.Count;
            }

            // Cards sit two to a row, so the row count is the task count divided by two, rounded
            // up: 4 tasks give 2 rows, 5 tasks give 3. Zero tasks give 0 rows.
            if (maxHeight % 2 == 0)
            {
                maxHeight = maxHeight / 2;
            }
            else if (maxHeight % 2 == 1)
            {
                maxHeight = ((maxHeight + 1) / 2);
            }

            // The 30 matches the top offset used for every card's y position. For example, 3 rows
            // with taskHeight 100 give a desired height of 330.
            mAgileTask.DesiredTaskViewHeight = (maxHeight * mAgileTask.taskHeight) + 30;

            // Slots and XLoc/yLoc have to exist before the draw methods run, because each card is
            // placed at its task's XLoc and yLoc.
            initRefLocs();
            drawTODO();
            drawWorking();
            drawCompleted();
        }

        /// <summary>
        /// Adds a task to the list for its state, then recurses depth-first into its dependents. A
        /// task in any other state, such as Overdue, gets no card, though its dependents are still
        /// visited. A task reached through two parents is added once for each path.
        /// </summary>
        private void doDivision(Task t)
        {
            if (t.TasksState == TaskState.NotStarted)
            {
                todoTaskList.Add(t);
            }
            else if (t.TasksState == TaskState.InProgress)
            {
                workingTaskList.Add(t);
            }
            else if (t.TasksState == TaskState.Completed)
            {
                completedTaskList.Add(t);
            }

            foreach (Task tsk in t.DependentTasks)
            {
                doDivision(tsk);
            }
        }

        /// <summary>
        /// Builds one card per to-do task. The outer panel (bigStack) has a vertical gradient body;
        /// it holds a coloured header (tempStack) showing the name, which carries the drag handlers
        /// and context menu, and a description block below the header.
        /// </summary>
        private void drawTODO()
        {
            foreach(Task t in todoTaskList)
            {
                // Body brush runs top to bottom, from (0.5,0) to (0.5,1); drawCanvasColors adds
                // its stops according to the task's state and due date.
                LinearGradientBrush bigLGB = new LinearGradientBrush();
                bigLGB.StartPoint = new Point(0.5, 0);
                bigLGB.EndPoint = new Point(0.5, 1);
                drawCanvasColors(bigLGB, t);

                StackPanel tempStack = new StackPanel();

                // The drag handlers sit on the header only, so pressing the description area does
                // not start a drag.
                tempStack.MouseLeftButtonDown += new MouseButtonEventHandler(tempStack_MouseLeftButtonDown);
                tempStack.MouseLeftButtonUp += new MouseButtonEventHandler(tempStack_MouseLeftButtonUp);
                tempStack.MouseMove += new MouseEventHandler(tempStack_MouseMove);

                // Header brush runs diagonally; with big set to false, drawCanvasColors gives it
                // two stops of the same colour, so it renders as a solid fill.
                LinearGradientBrush LGB1 = new LinearGradientBrush();
                LGB1.StartPoint = new Point(0, 0);
                LGB1.EndPoint = new Point(1, 1);
                drawCanvasColors(LGB1, t, false);

                tempStack.Background = LGB1;
                tempStack.Width = mAgileTask.taskWidth;
                // The header takes a fifth of the card height, e.g. 20 when taskHeight is 100.
                tempStack.Height = mAgileTask.taskHeight / 5f;

                tempStack.SetValue(Grid.RowProperty, 0);

                // A general MouseDown handler sits alongside the left-button drag handlers, so a
                // left press both starts a drag and raises mMouseDownEvent.
                tempStack.MouseDown += new MouseButtonEventHandler(curvedRect_MouseDown);

                //add context menu
                tempStack.ContextMenu = new ContextMenu();
                // Each menu item carries the task in its Tag; the click handlers forward that Tag
                // as the event sender.
                MenuItem miAssignTo = new MenuItem();
                miAssignTo.Name = "miAssignTo";
                miAssignTo.Header = "Assign Task To";
                miAssignTo.Tag = t;
                miAssignTo.Click += new RoutedEventHandler(miAssignTo_Click);
                tempStack.ContextMenu.Items.Add(miAssignTo);
                MenuItem miShowDescription = new MenuItem();
                miShowDescription.Name = "miShowDescription";
                miShowDescription.Header = "Show/Edit Description";
                miShowDescription.Tag = t;
                miShowDescription.Click += new RoutedEventHandler(miShowDescription_Click);
                tempStack.ContextMenu.Items.Add(miShowDescription);
                MenuItem miAssociate = new MenuItem();
                miAssociate.Name = "miAssociate";
                miAssociate.Header = "Associate Source";
                miAssociate.Tag = t;
                miAssociate.Click += new RoutedEventHandler(miAssociate_Click);
                tempStack.ContextMenu.Items.Add(miAssociate);

                // Name text is centred in the header; long names wrap, and overflow is trimmed
                // with an ellipsis.
                TextBlock tb = new TextBlock();
                tb.TextWrapping = TextWrapping.WrapWithOverflow;
                tb.TextTrimming = TextTrimming.CharacterEllipsis;

                tb.Text = t.Name;
                tb.VerticalAlignment = VerticalAlignment.Center;
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                tb.Background = Brushes.Transparent;
                tempStack.Children.Add(tb);

                // MinHeight lets the card grow past taskHeight if its content needs more room,
                // while the width stays fixed at taskWidth.
                StackPanel bigStack = new StackPanel();
                bigStack.MinHeight = mAgileTask.taskHeight;
                bigStack.Width = mAgileTask.taskWidth;
                
                bigStack.Background = bigLGB;
                // Initial position comes from initCoordsForXY, which ran before drawing.
                Canvas.SetLeft(bigStack, t.XLoc);
                Canvas.SetTop(bigStack, t.yLoc);

                RowDefinition rd0 = new RowDefinition();
                rd0.Height = System.Windows.GridLength.Auto;
                RowDefinition rd1 = new RowDefinition();
                rd1.Height = new GridLength(1, GridUnitType.Star);
                TextBlock tb1 = new TextBlock();
                // The description takes 95% of the card width and 70% of its height; with the 20%
                // header this leaves about a tenth of the card free at the bottom.
                tb1.Width = mAgileTask.taskWidth * 0.95;
                tb1.MaxHeight = mAgileTask.taskHeight * 0.7;
                tb1.MaxWidth = mAgileTask.taskWidth * 0.95;
                tb1.Height = mAgileTask.taskHeight * 0.7;
                tb1.TextWrapping = TextWrapping.WrapWithOverflow;
                tb1.TextTrimming = TextTrimming.CharacterEllipsis;
                tb1.Background = Brushes.Transparent;
                tb1.Text = t.Description;
                tb1.SetValue(Grid.RowProperty, 1);
                bigStack.Children.Add(tempStack);
                bigStack.Children.Add(tb1);

                // Tag links the panel back to its task for the drag and click handlers, and
                // TaskStackPanel links the task to its panel so AnimationFire can move it.
                bigStack.Tag = t;
                t.TaskStackPanel = bigStack;
                agileGPGrid.Children.Add(bigStack);
            }
        }

        /// <summary>
        /// Builds cards for the in-progress column exactly as drawTODO does, except that the
        /// description block gets no MaxWidth or MaxHeight.
        /// </summary>
        private void drawWorking()
        {
            foreach (Task t in workingTaskList)
            {
                LinearGradientBrush bigLGB = new LinearGradientBrush();
                bigLGB.StartPoint = new Point(0.5, 0);
                bigLGB.EndPoint = new Point(0.5, 1);
                drawCanvasColors(bigLGB, t);

                // Header panel built the same way as in drawTODO, with the same drag and click
                // handlers.
                StackPanel tempStack = new StackPanel();

                tempStack.MouseLeftButtonDown += new MouseButtonEventHandler(tempStack_MouseLeftButtonDown);
                tempStack.MouseLeftButtonUp += new MouseButtonEventHandler(tempStack_MouseLeftButtonUp);
                tempStack.MouseMove += new MouseEventHandler(tempStack_MouseMove);

                LinearGradientBrush LGB1 = new LinearGradientBrush();
                LGB1.StartPoint = new Point(0, 0);
                LGB1.EndPoint = new Point(1, 1);
                drawCanvasColors(LGB1, t, false);

                tempStack.Background = LGB1;
                tempStack.Width = mAgileTask.taskWidth;
                tempStack.Height = mAgileTask.taskHeight / 5f;

                tempStack.SetValue(Grid.RowProperty, 0);

                tempStack.MouseDown += new MouseButtonEventHandler(curvedRect_MouseDown);

                //add context menu
                tempStack.ContextMenu = new ContextMenu();
                MenuItem miAssignTo = new MenuItem();
                miAssignTo.Name = "miAssignTo";
                miAssignTo.Header = "Assign Task To";
                miAssignTo.Tag = t;
                miAssignTo.Click += new RoutedEventHandler(miAssignTo_Click);
                tempStack.ContextMenu.Items.Add(miAssignTo);
                MenuItem miShowDescription = new MenuItem();
                miShowDescription.Name = "miShowDescription";
                miShowDescription.Header = "Show/Edit Description";
                miShowDescription.Tag = t;
                miShowDescription.Click += new RoutedEventHandler(miShowDescription_Click);
                tempStack.ContextMenu.Items.Add(miShowDescription);
                MenuItem miAssociate = new MenuItem();
                miAssociate.Name = "miAssociate";
                miAssociate.Header = "Associate Source";
                miAssociate.Tag = t;
                miAssociate.Click += new RoutedEventHandler(miAssociate_Click);
                tempStack.ContextMenu.Items.Add(miAssociate);

                TextBlock tb = new TextBlock();
                tb.TextWrapping = TextWrapping.WrapWithOverflow;
                tb.TextTrimming = TextTrimming.CharacterEllipsis;
                tb.Text = t.Name;
                tb.VerticalAlignment = VerticalAlignment.Center;
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                tb.Background = Brushes.Transparent;
                tempStack.Children.Add(tb);

                // Outer card; its position comes from the XLoc and yLoc that initCoordsForXY
                // computed for the in-progress column.
                StackPanel bigStack = new StackPanel();
                bigStack.MinHeight = mAgileTask.taskHeight;
                bigStack.Width = mAgileTask.taskWidth;

                bigStack.Background = bigLGB;
                Canvas.SetLeft(bigStack, t.XLoc);
                Canvas.SetTop(bigStack, t.yLoc);

                RowDefinition rd0 = new RowDefinition();
                rd0.Height = System.Windows.GridLength.Auto;
                RowDefinition rd1 = new RowDefinition();
                rd1.Height = new GridLength(1, GridUnitType.Star);
                TextBlock tb1 = new TextBlock();
                tb1.Width = mAgileTask.taskWidth * 0.95;
                tb1.Height = mAgileTask.taskHeight * 0.7;
                tb1.TextWrapping = TextWrapping.WrapWithOverflow;
                tb1.TextTrimming = TextTrimming.CharacterEllipsis;
                tb1.Background = Brushes.Transparent;
                tb1.Text = t.Description;
                tb1.SetValue(Grid.RowProperty, 1);
                bigStack.Children.Add(tempStack);
                bigStack.Children.Add(tb1);

                // Same two-way link between panel and task as in drawTODO.
                bigStack.Tag = t;
                t.TaskStackPanel = bigStack;
                agileGPGrid.Children.Add(bigStack);
            }
        }

        /// <summary>
        /// Builds cards for the completed column exactly as drawWorking does; only the task list
        /// differs.
        /// </summary>
        private void drawCompleted()
        {
            foreach (Task t in completedTaskList)
            {
                LinearGradientBrush bigLGB = new LinearGradientBrush();
                bigLGB.StartPoint = new Point(0.5, 0);
                bigLGB.EndPoint = new Point(0.5, 1);
                drawCanvasColors(bigLGB, t);

                // Header panel with the same drag handlers, so completed cards can be dragged back
                // to other columns.
                StackPanel tempStack = new StackPanel();

                tempStack.MouseLeftButtonDown += new MouseButtonEventHandler(tempStack_MouseLeftButtonDown);
                tempStack.MouseLeftButtonUp += new MouseButtonEventHandler(tempStack_MouseLeftButtonUp);
                tempStack.MouseMove += new MouseEventHandler(tempStack_MouseMove);

                LinearGradientBrush LGB1 = new LinearGradientBrush();
                LGB1.StartPoint = new Point(0, 0);
                LGB1.EndPoint = new Point(1, 1);
                drawCanvasColors(LGB1, t, false);

                tempStack.Background = LGB1;
                tempStack.Width = mAgileTask.taskWidth;
                tempStack.Height = mAgileTask.taskHeight / 5f;

                tempStack.SetValue(Grid.RowProperty, 0);

                tempStack.MouseDown += new MouseButtonEventHandler(curvedRect_MouseDown);

                //add context menu
                tempStack.ContextMenu = new ContextMenu();
                MenuItem miAssignTo = new MenuItem();
                miAssignTo.Name = "miAssignTo";
                miAssignTo.Header = "Assign Task To";
                miAssignTo.Tag = t;
                miAssignTo.Click += new RoutedEventHandler(miAssignTo_Click);
                tempStack.ContextMenu.Items.Add(miAssignTo);
                MenuItem miShowDescription = new MenuItem();
                miShowDescription.Name = "miShowDescription";
                miShowDescription.Header = "Show/Edit Description";
                miShowDescription.Tag = t;                
                miShowDescription.Click += new RoutedEventHandler(miShowDescription_Click);
                tempStack.ContextMenu.Items.Add(miShowDescription);
                MenuItem miAssociate = new MenuItem();
                miAssociate.Name = "miAssociate";
                miAssociate.Header = "Associate Source";
                miAssociate.Tag = t;
                miAssociate.Click += new RoutedEventHandler(miAssociate_Click);
                tempStack.ContextMenu.Items.Add(miAssociate);

                TextBlock tb = new TextBlock();
                tb.TextWrapping = TextWrapping.WrapWithOverflow;
                tb.TextTrimming = TextTrimming.CharacterEllipsis;
                tb.Text = t.Name;
                tb.VerticalAlignment = VerticalAlignment.Center;
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                tb.Background = Brushes.Transparent;
                tempStack.Children.Add(tb);

                StackPanel bigStack = new StackPanel();
                bigStack.MinHeight = mAgileTask.taskHeight;
                bigStack.Width = mAgileTask.taskWidth;

                bigStack.Background = bigLGB;
                Canvas.SetLeft(bigStack, t.XLoc);
                Canvas.SetTop(bigStack, t.yLoc);

                RowDefinition rd0 = new RowDefinition();
                rd0.Height = System.Windows.GridLength.Auto;
                RowDefinition rd1 = new RowDefinition();
                rd1.Height = new GridLength(1, GridUnitType.Star);
                TextBlock tb1 = new TextBlock();
                tb1.Width = mAgileTask.taskWidth * 0.95;
                tb1.Height = mAgileTask.taskHeight * 0.7;
                tb1.TextWrapping = TextWrapping.WrapWithOverflow;
                tb1.TextTrimming = TextTrimming.CharacterEllipsis;
                tb1.Background = Brushes.Transparent;
                tb1.Text = t.Description;
                tb1.SetValue(Grid.RowProperty, 1);
                bigStack.Children.Add(tempStack);
                bigStack.Children.Add(tb1);

                // Same two-way link between panel and task as in the other draw methods.
                bigStack.Tag = t;
                t.TaskStackPanel = bigStack;
                agileGPGrid.Children.Add(bigStack);
            }
        }

        /// <summary>
        /// Adds gradient stops to the given brush. Colours are chosen in this order: completed
        /// first, then past due, then by state. The big (body) version holds a flat colour over the
        /// top half, darkens by 0.95, then jumps to DarkSlateGray and fades to transparent, giving
        /// a thin bottom shadow. The small (header) version is a single solid colour. A task in no
        /// handled state, and not past due, gets no stops at all.
        /// </summary>
        private void drawCanvasColors(LinearGradientBrush LGB, Task t, bool big = true)
        {
            
            // Completed is checked first, so a completed task never gets past-due colours, even
            // when its expected date has passed.
            if (t.TasksState == TaskState.Completed)
            {
                if (big)
                {
                    LGB.GradientStops.Add(new GradientStop(mCanvasColors.Completed2, 0));
                    LGB.GradientStops.Add(new GradientStop(mCanvasColors.Completed2, 0.5));
                    LGB.GradientStops.Add(new GradientStop(mCanvasColors.Completed3, 0.95));
                    LGB.GradientStops.Add(new GradientStop(Colors.DarkSlateGray, 0.95001));
                    LGB.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                }
                else
                {
                    LGB.GradientStops.Add(new GradientStop(mCanvasColors.Completed3, 0));
                    LGB.GradientStops.Add(new GradientStop(mCanvasColors.Completed3, 1));
                }
            }
            else if (DateTime.Compare(t.ExpectedCompletionDate.Date, DateTime.Now.Date) < 0 && mProjInfo.EnforceDateColor)
            {
                if (big)
                {
                    LGB.GradientStops.Add(new GradientStop(mCanvasColors.PastDue2, 0));
                    LGB.GradientStops.Add(new GradientStop(mCanvasColors.PastDue2, 0.5));
                    LGB.GradientStops.Add(new GradientStop(mCanvasColors.PastDue3, 0.95));
                    LGB.GradientStops.Add(new GradientStop(Colors.DarkSlateGray, 0.95001));
                    LGB.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                }
                else
                {
                    LGB.GradientStops.Add(new GradientStop(mCanvasColors.PastDue3, 0));
                    LGB.GradientStops.Add(new GradientStop(mCanvasColors.PastDue3, 1));
                }
            }
            else
            {
                // These two checks are separate ifs rather than else-if, but a task has only one
                // state, so at most one of them adds stops.
                if (t.TasksState == TaskState.NotStarted)
                {
                    if (big)
                    {
                        LGB.GradientStops.Add(new GradientStop(mCanvasColors.TODO2, 0));
                        LGB.GradientStops.Add(new GradientStop(mCanvasColors.TODO2, 0.5));
                        LGB.GradientStops.Add(new GradientStop(mCanvasColors.TODO3, 0.95));
                        LGB.GradientStops.Add(new GradientStop(Colors.DarkSlateGray, 0.95001));
                        LGB.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                    }
                    else
                    {
                        LGB.GradientStops.Add(new GradientStop(mCanvasColors.TODO3, 0));
                        LGB.GradientStops.Add(new GradientStop(mCanvasColors.TODO3, 1));
                    }
                    
                }
                if (t.TasksState == TaskState.InProgress)
                {
                    if (big)
                    {
                        LGB.GradientStops.Add(new GradientStop(mCanvasColors.Working2, 0));
                        LGB.GradientStops.Add(new GradientStop(mCanvasColors.Working2, 0.5));
                        LGB.GradientStops.Add(new GradientStop(mCanvasColors.Working3, 0.95));
                        LGB.GradientStops.Add(new GradientStop(Colors.DarkSlateGray, 0.95001));
                        LGB.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                    }
                    else
                    {
                        LGB.GradientStops.Add(new GradientStop(mCanvasColors.Working3, 0));
                        LGB.GradientStops.Add(new GradientStop(mCanvasColors.Working3, 1));
                    }
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Ends the drag: clears the flag, restores the arrow cursor, drops the card back to
        /// z-order 0, and snaps it from its free-drag pixel position to the position of its current
        /// slot.
        /// </summary>
        private void tempStack_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mMouseDown = false;
            this.Cursor = Cursors.Arrow;
            // A release with no card pressed first has nothing to place.
            if (mStackPanel == null)
            {
                return;
            }

            // Undoes the 9999 z-order set on press, so this card no longer draws above the others.
            mStackPanel.SetValue(Grid.ZIndexProperty, 0);
            Panel.SetZIndex(mStackPanel, 0);
            // AnimationFire recomputes XLoc and yLoc from ReferencePoint, so whatever offset the
            // drag left is discarded here.
            AnimationFire(mStackPanel.Tag as Task);
        }

        /// <summary>
        /// Moves a task to the column for newTaskState and recolours the card in mStackPanel. When
        /// newTaskState is Overdue, the default, the list moves are skipped and only the recolour
        /// runs. The steps are: remove the task from its old list and close the gap, give it the
        /// next free slot in the new list, set its state, and append it to that list.
        /// </summary>
        private void ChangeTaskByState(Task t, TaskState newTaskState = TaskState.Overdue)
        {
            //t.TasksState
            //0 = not started
            //1 = in Progress
            //2 = Overdue
            //3 = Completed
            if (newTaskState != TaskState.Overdue)
            {
                //for old states
                switch (t.TasksState)
                {
                    case TaskState.NotStarted://0
                        //remove from old list :todo
                        todoTaskList.Remove(t);
                        // The sort key joins the Y and X digits and parses them, giving row-major
                        // order: slot (1,2) gives 21, and (0,3) gives 30, so it sorts after (1,2)
                        // since X is only ever 0 or 1.
                        List<Task> sorted = todoTaskList.OrderBy(task => Int32.Parse(((Int32)task.ReferencePoint.Y).ToString() + ((Int32)task.ReferencePoint.X).ToString())).ToList();
                        // No task is excluded here, so every remaining task in the old column is
                        // packed back into consecutive slots from (0,0).
                        ReorganizeTasks_Leaving(sorted);
                        break;
                    case TaskState.InProgress://1
                        //remove from old list :working
                        workingTaskList.Remove(t);
                        List<Task> sorted1 = workingTaskList.OrderBy(task => Int32.Parse(((Int32)task.ReferencePoint.Y).ToString() + ((Int32)task.ReferencePoint.X).ToString())).ToList();
                        ReorganizeTasks_Leaving(sorted1);
                        break;
                    case TaskState.Completed://3
                        //remove from old list :complete
                        completedTaskList.Remove(t);
                        List<Task> sorted2 = completedTaskList.OrderBy(task => Int32.Parse(((Int32)task.ReferencePoint.Y).ToString() + ((Int32)task.ReferencePoint.X).ToString())).ToList();
                        ReorganizeTasks_Leaving(sorted2);
                        break;
                }

                //for new states
                if (newTaskState == TaskState.NotStarted)//0
                {
                    t.TasksState = TaskState.NotStarted;
                    if (todoTaskList.Count > 0)//all of the taks in the lists
                    {
                        // Finds the last occupied slot in row-major order and takes the one after
                        // it: if the last slot is (1,2) the new one is (0,3), and if it is (0,2)
                        // the new one is (1,2). An empty column starts at (0,0).
                        Point refLoc = todoTaskList.OrderBy(task => Int32.Parse(((Int32)task.ReferencePoint.Y).ToString() + ((Int32)task.ReferencePoint.X).ToString())).ToList()[todoTaskList.Count - 1].ReferencePoint;

                        if (refLoc.X == 1)
                        {
                            t.ReferencePoint = new Point(0, refLoc.Y + 1);
                        }
                        else
                        {
                            t.ReferencePoint = new Point(1, refLoc.Y);
                        }
                    }
                    else
                    {
                        t.ReferencePoint = new Point(0, 0);
                    }

                    // The task is added after its slot has been computed, so it is not counted
                    // among the occupied slots.
                    todoTaskList.Add(t);
                    
                }
                else if (newTaskState == TaskState.InProgress)//1
                {
                    if (workingTaskList.Count > 0)
                    {
                        // Unlike the to-do branch, this key does not cast to int; for whole-number
                        // slot values the double strings have the same digits, so the order is the
                        // same.
                        Point refLoc = workingTaskList.OrderBy(task => Int32.Parse(task.ReferencePoint.Y.ToString() + task.ReferencePoint.X.ToString())).ToList()[workingTaskList.Count - 1].ReferencePoint;

                        if (refLoc.X == 1)
                        {
                            t.ReferencePoint = new Point(0, refLoc.Y + 1);
                        }
                        else
                        {
                            t.ReferencePoint = new Point(1, refLoc.Y);
                        }
                    }
                    else
                    {
                        t.ReferencePoint = new Point(0, 0);
                    }
                    // The state changes only after the slot is chosen; the slot search uses the
                    // list alone, so this order has no effect on the slot chosen.
                    t.TasksState = TaskState.InProgress; //status changed from Not Started

                    workingTaskList.Add(t);
                }
                else if (newTaskState == TaskState.Completed)//3
                {
                    if (completedTaskList.Count > 0)
                    {
                        // Same next-slot rule as the to-do branch, applied to the completed list.
                        Point refLoc = completedTaskList.OrderBy(task => Int32.Parse(task.ReferencePoint.Y.ToString() + task.ReferencePoint.X.ToString())).ToList()[completedTaskList.Count - 1].ReferencePoint;

                        if (refLoc.X == 1)
                        {
                            t.ReferencePoint = new Point(0, refLoc.Y + 1);
                        }
                        else
                        {
                            t.ReferencePoint = new Point(1, refLoc.Y);
                        }
                    }
                    else
                    {
                        t.ReferencePoint = new Point(0, 0);
                    }
                    t.TasksState = TaskState.Completed;

                    completedTaskList.Add(t);
                   
                }
            }

            // Recolours by the task's new state, using fixed colours rather than mCanvasColors and
            // ignoring past-due status. It paints mStackPanel, which must already be set by a
            // header press, and every StackPanel child inside it, which is the header.
            LinearGradientBrush bigLGB;
            if (t.TasksState == TaskState.NotStarted)
            {
                bigLGB = new LinearGradientBrush();
                bigLGB.StartPoint = new Point(0.5, 0);
                bigLGB.EndPoint = new Point(0.5, 1);
                bigLGB.GradientStops.Add(new GradientStop(Colors.LightYellow, 0));
                bigLGB.GradientStops.Add(new GradientStop(Colors.LightYellow, 0.5));
                bigLGB.GradientStops.Add(new GradientStop(Color.FromRgb(255, 255, 128), 0.95));
                bigLGB.GradientStops.Add(new GradientStop(Colors.DarkSlateGray, 0.95001));
                bigLGB.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                mStackPanel.Background = bigLGB;

                LinearGradientBrush LGB = new LinearGradientBrush();
                LGB.StartPoint = new Point(0, 0);
                LGB.EndPoint = new Point(1, 1);
                LGB.GradientStops.Add(new GradientStop(Color.FromRgb(255, 255, 128), 0));
                LGB.GradientStops.Add(new GradientStop(Color.FromRgb(255, 255, 128), 1));

                // The header is the only StackPanel child of a card, so it gets the solid brush
                // while the description block keeps its transparent background.
                foreach (var mc in mStackPanel.Children)
                {
                    var uiElement = (UIElement)mc;
                    if (uiElement is StackPanel)
                    {
                        var mSP = uiElement as StackPanel;
                        mSP.Background = LGB;
                    }
                }
            }
            else if (t.TasksState == TaskState.InProgress)//1
            {
                // In-progress colouring; the body and header use the same two shades as the to-do
                // branch pattern.
                bigLGB = new LinearGradientBrush();
                bigLGB.StartPoint = new Point(0.5, 0);
                bigLGB.EndPoint = new Point(0.5, 1);
                bigLGB.GradientStops.Add(new GradientStop(Colors.CornflowerBlue, 0));
                bigLGB.GradientStops.Add(new GradientStop(Colors.CornflowerBlue, 0.5));
                bigLGB.GradientStops.Add(new GradientStop(Color.FromRgb(95, 141, 224), 0.95));
                bigLGB.GradientStops.Add(new GradientStop(Colors.DarkSlateGray, 0.95001));
                bigLGB.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                mStackPanel.Background = bigLGB;

                LinearGradientBrush LGB = new LinearGradientBrush();
                LGB.StartPoint = new Point(0, 0);
                LGB.EndPoint = new Point(1, 1);
                LGB.GradientStops.Add(new GradientStop(Color.FromRgb(95, 141, 224), 0));
                LGB.GradientStops.Add(new GradientStop(Color.FromRgb(95, 141, 224), 1));

                foreach (var mc in mStackPanel.Children)
                {
                    var uiElement = (UIElement)mc;
                    if (uiElement is StackPanel)
                    {
                        var mSP = uiElement as StackPanel;
                        mSP.Background = LGB;
                    }
                }
            }
            else if (t.TasksState == TaskState.Completed)//3
            {
                // Completed colouring, following the same body/header pattern as the other two
                // states.
                bigLGB = new LinearGradientBrush();
                bigLGB.StartPoint = new Point(0.5, 0);
                bigLGB.EndPoint = new Point(0.5, 1);
                bigLGB.GradientStops.Add(new GradientStop(Colors.LightGreen, 0));
                bigLGB.GradientStops.Add(new GradientStop(Colors.LightGreen, 0.5));
                bigLGB.GradientStops.Add(new GradientStop(Color.FromRgb(128, 212, 128), 0.95));
                bigLGB.GradientStops.Add(new GradientStop(Colors.DarkSlateGray, 0.95001));
                bigLGB.GradientStops.Add(new GradientStop(Colors.Transparent, 1));
                mStackPanel.Background = bigLGB;

                LinearGradientBrush LGB = new LinearGradientBrush();
                LGB.StartPoint = new Point(0, 0);
                LGB.EndPoint = new Point(1, 1);
                LGB.GradientStops.Add(new GradientStop(Color.FromRgb(128, 212, 128), 0));
                LGB.GradientStops.Add(new GradientStop(Color.FromRgb(128, 212, 128), 1));

                foreach (var mc in mStackPanel.Children)
                {
                    var uiElement = (UIElement)mc;
                    if (uiElement is StackPanel)
                    {
                        var mSP = uiElement as StackPanel;
                        mSP.Background = LGB;
                    }
                }
            }
        }

        /// <summary>
        /// Takes a list sorted in row-major order and packs its slots: the first task goes to
        /// (0,0), and each later task goes to the right of its predecessor, or to column 0 of the
        /// next row if the predecessor is in column 1. Only tasks whose slot changes are snapped
        /// into place. The optional t, the dragged task, is never reassigned, and the following
        /// tasks chain on from whatever slot t holds.
        /// </summary>
        private void ReorganizeTasks_Leaving(List<Task> sorted, Task t = null)
        {
            if (sorted != null && sorted.Count > 0)
            {
                // Pins the first task to (0,0) unless it is already there or is the dragged task.
                if (sorted[0].ReferencePoint.X != 0 || sorted[0].ReferencePoint.Y != 0)
                {
                    if (sorted[0] != t)
                    {
                        sorted[0].ReferencePoint = new Point(0, 0);
                        AnimationFire(sorted[0]);
                    }
                }

                // currentTask always advances, including onto the skipped dragged task, so the
                // next task is placed relative to the dragged task's slot. Example: slots
                // (0,0),(0,1) become (0,0),(1,0).
                Task currentTask = sorted[0];//top left
                for (int i = 1; i < sorted.Count; i++)
                {
                    Task nextInLine = sorted[i];

                    if (currentTask.ReferencePoint.X == 0)
                    {
                        // A predecessor in the left column means the next task belongs in the
                        // right column of the same row; it is moved only if it is not already
                        // there.
                        if (nextInLine.ReferencePoint.X != 1 || nextInLine.ReferencePoint.Y != currentTask.ReferencePoint.Y)
                        {
                            if (nextInLine != t)
                            {
                                nextInLine.ReferencePoint = new Point(1, currentTask.ReferencePoint.Y);
                                AnimationFire(nextInLine);
                            }
                        }
                    }
                    else if (currentTask.ReferencePoint.X == 1)
                    {
                        // A predecessor in the right column means the next task belongs at the
                        // start of the following row.
                        if (nextInLine.ReferencePoint.X != 0 || nextInLine.ReferencePoint.Y != currentTask.ReferencePoint.Y + 1)
                        {
                            //if t is null or t != nextInLine
                            if (nextInLine != t)
                            {
                                nextInLine.ReferencePoint = new Point(0, currentTask.ReferencePoint.Y + 1);
                                AnimationFire(nextInLine);
                            }
                        }
                    }
                    currentTask = nextInLine;
                }
            }
        }

        /// <summary>
        /// Starts a drag: records the pointer position, stores the header's parent card in
        /// mStackPanel, and lifts that card above the others so it draws on top while it moves.
        /// </summary>
        private void tempStack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            mMouseDown = true;
            StackPanel tempStackPanel = sender as StackPanel;
            // The sender is the header, so its Parent is the card that carries the Tag and gets
            // moved.
            mStackPanel = tempStackPanel.Parent as StackPanel;
            mPoint.X = e.GetPosition(agileGPGrid).X;
            mPoint.Y = e.GetPosition(agileGPGrid).Y;

            mStackPanel.SetValue(Grid.ZIndexProperty, 9999);
            Panel.SetZIndex(mStackPanel, 9999);
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// While a drag is active, moves the card by the pointer's movement since the last event,
        /// switches the task's column if the pointer crossed a boundary, and then reorders the
        /// cards in that column.
        /// </summary>
        private void tempStack_MouseMove(object sender, MouseEventArgs e)
        {
            if (mMouseDown)
            {
                double mouseX = e.GetPosition(agileGPGrid).X;
                double mouseY = e.GetPosition(agileGPGrid).Y;
                Task mTask = mStackPanel.Tag as Task;
                //adjust the X location
                if (mPoint.X > mouseX)
                {
                    Canvas.SetLeft(mStackPanel, mTask.XLoc - (mPoint.X - mouseX));
                    mTask.XLoc = mTask.XLoc - (mPoint.X - mouseX);
                    mPoint.X = mouseX;
                }
                else
                {
                    Canvas.SetLeft(mStackPanel, mTask.XLoc + (mouseX - mPoint.X));
                    mTask.XLoc = mTask.XLoc + (mouseX - mPoint.X);
                    mPoint.X = mouseX;
                }

                //adjust the Y location
                if (mPoint.Y > mouseY)
                {
                    Canvas.SetTop(mStackPanel, mTask.yLoc - (mPoint.Y - mouseY));
                    mTask.yLoc = mTask.yLoc - (mPoint.Y - mouseY);
                    mPoint.Y = mouseY;
                }
                else
                {
                    Canvas.SetTop(mStackPanel, mTask.yLoc + (mouseY - mPoint.Y));
                    mTask.yLoc = mTask.yLoc + (mouseY - mPoint.Y);
                    mPoint.Y = mouseY;
                }

                //calculate the position (State) by mouse X,Y values
                
                if ((mPoint.X >= 0 && mPoint.X <= AgileTask.todoEnd || mPoint.X < 0) && mTask.TasksState != TaskState.NotStarted)
                {
                    ChangeTaskByState(mTask, TaskState.NotStarted);//0
                }
                else if ((mPoint.X > AgileTask.todoEnd && mPoint.X <= AgileTask.workingEnd) && mTask.TasksState != TaskState.InProgress)
                {
                    ChangeTaskByState(mTask, TaskState.InProgress);//1
                }
                else if (mPoint.X > AgileTask.workingEnd && mTask.TasksState != TaskState.Completed)
                {
                    ChangeTaskByState(mTask, TaskState.Completed);//3
                }
                
                // Runs on every move, even without a column change, so hovering over another card
                // in the same column rearranges the cards.
                ShuffleTasks(mTask, mouseX, mouseY);
            }
        }

        /// <summary>
        /// In the dragged task's column, finds the first card under the pointer;
        /// ChangeReferencePoints swaps or pushes it, and ChangeAllReferencePoints shifts the rest,
        /// after which the search stops. Whether or not a card was hit, the column is then
        /// re-sorted, packed with the dragged task left in place, and the list is replaced by the
        /// sorted copy, so list order follows slot order afterward.
        /// </summary>
        private void ShuffleTasks(Task movingTask, double mouseX, double mouseY)
        {
            bool moveRight = false;
            bool moveLeft = false;
            switch (movingTask.TasksState)
            {
                case TaskState.NotStarted://0
                    foreach (Task referenceTask in todoTaskList)
                    {
                        // moveRight and moveLeft are shared across the loop; once either is set,
                        // the loop breaks, so at most one card is used as the reference.
                        ChangeReferencePoints(referenceTask, movingTask, ref moveRight, ref moveLeft, mouseX, mouseY);
                        if ((moveLeft || moveRight))
                        {
                            ChangeAllReferencePoints(todoTaskList, moveLeft, moveRight, referenceTask, movingTask);
                            break;
                        }
                    }
                    List<Task> sorted = todoTaskList.OrderBy(task => Int32.Parse(((Int32)task.ReferencePoint.Y).ToString() + ((Int32)task.ReferencePoint.X).ToString())).ToList();
                    ReorganizeTasks_Leaving(sorted, movingTask);
                    // The list is replaced only after the foreach has ended, so the list being
                    // enumerated is not changed during the loop.
                    todoTaskList = sorted;
                    break;
                case TaskState.InProgress://1
                    foreach (Task referenceTask in workingTaskList)
                    {
                        ChangeReferencePoints(referenceTask, movingTask, ref moveRight, ref moveLeft, mouseX, mouseY);
                        if ((moveLeft || moveRight))
                        {
                            ChangeAllReferencePoints(workingTaskList, moveLeft, moveRight, referenceTask, movingTask);
                            break;
                        }
                    }
                    List<Task> sorted1 = workingTaskList.OrderBy(task => Int32.Parse(((Int32)task.ReferencePoint.Y).ToString() + ((Int32)task.ReferencePoint.X).ToString())).ToList();
                    ReorganizeTasks_Leaving(sorted1, movingTask);
                    workingTaskList = sorted1;
                    break;
                case TaskState.Completed://3
                    foreach (Task referenceTask in completedTaskList)
                    {
                        ChangeReferencePoints(referenceTask, movingTask, ref moveRight, ref moveLeft, mouseX, mouseY);
                        if ((moveLeft || moveRight))
                        {
                            ChangeAllReferencePoints(completedTaskList, moveLeft, moveRight, referenceTask, movingTask);
                            break;
                        }
                    }
                    List<Task> sorted2 = completedTaskList.OrderBy(task => Int32.Parse(((Int32)task.ReferencePoint.Y).ToString() + ((Int32)task.ReferencePoint.X).ToString())).ToList();
                    ReorganizeTasks_Leaving(sorted2, movingTask);
                    completedTaskList = sorted2;
                    break;
            }
        }

        /// <summary>
        /// Acts only when the pointer lies inside t's card, between XLoc and XLoc + taskWidth and
        /// between yLoc and yLoc + taskHeight. If the dragged task is in an earlier row, or in the
        /// same row in the other column, the two swap slots (moveLeft). Otherwise the dragged task
        /// takes t's slot and t moves one slot forward (moveRight). Example: dragged task at (0,2)
        /// over t at (1,0) gives the dragged task (1,0) and t (0,1).
        /// </summary>
        private void ChangeReferencePoints(Task t, Task movingTask, ref bool moveRight, ref bool moveLeft, double mouseX, double mouseY)
        {
            if (t != movingTask)
            {
                if (mouseX <= t.XLoc + mAgileTask.taskWidth && mouseX >= t.XLoc && mouseY <= t.yLoc + mAgileTask.taskHeight && mouseY >= t.yLoc)
                {
                    if (movingTask.ReferencePoint.Y < t.ReferencePoint.Y || (movingTask.ReferencePoint.Y == t.ReferencePoint.Y && movingTask.ReferencePoint.X != t.ReferencePoint.X))
                    {//this is the moveLeft
                        double tmpX = movingTask.ReferencePoint.X;
                        double tmpY = movingTask.ReferencePoint.Y;
                        movingTask.ReferencePoint = new Point(t.ReferencePoint.X, t.ReferencePoint.Y);
                        t.ReferencePoint = new Point(tmpX, tmpY);
                        moveLeft = true;
                        // Only t snaps to its new slot; the dragged card keeps following the
                        // pointer, since only its ReferencePoint changed.
                        AnimationFire(t);
                    }
                    else
                    {//this is the moveRight
                        // One slot forward in row-major order: (1,y) becomes (0,y+1), and (0,y)
                        // becomes (1,y).
                        movingTask.ReferencePoint = new Point(t.ReferencePoint.X, t.ReferencePoint.Y);
                        if (t.ReferencePoint.X == 1)
                        {
                            t.ReferencePoint = new Point(0, t.ReferencePoint.Y + 1);
                        }
                        else
                        {
                            t.ReferencePoint = new Point(1, t.ReferencePoint.Y);
                        }
                        moveRight = true;
                        AnimationFire(t);
                    }
                }
            }
        }

        /// <summary>
        /// For every other task in m's column, applies ChangeOtherReferencePointsFire to push it
        /// out of m's way.
        /// </summary>
        private void ChangeOtherReferencePoints(Task m)
        {
            switch (m.TasksState)
            {
                case TaskState.NotStarted://0
                    foreach (Task referenceTask in todoTaskList)
                    {
                        if (referenceTask != m)
                        {
                            ChangeOtherReferencePointsFire(referenceTask, m);
                        }
                    }
                    break;
                case TaskState.InProgress://1
                    foreach (Task referenceTask in workingTaskList)
                    {
                        if (referenceTask != m)
                        {
                            ChangeOtherReferencePointsFire(referenceTask, m);
                        }
                    }
                    break;
                case TaskState.Completed://3
                    foreach (Task referenceTask in completedTaskList)
                    {
                        if (referenceTask != m)
                        {
                            ChangeOtherReferencePointsFire(referenceTask, m);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves t one slot forward if it holds m's slot, is in the right column of m's row, or is
        /// in any later row; anything earlier stays put. Example with m at (0,1): t at (0,1) goes
        /// to (1,1), t at (1,1) goes to (0,2), and t at (0,3) goes to (1,3).
        /// </summary>
        private void ChangeOtherReferencePointsFire(Task t, Task m)
        {
            if (t.ReferencePoint.X == m.ReferencePoint.X && t.ReferencePoint.Y == m.ReferencePoint.Y)
            {
                if (t.ReferencePoint.X == 0)
                {
                    t.ReferencePoint = new Point(1, t.ReferencePoint.Y);
                    AnimationFire(t);
                }
                else
                {
                    t.ReferencePoint = new Point(0, t.ReferencePoint.Y + 1);
                    AnimationFire(t);
                }
            }
            else if (t.ReferencePoint.X == 1 && t.ReferencePoint.Y == m.ReferencePoint.Y)
            {
                t.ReferencePoint = new Point(0, t.ReferencePoint.Y + 1);
                AnimationFire(t);
            }
            else if (t.ReferencePoint.Y > m.ReferencePoint.Y)
            {
                if (t.ReferencePoint.X == 0)
                {
                    t.ReferencePoint = new Point(1, t.ReferencePoint.Y);
                    AnimationFire(t);
                }
                else
                {
                    t.ReferencePoint = new Point(0, t.ReferencePoint.Y + 1);
                    AnimationFire(t);
                }
            }
        }

        /// <summary>
        /// Shifts the other tasks after a hit. referenceTask's slot has already been changed by
        /// ChangeReferencePoints, so all comparisons use its new slot. With moveRight, tasks in
        /// later rows or on the same slot move one slot forward. With moveLeft, tasks in earlier
        /// rows or on the same slot move one slot back. ShuffleTasks packs the column afterward.
        /// </summary>
        private void ChangeAllReferencePoints(List<Task> tasks, bool moveLeft, bool moveRight, Task referenceTask, Task movingTask)
        {
            foreach (Task compareTask in tasks)
            {
                if (compareTask != referenceTask && compareTask != movingTask)
                {
                    if (moveRight && ((compareTask.ReferencePoint.Y > referenceTask.ReferencePoint.Y) || (compareTask.ReferencePoint.Y == referenceTask.ReferencePoint.Y && compareTask.ReferencePoint.X == referenceTask.ReferencePoint.X)))
                    {
                        if (compareTask.ReferencePoint.X == 1)
                        {
                            compareTask.ReferencePoint = new Point(0, compareTask.ReferencePoint.Y + 1);
                        }
                        else
                        {
                            compareTask.ReferencePoint = new Point(1, compareTask.ReferencePoint.Y);
                        }
                        AnimationFire(compareTask);
                    }
                    else if (moveLeft && ((compareTask.ReferencePoint.Y < referenceTask.ReferencePoint.Y) || (compareTask.ReferencePoint.Y == referenceTask.ReferencePoint.Y && compareTask.ReferencePoint.X == referenceTask.ReferencePoint.X)))
                    {
                        // One slot back: (1,y) becomes (0,y), and (0,y) becomes (1,y-1) when y >
                        // 0. A task at (0,0) keeps its slot but is still snapped.
                        if (compareTask.ReferencePoint.X == 1)
                        {
                            compareTask.ReferencePoint = new Point(0, compareTask.ReferencePoint.Y);
                        }
                        else if (compareTask.ReferencePoint.Y > 0)
                        {
                            compareTask.ReferencePoint = new Point(1, compareTask.ReferencePoint.Y - 1);
                        }
                        AnimationFire(compareTask);
                    }
                }
            }
        }

        /// <summary>
        /// Snaps every task in the moving task's column, except the moving task itself, to the
        /// position of its current slot.
        /// </summary>
        private void AnimiateShuffle(Task movingTask)
        {
            switch (movingTask.TasksState)
            {
                case TaskState.NotStarted://0
                    foreach (Task referenceTask in todoTaskList)
                    {
                        if (referenceTask != movingTask)
                        {
                            AnimationFire(referenceTask);
                        }
                    }
                    break;
                case TaskState.InProgress://1
                    foreach (Task referenceTask in workingTaskList)
                    {
                        if (referenceTask != movingTask)
                        {
                            AnimationFire(referenceTask);
                        }
                    }
                    break;
                case TaskState.Completed://3
                    foreach (Task referenceTask in completedTaskList)
                    {
                        if (referenceTask != movingTask)
                        {
                            AnimationFire(referenceTask);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Places a card at its slot with no animation: x = column start + X × taskWidth + a gap (3
        /// for the left column, 7 for the right), and y = 30 + Y × taskHeight. Example: taskWidth
        /// 120, taskHeight 100, completed slot (1,2) gives x = completedStart + 127, y = 230. Needs
        /// TaskStackPanel, set when cards are drawn; tasks in other states are not moved.
        /// </summary>
        private void AnimationFire(Task t)
        {
            switch(t.TasksState)
            {
                case TaskState.NotStarted://0
                    // The to-do column starts at x 0. The right-column gap here is 7, while
                    // initCoordsForXY uses 6, so a snapped card sits one unit further right than
                    // it did at first layout.
                    t.XLoc = t.ReferencePoint.X * mAgileTask.taskWidth + (t.ReferencePoint.X == 1 ? 7 : 3);
                    t.yLoc = t.ReferencePoint.Y * mAgileTask.taskHeight + 30;
                    Canvas.SetTop(t.TaskStackPanel, t.yLoc);
                    Canvas.SetLeft(t.TaskStackPanel, t.XLoc);
                    break;
                case TaskState.InProgress://1
                    t.XLoc = AgileTask.workingStart + (t.ReferencePoint.X * mAgileTask.taskWidth) + (t.ReferencePoint.X == 1 ? 7 : 3); 
                    t.yLoc = t.ReferencePoint.Y * mAgileTask.taskHeight + 30;
                    Canvas.SetTop(t.TaskStackPanel, t.yLoc);
                    Canvas.SetLeft(t.TaskStackPanel, t.XLoc);
                    break;
                case TaskState.Completed://3
                    t.XLoc = AgileTask.completedStart + (t.ReferencePoint.X * mAgileTask.taskWidth) + (t.ReferencePoint.X == 1 ? 7 : 3);
                    t.yLoc = t.ReferencePoint.Y * mAgileTask.taskHeight + 30;
                    Canvas.SetTop(t.TaskStackPanel, t.yLoc);
                    Canvas.SetLeft(t.TaskStackPanel, t.XLoc);
                    break;
            }
        }

        private void da1_Completed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Keeps the hand cursor while a drag continues over the board's background, not just over
        /// the card.
        /// </summary>
        private void agileGPGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (mMouseDown)
            {
                this.Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Moves the last pressed card into the grid the pointer has entered and sets its task to
        /// NotStarted. The three lists and the slot are not updated. mStackPanel is not reset on
        /// release, so this depends only on whether some card has been pressed, not on whether a
        /// drag is still going on.
        /// </summary>
        private void todoGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (mStackPanel != null)
            {
                Grid parentGrid = mStackPanel.Parent as Grid;
                
                Grid tempGrid = sender as Grid;
                if (parentGrid != tempGrid)
                {
                    // The card is taken out of its current grid before being added to the new one,
                    // because an element can have only one parent panel.
                    parentGrid.Children.Remove(mStackPanel);
                    Task t = mStackPanel.Tag as Task;
                    t.TasksState = TaskState.NotStarted;
                    tempGrid.Children.Add(mStackPanel);
                }
            }
        }

        private void workingGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (mStackPanel != null)
            {
                Grid parentGrid = mStackPanel.Parent as Grid;
                
                Grid tempGrid = sender as Grid;
                if (parentGrid != tempGrid)
                {
                    parentGrid.Children.Remove(mStackPanel);
                    Task t = mStackPanel.Tag as Task;
                    t.TasksState = TaskState.InProgress;
                    tempGrid.Children.Add(mStackPanel);
                }
            }
        }

        private void completedGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (mStackPanel != null)
            {
                Grid parentGrid = mStackPanel.Parent as Grid;
                
                Grid tempGrid = sender as Grid;
                if (parentGrid != tempGrid)
                {
                    parentGrid.Children.Remove(mStackPanel);
                    //switch the task to complete
                    Task t = mStackPanel.Tag as Task;
                    t.TasksState = TaskState.Completed;

                    tempGrid.Children.Add(mStackPanel);
                }
            }
        }
        #endregion

        #region Event Fire Methods

        /// <summary>
        /// Forwards the menu item's Tag, the task the card was built for, as the sender of
        /// mAssociate; nothing happens when no handler is attached.
        /// </summary>
        private void miAssociate_Click(object sender, RoutedEventArgs e)
        {
            if (mAssociate != null)
            {
                MenuItem mi = sender as MenuItem;
                mAssociate(mi.Tag, e);
            }
        }

        /// <summary>
        /// Same forwarding for the description item, through mDescription.
        /// </summary>
        private void miShowDescription_Click(object sender, RoutedEventArgs e)
        {
            if (mDescription != null)
            {
                MenuItem mi = (sender as MenuItem);
                mDescription(mi.Tag, e);
            }
        }

        /// <summary>
        /// Same forwarding for the assign item, through mAssignTo.
        /// </summary>
        private void miAssignTo_Click(object sender, RoutedEventArgs e)
        {
            if (mAssignTo != null)
            {

                MenuItem mi = (sender as MenuItem);
                mAssignTo(mi.Tag, e);
            }
        }

        /// <summary>
        /// Raised on any mouse button press on a header; a left press also starts a drag through
        /// tempStack_MouseLeftButtonDown.
        /// </summary>
        private void curvedRect_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (mMouseDownEvent != null)
            {
                // The task is on the card, the header's parent.
                StackPanel sp = sender as StackPanel;
                mMouseDownEvent((sp.Parent as StackPanel).Tag, e);
            }
        }
        #endregion

        #region Location Methods
        /// <summary>
        /// Gives the task at list index i the slot (i % 2, i / 2), filling rows left to right:
        /// index 0 gets (0,0), 1 gets (1,0), 2 gets (0,1), and 5 gets (1,2). Point is a value type,
        /// so the reused refLocs is copied into each task and later changes do not affect earlier
        /// tasks.
        /// </summary>
        private void changeRefLocs(List<Task> taskList)
        {
            Point refLocs = new Point();

            for (int i = 0; i < taskList.Count; i++)
            {//this is the index for each list
                int x, y;

                if (i % 2 == 0)
                {
                    x = 0;
                    y = i / 2;
                }
                else
                {
                    x = 1;
                    y = (i - 1) / 2;
                }
                refLocs.X = x;
                refLocs.Y = y;
                taskList[i].ReferencePoint = refLocs;
            }
        }

        /// <summary>
        /// Computes slots and pixel positions for each non-empty column, using that column's state
        /// to pick its x offset. It must run before drawing.
        /// </summary>
        private void initRefLocs()
        {
            if (todoTaskList.Count > 0)
            {
                changeRefLocs(todoTaskList);
                initCoordsForXY(todoTaskList, TaskState.NotStarted);
            }
            if (workingTaskList.Count > 0)
            {
                changeRefLocs(workingTaskList);
                initCoordsForXY(workingTaskList, TaskState.InProgress);
            }
            if (completedTaskList.Count > 0)
            {
                changeRefLocs(completedTaskList);
                initCoordsForXY(completedTaskList, TaskState.Completed);
            }
        }

        /// <summary>
        /// Converts slots to initial pixel positions: x = column start (0 for to-do, workingStart,
        /// or completedStart) + X × taskWidth + 3 for the left column or 6 for the right; y = 30 +
        /// Y × taskHeight. Example: taskWidth 120, taskHeight 100, to-do slot (1,2) gives x 126, y
        /// 230.
        /// </summary>
        private void initCoordsForXY(List<Task> taskList, TaskState ts)
        {
            double adjustX;
            double adjustY = 30d;
            if (ts == TaskState.InProgress)
            {
                adjustX = AgileTask.workingStart;
            }
            else if (ts == TaskState.Completed)
            {
                adjustX = AgileTask.completedStart;
            }
            else
            {
                adjustX = 0;
            }
            foreach (Task t in taskList)
            {
                // X is only 0 or 1, so X % 2 picks the left gap (3) or the right gap (6).
                t.XLoc = adjustX + (t.ReferencePoint.X * mAgileTask.taskWidth) + (t.ReferencePoint.X % 2 == 0 ? 3 : 6);
                t.yLoc = adjustY + (t.ReferencePoint.Y * mAgileTask.taskHeight);
            }
        }
        #endregion
    }
}
