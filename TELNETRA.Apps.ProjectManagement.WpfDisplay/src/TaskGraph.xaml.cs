/*
 * A WPF user control that shows the current project's tasks three ways at once: a tree of
 * top-level tasks, a flat list of rows, and either a week-by-week Gantt chart or an agile board.
 * mTreeViewList holds the top-level tasks. mListViewList holds the flat rows, with each task
 * followed by the dependents shown under it. The handlers edit the model in
 * ProjectInfo.Instance.CurrentProject.Tasks and bring both collections into line. They then
 * redraw: setBoundaries runs before layoutForm in Gantt mode, and drawAgileTasks runs otherwise.
 * Many handlers also raise CommonEvents.ModifiedProject. The date helpers move dates onto
 * CanvasDraw.WorkDays and keep dependent tasks inside their parent's dates.
 */
#pragma warning disable 1591

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TELNETRA.ZENDELIA.Model.Management;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay {
    
    
    /// <summary>
    /// TaskGraph
    /// </summary>
    public partial class TaskGraph : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector, global::System.Windows.Markup.IStyleConnector {
        /// <summary>
        /// Shared singleton; its CurrentProject.Tasks holds only top-level tasks, and dependents
        /// live in their parent's DependentTasks.
        /// </summary>
        private ProjectInfo mProjectInfo;
        /// <summary>
        /// Set as Owner on every modal dialog, so each dialog opens centred on this window.
        /// </summary>
        private System.Windows.Window mOwner;
        /// <summary>
        /// Data context of tvTaskList; receives only tasks whose IsDependent is false, and
        /// setBoundaries seeds its dates from element 0.
        /// </summary>
        private ObservableCollection<Task> mTreeViewList = new ObservableCollection<Task>();
        /// <summary>
        /// Data context of lvTasks, so an index here is a row index in the list view; IndexOf on it
        /// drives the list's selection from the tree and the graphics.
        /// </summary>
        private ObservableCollection<Task> mListViewList = new ObservableCollection<Task>();
        /// <summary>
        /// Span of all task dates, written by setBoundaries and read by layoutForm to pick the
        /// first and last week columns.
        /// </summary>
        private BoundaryTime mBoundaryTime = new BoundaryTime();
        /// <summary>
        /// True draws the Gantt weeks, false the agile board; only btnToggleView_Click changes it,
        /// so a new control always starts in Gantt mode.
        /// </summary>
        private bool isGantt = true;
        /// <summary>
        /// Supplies the card sizes used to place new tasks on the agile board, and
        /// DesiredTaskViewHeight; the same instance is handed to every AgileTasks.
        /// </summary>
        private AgileTask mAgileTask = new AgileTask();

        /// <summary>
        /// Fills both task collections from the current project and draws the first view; the
        /// controls become read-only for read-only personnel.
        /// </summary>
        public TaskGraph(Window owner) {
            InitializeComponent();
            // WorkDays is shared through the CanvasDraw type, so it is filled only when empty and
            // earlier settings survive new instances. The date helpers treat WorkDays[0] as the
            // week's first work day and the last entry as its last, so the list has to stay in
            // ascending day order.
            if (CanvasDraw.WorkDays.Count == 0) {
                CanvasDraw.WorkDays.Add(DayOfWeek.Monday);
                CanvasDraw.WorkDays.Add(DayOfWeek.Tuesday);
                CanvasDraw.WorkDays.Add(DayOfWeek.Wednesday);
                CanvasDraw.WorkDays.Add(DayOfWeek.Thursday);
                CanvasDraw.WorkDays.Add(DayOfWeek.Friday);
            }
            mOwner = owner;
            mProjectInfo = ProjectInfo.Instance;
            // numChildren adds each top-level task and then all of its descendants, depth first,
            // so the list starts with every row shown.
            foreach (Task task in mProjectInfo.CurrentProject.Tasks) {
                if (!task.IsDependent) {
                    mTreeViewList.Add(task);
                    numChildren(task);
                }
            }
            tvTaskList.DataContext = mTreeViewList;
            lvTasks.DataContext = mListViewList;
            // Nothing is drawn for an empty project. isGantt is still true at this point, so only
            // the Gantt branch can run here.
            if (mTreeViewList.Count > 0) {
                if (isGantt) {
                    setBoundaries();
                    layoutForm();
                } else {
                    drawAgileTasks(mProjectInfo);
                }
            }
            // A null LoggedInPersonnel leaves the controls editable; only the ReadOnly permission
            // disables them.
            if (mProjectInfo.LoggedInPersonnel != null && mProjectInfo.LoggedInPersonnel.Permissions == PersonnelPermission.ReadOnly) {
                lvTasks.IsEnabled = false;
                tvTaskList.IsEnabled = false;
                contentGrid.IsEnabled = false;
            }
        }

        /// <summary>
        /// Setting Handled to true drops the typed text. The text passes only if each character is
        /// a digit by char.IsNumber or a '.'. The check looks at each input chunk alone, not at the
        /// whole text box value.
        /// </summary>
        private void tbNumeric_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            e.Handled = !e.Text.ToCharArray().All(ch => char.IsNumber(ch) || ch == '.');
        }

        /// <summary>
        /// The graphics raise this with the Task as sender. If the task has no row, for example
        /// because it is collapsed, IndexOf gives -1 and the list selection is cleared.
        /// </summary>
        public void MouseDownGraphic(object sender, MouseButtonEventArgs e) {
            lvTasks.SelectedIndex = mListViewList.IndexOf(sender as Task);
        }

        /// <summary>
        /// sender is the Task itself, passed along by the GanttChart and AgileTasks events wired in
        /// layoutForm and drawAgileTasks.
        /// </summary>
        private void AssignFromGraphic(object sender, RoutedEventArgs e) {
            AssignTaskTo assignWindow = new AssignTaskTo(sender as Task);
            assignWindow.Owner = mOwner;
            assignWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            assignWindow.ShowDialog();
        }

        /// <summary>
        /// Each row's button carries its Task in Tag.
        /// </summary>
        private void btnAssign_Click(object sender, RoutedEventArgs e) {
            Button button = e.Source as Button;
            AssignTaskTo assignWindow = new AssignTaskTo(button.Tag as Task);
            assignWindow.Owner = mOwner;
            assignWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            assignWindow.ShowDialog();
        }

        /// <summary>
        /// Show returns at once, so the metrics view stays open alongside this window and nothing
        /// is redrawn afterwards.
        /// </summary>
        private void AssociateFromGraphic(object sender, RoutedEventArgs e) {
            Task task = sender as Task;
            AssociatedMetricsView metricsView = new AssociatedMetricsView(task.SourceAssociated, task.AssociatedMetrics);
            metricsView.Show();
        }

        private void btnAssociatedSource_Click(object sender, RoutedEventArgs e) {
            Button button = e.Source as Button;
            Task task = button.Tag as Task;
            AssociatedMetricsView metricsView = new AssociatedMetricsView(task.SourceAssociated, task.AssociatedMetrics);
            metricsView.Show();
        }

        /// <summary>
        /// The ClosingDescription handler and the check after ShowDialog can both redraw the agile
        /// board. The Gantt chart is not redrawn on this path.
        /// </summary>
        private void DescriptionFromGraphic(object sender, RoutedEventArgs e) {
            TaskDescription description = new TaskDescription(sender as Task);
            description.ClosingDescription += td_ClosingDescription;
            description.Owner = mOwner;
            description.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            description.ShowDialog();
            if (!isGantt) {
                drawAgileTasks(mProjectInfo);
            }
        }

        /// <summary>
        /// Raised by TaskDescription; it refreshes the agile cards so edited text shows, and leaves
        /// the Gantt chart alone.
        /// </summary>
        private void td_ClosingDescription(object sender, RoutedEventArgs e) {
            if (!isGantt) {
                drawAgileTasks(mProjectInfo);
            }
        }

        private void btnDisplayDescription_Click(object sender, RoutedEventArgs e) {
            Button button = e.Source as Button;
            TaskDescription description = new TaskDescription(button.Tag as Task);
            description.ClosingDescription += td_ClosingDescription;
            description.Owner = mOwner;
            description.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            description.ShowDialog();
            if (!isGantt) {
                drawAgileTasks(mProjectInfo);
            }
        }

        /// <summary>
        /// The settings dialog may change HoursPerDay or WorkDays, so end dates are worked out
        /// again once it closes. The day count is the hours divided by HoursPerDay, rounded up: 20
        /// hours at 8 per day gives 2 + 1 = 3. Only rows in mListViewList are updated, and
        /// SetExpectedEndDate can only move an end date later.
        /// </summary>
        public void btnTaskSettings_Click(object sender, RoutedEventArgs e) {
            TaskSettings settings = new TaskSettings();
            settings.Owner = mOwner;
            settings.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            settings.ShowDialog();
            foreach (Task task in mListViewList) {
                int daysEffort = (int)(task.Hours / CanvasDraw.HoursPerDay) + (task.Hours % CanvasDraw.HoursPerDay > 0d ? 1 : 0);
                SetExpectedEndDate(task, daysEffort);
            }
            if (mTreeViewList.Count > 0) {
                if (isGantt) {
                    setBoundaries();
                    layoutForm();
                } else {
                    drawAgileTasks(mProjectInfo);
                }
            }
            // ModifiedProject is null when nothing has subscribed, so it is checked before the
            // call.
            CommonEvents events = CommonEvents.Instance;
            if (events.ModifiedProject != null) {
                events.ModifiedProject();
            }
        }

        /// <summary>
        /// Moves StartDate forward to a work day and then sets ExpectedCompletionDate equal to it.
        /// With Monday to Friday: a Sunday start gets offset 1 and becomes Monday. A Saturday start
        /// gets offset 0, because Saturday is not before Friday, and the loop walks it to Monday.
        /// </summary>
        private void SetCorrectStartDate(Task task) {
            if (!CanvasDraw.WorkDays.Contains(task.StartDate.DayOfWeek)) {
                int offset = 0;
                // offset is the number of days to the next work day in the same week. Otherwise
                // the loop below walks forward to the first work day.
                if (task.StartDate.DayOfWeek < CanvasDraw.WorkDays[CanvasDraw.WorkDays.Count - 1]) {
                    foreach (DayOfWeek day in CanvasDraw.WorkDays) {
                        if (day > task.StartDate.DayOfWeek) {
                            offset = day - task.StartDate.DayOfWeek;
                            break;
                        }
                    }
                }
                if (offset > 0) {
                    task.StartDate = task.StartDate.AddDays(offset);
                } else {
                    // This needs at least one entry in WorkDays, or the loop never ends.
                    while (task.StartDate.DayOfWeek != CanvasDraw.WorkDays[0]) {
                        task.StartDate = task.StartDate.AddDays(1d);
                    }
                }
            }
            task.ExpectedCompletionDate = task.StartDate;
        }

        /// <summary>
        /// Adds a top-level task that starts on a work day. The task is placed in the next free
        /// slot on the agile board's two-column layout, then the view is redrawn. The name uses the
        /// count before the add, so a project with 3 tasks gets "Task 3".
        /// </summary>
        public void btnAddTask_Click(object sender, RoutedEventArgs e) {
            Task newTask = new Task();
            SetCorrectStartDate(newTask);
            newTask.IsDrawn = true;
            newTask.Name = "Task " + mProjectInfo.CurrentProject.Tasks.Count();
            int todoCount = 0;
            double xLoc = 0d;
            double yLoc = 0d;
            foreach (Task task in mProjectInfo.CurrentProject.Tasks) {
                if (task.TasksState == TaskState.ToDo) {
                    countTodoTasks(ref todoCount, task);
                }
            }
            // Slots fill left, right, left and so on. An even count n goes to the left column at
            // row n/2. An odd count goes to the right column at row (n-1)/2. For example, 5 gives
            // column 1, row 2 and yLoc = 2 * taskHeight + 30.
            if (todoCount % 2 == 0) {
                xLoc = 0d;
                todoCount /= 2;
                yLoc = mAgileTask.taskHeight * todoCount + 30d;
                newTask.ReferencePoint = new Point(0d, todoCount);
            } else {
                xLoc = mAgileTask.taskWidth + 2d;
                todoCount = (todoCount - 1) / 2;
                yLoc = todoCount * mAgileTask.taskHeight + 30d;
                newTask.ReferencePoint = new Point(1d, todoCount);
            }
            newTask.XLoc = xLoc;
            newTask.yLoc = yLoc;
            // The new task goes into the model and at the end of the flat rows. The loop that
            // follows adds it to the tree, since it is the only top-level task the tree does not
            // hold yet.
            mProjectInfo.CurrentProject.Tasks.Add(newTask);
            mListViewList.Add(newTask);
            foreach (Task task in mProjectInfo.CurrentProject.Tasks) {
                if (!task.IsDependent && !mTreeViewList.Contains(task)) {
                    mTreeViewList.Add(task);
                }
            }
            if (mTreeViewList.Count > 0) {
                if (isGantt) {
                    setBoundaries();
                    layoutForm();
                } else {
                    drawAgileTasks(mProjectInfo);
                }
            }
            CommonEvents events = CommonEvents.Instance;
            if (events.ModifiedProject != null) {
                events.ModifiedProject();
            }
            // The minimum heights are only ever raised. NaN is treated as unset.
            if (double.IsNaN(gridTaskInfo.MinHeight) || gridTaskInfo.MinHeight < mAgileTask.DesiredTaskViewHeight) {
                gridTaskInfo.MinHeight = mAgileTask.DesiredTaskViewHeight;
                mainGP.MinHeight = mAgileTask.DesiredTaskViewHeight;
            }
        }

        /// <summary>
        /// Adds one for the task and one for each task beneath it. A task with two dependents, one
        /// of which has its own dependent, adds 4.
        /// </summary>
        private void countTodoTasks(ref int count, Task task) {
            count = count + 1;
            foreach (Task child in task.DependentTasks) {
                countTodoTasks(ref count, child);
            }
        }

        /// <summary>
        /// The header of the expanded TreeViewItem is its Task. Its dependents, and all of their
        /// descendants, are inserted in the rows after it. If the task has no row, nothing is
        /// inserted.
        /// </summary>
        private void tvTaskList_Expanded(object sender, RoutedEventArgs e) {
            Task expanded = (e.OriginalSource as TreeViewItem).Header as Task;
            for (int index = 0; index < mListViewList.Count; index++) {
                if (ReferenceEquals(mListViewList[index], expanded)) {
                    int insertAt = index + 1;
                    foreach (Task child in expanded.DependentTasks) {
                        // The next child goes below every row this child brought in.
                        int rows = mListViewList.Count;
                        delOrCollapse(false, child, true, insertAt);
                        insertAt += mListViewList.Count - rows;
                    }
                }
            }
            if (mTreeViewList.Count > 0) {
                if (isGantt) {
                    setBoundaries();
                    layoutForm();
                } else {
                    drawAgileTasks(mProjectInfo);
                }
            }
        }

        /// <summary>
        /// Each direct dependent is removed together with its whole subtree, and each has IsDrawn
        /// cleared by delOrCollapse. index-- checks the same slot again, because the removal moves
        /// later rows up.
        /// </summary>
        private void tvTaskList_Collapsed(object sender, RoutedEventArgs e) {
            Task collapsed = (e.OriginalSource as TreeViewItem).Header as Task;
            foreach (Task child in collapsed.DependentTasks) {
                for (int index = 0; index < mListViewList.Count; index++) {
                    if (ReferenceEquals(mListViewList[index], child)) {
                        delOrCollapse(false, child, false, 0);
                        index--;
                    }
                }
            }
            if (mTreeViewList.Count > 0) {
                if (isGantt) {
                    setBoundaries();
                    layoutForm();
                } else {
                    drawAgileTasks(mProjectInfo);
                }
            }
        }

        /// <summary>
        /// The border shows only while the box has focus.
        /// </summary>
        private void tb_GotFocus(object sender, RoutedEventArgs e) {
            TextBox textBox = sender as TextBox;
            textBox.BorderThickness = new Thickness(1d);
        }

        /// <summary>
        /// In agile mode, leaving a box redraws the cards so they show the edited value.
        /// </summary>
        private void tb_LostFocus(object sender, RoutedEventArgs e) {
            TextBox textBox = sender as TextBox;
            textBox.BorderThickness = new Thickness(0d);
            if (!isGantt) {
                drawAgileTasks(mProjectInfo);
            }
        }

        /// <summary>
        /// Keeps the list selection in step with the tree. A task with no row gives -1 and clears
        /// the selection.
        /// </summary>
        private void tvTaskList_Selected(object sender, RoutedEventArgs e) {
            Task selected = (e.OriginalSource as TreeViewItem).Header as Task;
            lvTasks.SelectedIndex = mListViewList.IndexOf(selected);
        }

        private void lvTasks_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        }

        /// <summary>
        /// Removes the task's row and the rows of every task beneath it. A task with no row is
        /// simply passed over.
        /// </summary>
        private void DeleteTaskFromListViewList(Task task) {
            mListViewList.Remove(task);
            foreach (Task child in task.DependentTasks) {
                DeleteTaskFromListViewList(child);
            }
        }

        /// <summary>
        /// The order of steps matters here. The rows come out first. The state is read before
        /// delOrCollapse detaches the task and its subtree from the model. The remaining top-level
        /// tasks in that state are then packed again: position 1 goes left at row 0, position 2
        /// right at row 0, and position 3 left at row 1.
        /// </summary>
        private void delTask_Click(object sender, RoutedEventArgs e) {
            if (lvTasks.SelectedItem != null) {
                Task selected = lvTasks.SelectedItem as Task;
                DeleteTaskFromListViewList(selected);
                if (mTreeViewList.Contains(selected)) {
                    mTreeViewList.Remove(selected);
                }
                TaskState state = selected.TasksState;
                delOrCollapse(true, selected, false, 0);
                int position = 0;
                foreach (Task task in mProjectInfo.CurrentProject.Tasks) {
                    if (task.TasksState == state) {
                        position++;
                        if (position % 2 == 0) {
                            task.XLoc = mAgileTask.taskWidth + 2d;
                            task.yLoc = (position / 2 - 1) * mAgileTask.taskHeight + 30d;
                        } else {
                            task.XLoc = 0d;
                            task.yLoc = (position - 1) / 2 * mAgileTask.taskHeight + 30d;
                        }
                    }
                    if (!task.IsDependent && !mTreeViewList.Contains(task)) {
                        mTreeViewList.Add(task);
                    }
                }
                CommonEvents events = CommonEvents.Instance;
                if (events.ModifiedProject != null) {
                    events.ModifiedProject();
                }
            }
            // Setting the data context to null and back makes the tree bind again to the changed
            // collection.
            tvTaskList.DataContext = null;
            tvTaskList.DataContext = mTreeViewList;
            if (isGantt) {
                setBoundaries();
                layoutForm();
            } else {
                drawAgileTasks(mProjectInfo);
            }
        }

        /// <summary>
        /// Works on a task's whole subtree, children first, in one of three modes. Delete takes
        /// each task out of the project's top-level list, or out of the DependentTasks list that
        /// holds it. Expand inserts rows at loc, and loc moves past each child's rows. For example,
        /// with loc 5 and task A whose one dependent B has no dependents: B goes in at 5, loc
        /// becomes 6, and A goes in at 6. Otherwise the rows are removed and IsDrawn is cleared.
        /// </summary>
        private void delOrCollapse(bool delete, Task task, bool expand, int loc = 0) {
            for (int index = 0; index < task.DependentTasks.Count; index++) {
                // On expand each child's rows go below those of the child before it, and the task
                // itself is inserted above them all.
                int rows = mListViewList.Count;
                delOrCollapse(delete, task.DependentTasks[index], expand, loc);
                if (expand) {
                    loc += mListViewList.Count - rows;
                }
                // Deleting the child detaches it from task.DependentTasks, so the next child moves
                // down into the same index.
                if (delete) {
                    index--;
                }
            }
            if (delete) {
                // The break and the match on ReferenceEquals stop the foreach as soon as the
                // collection it is walking has been changed. For a dependent task nothing matches,
                // so abortChild searches beneath every top-level task.
                foreach (Task topTask in mProjectInfo.CurrentProject.Tasks) {
                    if (ReferenceEquals(topTask, task)) {
                        mProjectInfo.CurrentProject.Tasks.Remove(topTask);
                        break;
                    }
                    abortChild(topTask, task);
                }
            } else if (expand) {
                task.IsDrawn = true;
                mListViewList.Insert(loc, task);
            } else {
                task.IsDrawn = false;
                mListViewList.Remove(task);
            }
        }

        /// <summary>
        /// Searches depth first beneath womb and removes targetChild from the DependentTasks list
        /// that holds it directly. The return right after the removal stops that foreach from going
        /// on over the list it just changed.
        /// </summary>
        private void abortChild(Task womb, Task targetChild) {
            foreach (Task child in womb.DependentTasks) {
                if (ReferenceEquals(child, targetChild)) {
                    womb.DependentTasks.Remove(targetChild);
                    return;
                }
                abortChild(child, targetChild);
            }
        }

        /// <summary>
        /// The caller has already added newTask to parent.DependentTasks, so the loop reaches
        /// newTask itself unless an earlier dependent has no row. Each earlier dependent that has a
        /// row moves index to the lowest row among the tasks RecusriveTasks.GetRecursiveTasks
        /// collects for it. For example, with the parent at row 2, child C at 3 and C's dependent
        /// at 4, the new task goes in at row 5.
        /// </summary>
        private void AddDependentToListViewList(Task parent, Task newTask) {
            int index = mListViewList.IndexOf(parent);
            if (parent.DependentTasks.Count == 0) {
                if (mListViewList.Count > index + 1) {
                    mListViewList.Insert(index + 1, newTask);
                } else {
                    mListViewList.Add(newTask);
                }
            } else {
                foreach (Task child in parent.DependentTasks) {
                    if (mListViewList.Contains(child)) {
                        // The insert goes below the child's own rows too.
                        System.Collections.Generic.List<Task> rows = new System.Collections.Generic.List<Task>();
                        RecusriveTasks.GetRecursiveTasks(ref rows, child);
                        index = rows.Where(row => mListViewList.Contains(row)).Max(row => mListViewList.IndexOf(row));
                    } else {
                        if (mListViewList.Count > index + 1) {
                            mListViewList.Insert(index + 1, newTask);
                        } else {
                            mListViewList.Add(newTask);
                        }
                        return;
                    }
                }
                if (mListViewList.Count > index + 1) {
                    mListViewList.Insert(index + 1, newTask);
                } else {
                    mListViewList.Add(newTask);
                }
            }
        }

        /// <summary>
        /// The new dependent gets the parent's dates as bounds. It starts on the parent's start and
        /// ends one day later, pulled back so it is not after the parent's end: a parent that
        /// starts and ends on the same day gives a child ending that same day. It is placed with
        /// the same two-column rule as btnAddTask_Click but gets no ReferencePoint. It lives only
        /// in parent.DependentTasks, not in the project's top-level list.
        /// </summary>
        private void addDependentTask_Click(object sender, RoutedEventArgs e) {
            if (lvTasks.SelectedItem != null) {
                Task parent = lvTasks.SelectedItem as Task;
                Task newTask = new Task();
                newTask.IsDrawn = true;
                newTask.Name = "Task " + mProjectInfo.CurrentProject.Tasks.Count();
                newTask.IsDependent = true;
                newTask.ParentStartDate = parent.StartDate;
                newTask.ParentEndDate = parent.ExpectedCompletionDate;
                newTask.StartDate = parent.StartDate;
                newTask.ExpectedCompletionDate = newTask.StartDate.AddDays(1d);
                newTask.ExpectedCompletionDate = DepTaskEndDate(newTask);
                int todoCount = 0;
                double xLoc = 0d;
                double yLoc = 0d;
                foreach (Task task in mProjectInfo.CurrentProject.Tasks) {
                    if (task.TasksState == TaskState.ToDo) {
                        countTodoTasks(ref todoCount, task);
                    }
                }
                if (todoCount % 2 == 0) {
                    xLoc = 0d;
                    todoCount /= 2;
                    yLoc = mAgileTask.taskHeight * todoCount + 30d;
                } else {
                    xLoc = mAgileTask.taskWidth + 2d;
                    todoCount = (todoCount - 1) / 2;
                    yLoc = todoCount * mAgileTask.taskHeight + 30d;
                }
                newTask.XLoc = xLoc;
                newTask.yLoc = yLoc;
                parent.DependentTasks.Add(newTask);
                AddDependentToListViewList(parent, newTask);
                foreach (Task task in mProjectInfo.CurrentProject.Tasks) {
                    if (!task.IsDependent && !mTreeViewList.Contains(task)) {
                        mTreeViewList.Add(task);
                    }
                }
                CommonEvents events = CommonEvents.Instance;
                if (events.ModifiedProject != null) {
                    events.ModifiedProject();
                }
            }
            if (mTreeViewList.Count > 0) {
                if (isGantt) {
                    setBoundaries();
                    layoutForm();
                } else {
                    drawAgileTasks(mProjectInfo);
                }
            }
        }

        /// <summary>
        /// Adds rows depth first: a task, then its first dependent and that dependent's whole
        /// subtree, then the next dependent.
        /// </summary>
        private void numChildren(Task task) {
            mListViewList.Add(task);
            foreach (Task child in task.DependentTasks) {
                numChildren(child);
            }
        }

        /// <summary>
        /// Starts from the first top-level task's dates and widens them over every task beneath
        /// each top-level task. With an empty tree the old boundaries are kept.
        /// </summary>
        private void setBoundaries() {
            if (mTreeViewList.Count > 0) {
                DateTime startDate = mTreeViewList[0].StartDate;
                DateTime endDate = mTreeViewList[0].ExpectedCompletionDate;
                foreach (Task task in mTreeViewList) {
                    getChildrenDates(ref startDate, ref endDate, task);
                }
                mBoundaryTime.startDate = startDate;
                mBoundaryTime.endDate = endDate;
            }
        }

        /// <summary>
        /// Both dates are passed by ref so one pair is widened across the whole recursion: the
        /// earliest start and the latest expected completion win.
        /// </summary>
        private void getChildrenDates(ref DateTime tempDateStart, ref DateTime tempDateEnd, Task task) {
            if (tempDateStart > task.StartDate) {
                tempDateStart = task.StartDate;
            }
            if (tempDateEnd < task.ExpectedCompletionDate) {
                tempDateEnd = task.ExpectedCompletionDate;
            }
            foreach (Task child in task.DependentTasks) {
                getChildrenDates(ref tempDateStart, ref tempDateEnd, child);
            }
        }

        /// <summary>
        /// Rebuilds the grid with one column per Sunday-to-Saturday week, each holding a label and
        /// a GanttChart for that week. For example, with a Wednesday start and an end on the Friday
        /// of the next week, weekStart moves back to the Sunday and lastDay forward to the second
        /// Saturday. current then takes that Wednesday and the next, both on or before lastDay, so
        /// two columns are made.
        /// </summary>
        private void layoutForm() {
            contentGrid.Children.Clear();
            contentGrid.ColumnDefinitions.Clear();
            DateTime current = mBoundaryTime.startDate;
            int column = 0;
            DateTime lastDay = mBoundaryTime.endDate;
            DateTime weekStart = mBoundaryTime.startDate;
            while (lastDay.DayOfWeek != DayOfWeek.Saturday) {
                lastDay = lastDay.AddDays(1d);
            }
            while (weekStart.DayOfWeek != DayOfWeek.Sunday) {
                weekStart = weekStart.AddDays(-1d);
            }
            while (current <= lastDay) {
                // Each column's Sunday is appended to CanvasDraw.TimeLoc, which is not cleared
                // here.
                CanvasDraw.TimeLoc.Add(weekStart);
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition());
                Label weekLabel = new Label();
                string weekText = weekStart.Month + "/" + weekStart.Day + "/" + weekStart.Year + " - ";
                // weekStart moves to the Saturday for the label's end date. The chart gets the
                // Sunday back through AddDays(-6), and the AddDays(1) at the end of the loop moves
                // on to the next Sunday.
                weekStart = weekStart.AddDays(6d);
                weekLabel.Content = weekText + weekStart.Month + "/" + weekStart.Day + "/" + weekStart.Year;
                weekLabel.SetValue(Grid.ColumnProperty, column);
                weekLabel.Height = 24d;
                contentGrid.Children.Add(weekLabel);
                GanttChart chart = new GanttChart(mProjectInfo, weekStart.AddDays(-6d));
                chart.mMouseDownEvent += MouseDownGraphic;
                chart.mAssignTo += AssignFromGraphic;
                chart.mDescription += DescriptionFromGraphic;
                chart.mAssociate += AssociateFromGraphic;
                chart.SetValue(Grid.ColumnProperty, column);
                chart.SetValue(Grid.RowProperty, 1);
                contentGrid.Children.Add(chart);
                column++;
                current = current.AddDays(7d);
                weekStart = weekStart.AddDays(1d);
            }
        }

        /// <summary>
        /// A new board is built on each call, and its events are wired to the same handlers as the
        /// Gantt charts. The column definitions left by layoutForm are cleared, so the board sits
        /// in the grid's single implicit column.
        /// </summary>
        private void drawAgileTasks(ProjectInfo projectInfo) {
            AgileTasks agileTasks = new AgileTasks(projectInfo, mAgileTask);
            agileTasks.mMouseDownEvent += MouseDownGraphic;
            agileTasks.mAssignTo += AssignFromGraphic;
            agileTasks.mDescription += DescriptionFromGraphic;
            agileTasks.mAssociate += AssociateFromGraphic;
            contentGrid.Children.Clear();
            contentGrid.ColumnDefinitions.Clear();
            contentGrid.Children.Add(agileTasks);
        }

        /// <summary>
        /// The end date moves only when start plus the effort days is past the current end. For
        /// example, a Monday start with 12 hours at 8 per day gives 2 days; Monday + 2 is past a
        /// Monday end, so SetExpectedEndDate sets Tuesday. tb_LostFocus then clears the border and,
        /// in agile mode, redraws again.
        /// </summary>
        private void tbEffort_LostFocus(object sender, RoutedEventArgs e) {
            TextBox textBox = sender as TextBox;
            Task task = textBox.Tag as Task;
            int daysEffort = (int)(task.Hours / CanvasDraw.HoursPerDay) + (task.Hours % CanvasDraw.HoursPerDay > 0d ? 1 : 0);
            if (task.StartDate.AddDays(daysEffort) > task.ExpectedCompletionDate) {
                SetExpectedEndDate(task, daysEffort);
            }
            if (isGantt) {
                setBoundaries();
                layoutForm();
            } else {
                drawAgileTasks(mProjectInfo);
            }
            tb_LostFocus(sender, e);
        }

        /// <summary>
        /// Return applies the same effort rule as losing focus, moves focus to the task list and
        /// redraws. Other keys are ignored.
        /// </summary>
        private void tbEffort_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                TextBox textBox = sender as TextBox;
                Task task = textBox.Tag as Task;
                int daysEffort = (int)(task.Hours / CanvasDraw.HoursPerDay) + (task.Hours % CanvasDraw.HoursPerDay > 0d ? 1 : 0);
                if (task.StartDate.AddDays(daysEffort) > task.ExpectedCompletionDate) {
                    SetExpectedEndDate(task, daysEffort);
                }
                lvTasks.Focus();
                if (isGantt) {
                    setBoundaries();
                    layoutForm();
                } else {
                    drawAgileTasks(mProjectInfo);
                }
            }
        }

        /// <summary>
        /// Return applies the date edit. If the start is on or after the end, the end is worked out
        /// again from the effort hours. A dependent is then clamped into its parent's dates. A
        /// parent passes its new dates to its direct dependents only and clamps each of them;
        /// deeper descendants keep their old bounds.
        /// </summary>
        private void dp_keyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                DatePicker picker = sender as DatePicker;
                Task task = picker.Tag as Task;
                if (task.StartDate >= task.ExpectedCompletionDate) {
                    int daysEffort = (int)(task.Hours / CanvasDraw.HoursPerDay) + (task.Hours % CanvasDraw.HoursPerDay > 0d ? 1 : 0);
                    SetExpectedEndDate(task, daysEffort);
                }
                if (task.IsDependent) {
                    task.StartDate = DepTaskStartDate(task);
                    task.ExpectedCompletionDate = DepTaskEndDate(task);
                } else if (task.DependentTasks.Count > 0) {
                    foreach (Task child in task.DependentTasks) {
                        child.ParentStartDate = task.StartDate;
                        child.ParentEndDate = task.ExpectedCompletionDate;
                        child.StartDate = DepTaskStartDate(child);
                        child.ExpectedCompletionDate = DepTaskEndDate(child);
                    }
                }
                lvTasks.Focus();
                if (isGantt) {
                    setBoundaries();
                    layoutForm();
                } else {
                    drawAgileTasks(mProjectInfo);
                }
            }
        }

        /// <summary>
        /// Does the same as dp_keyDown when the date picker loses focus, without moving the focus.
        /// </summary>
        private void dp_lostFocus(object sender, RoutedEventArgs e) {
            DatePicker picker = sender as DatePicker;
            Task task = picker.Tag as Task;
            if (task.StartDate >= task.ExpectedCompletionDate) {
                int daysEffort = (int)(task.Hours / CanvasDraw.HoursPerDay) + (task.Hours % CanvasDraw.HoursPerDay > 0d ? 1 : 0);
                SetExpectedEndDate(task, daysEffort);
            }
            if (task.IsDependent) {
                task.StartDate = DepTaskStartDate(task);
                task.ExpectedCompletionDate = DepTaskEndDate(task);
            } else if (task.DependentTasks.Count > 0) {
                foreach (Task child in task.DependentTasks) {
                    child.ParentStartDate = task.StartDate;
                    child.ParentEndDate = task.ExpectedCompletionDate;
                    child.StartDate = DepTaskStartDate(child);
                    child.ExpectedCompletionDate = DepTaskEndDate(child);
                }
            }
            if (isGantt) {
                setBoundaries();
                layoutForm();
            } else {
                drawAgileTasks(mProjectInfo);
            }
        }

        /// <summary>
        /// Counts daysEffort work days, with StartDate as day 0. Each step adds one calendar day,
        /// and any day that is not a work day is pushed to the next work day. For example, a
        /// Thursday start with 3 days gives Thursday, Friday, then Saturday moved to Monday. With 0
        /// days the loop does not run and endDate stays StartDate. The result is applied only if it
        /// is later than the current end.
        /// </summary>
        private void SetExpectedEndDate(Task task, int daysEffort) {
            DateTime endDate = task.StartDate;
            for (int day = 0; day < daysEffort; day++) {
                if (day > 0) {
                    endDate = endDate.AddDays(1d);
                }
                if (!CanvasDraw.WorkDays.Contains(endDate.DayOfWeek)) {
                    int offset = 0;
                    // Saturday has the highest DayOfWeek value, so it is first moved to Sunday,
                    // the lowest. The search for a later work day in the same week can then find
                    // Monday.
                    if (endDate.DayOfWeek == DayOfWeek.Saturday) {
                        endDate = endDate.AddDays(1d);
                    }
                    if (endDate.DayOfWeek < CanvasDraw.WorkDays[CanvasDraw.WorkDays.Count - 1]) {
                        foreach (DayOfWeek workDay in CanvasDraw.WorkDays) {
                            if (workDay > endDate.DayOfWeek) {
                                offset = workDay - endDate.DayOfWeek;
                                break;
                            }
                        }
                    }
                    if (offset > 0) {
                        endDate = endDate.AddDays(offset);
                    } else {
                        // Nothing later in the week is a work day, so this walks into the next
                        // week up to the first listed work day.
                        while (endDate.DayOfWeek != CanvasDraw.WorkDays[0]) {
                            endDate = endDate.AddDays(1d);
                        }
                    }
                }
            }
            if (task.ExpectedCompletionDate < endDate) {
                task.ExpectedCompletionDate = endDate;
            }
        }

        /// <summary>
        /// Steps back one day at a time, keeping the time of day, until the date is not after
        /// ParentEndDate. For example, a Friday end under a parent ending on Wednesday gives
        /// Wednesday. A date already inside the bounds is returned unchanged.
        /// </summary>
        private DateTime DepTaskEndDate(Task task) {
            DateTime endDate = task.ExpectedCompletionDate;
            while (endDate > task.ParentEndDate) {
                endDate = endDate.AddDays(-1d);
            }
            return endDate;
        }

        /// <summary>
        /// This mirrors DepTaskEndDate. It steps forward one day at a time until the start is not
        /// before ParentStartDate, so a Monday start under a parent starting on Wednesday becomes
        /// Wednesday.
        /// </summary>
        private DateTime DepTaskStartDate(Task task) {
            DateTime startDate = task.StartDate;
            while (startDate < task.ParentStartDate) {
                startDate = startDate.AddDays(1d);
            }
            return startDate;
        }

        /// <summary>
        /// Flips the mode and redraws in the new mode. With no top-level tasks, the grid keeps
        /// whatever it was showing before.
        /// </summary>
        public void btnToggleView_Click(object sender, RoutedEventArgs e) {
            if (isGantt) {
                isGantt = false;
                if (mTreeViewList.Count > 0) {
                    drawAgileTasks(mProjectInfo);
                }
            } else {
                isGantt = true;
                if (mTreeViewList.Count > 0) {
                    setBoundaries();
                    layoutForm();
                }
            }
        }

        /// <summary>
        /// Marks the wheel event handled and raises a new MouseWheel event on the control's parent.
        /// The wheel then reaches the elements above the tree instead of being used up by the
        /// tree's own scrolling. The Handled check skips events already dealt with.
        /// </summary>
        private void tvTaskList_PreviewMouseWheel_1(object sender, MouseWheelEventArgs e) {
            if (!e.Handled) {
                e.Handled = true;
                MouseWheelEventArgs forwarded = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                forwarded.RoutedEvent = UIElement.MouseWheelEvent;
                forwarded.Source = sender;
                UIElement parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(forwarded);
            }
        }

        /// <summary>
        /// Does the same for the task list: the wheel is passed to the list's parent instead of
        /// scrolling the list itself.
        /// </summary>
        private void lvTasks_PreviewMouseWheel_1(object sender, MouseWheelEventArgs e) {
            if (!e.Handled) {
                e.Handled = true;
                MouseWheelEventArgs forwarded = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                forwarded.RoutedEvent = UIElement.MouseWheelEvent;
                forwarded.Source = sender;
                UIElement parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(forwarded);
            }
        }
    }
}

#pragma warning restore 1591
