/*
 * Holds one project task and passes its edits on to its source control links. Each tracked setter
 * hands its field to Set from Notifying. Only when Set returns true does it call Changed, which
 * raises one Update flag on every SourceControlData in SourceControlLinkage unless Loading is
 * true. Code that fills a task from storage therefore sets Loading first, so the fill raises no
 * flags. A link must already be in SourceControlLinkage when a property changes to be marked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace TELNETRA.ZENDELIA.Model.Management
{
    /// <summary>0 = not started, 1 = in progress, 2 = overdue, 3 = completed, under every spelling the views use.</summary>
    public enum TaskState
    {
        NotStarted = 0,
        ToDo = NotStarted,
        TODO = NotStarted,
        InProgress = 1,
        WORKING = InProgress,
        Running = InProgress,
        Overdue = 2,
        Completed = 3,
        Complete = Completed,
        COMPLETE = Completed
    }

    public class Task : Notifying
    {
        private string mName = "";
        private DateTime mStartDate = DateTime.Today;
        private DateTime mExpectedCompletionDate = DateTime.Today;
        private double mHours;
        private double mCurrentEffort;
        private TaskState mTasksState;
        private string mDescription;
        private ObservableCollection<Guid> mAssignedPersonnel;

        public Task()
        {
            // Goes through the property rather than the field, so the CollectionChanged handler
            // that marks UpdateAssignedPersonnel is attached from the start.
            AssignedPersonnel = new ObservableCollection<Guid>();
        }

        public string Name { get { return mName; } set { if (Set(ref mName, value)) Changed(l => l.UpdateTaskName = true); } }
        public DateTime StartDate { get { return mStartDate; } set { if (Set(ref mStartDate, value)) Changed(l => l.UpdateStartDate = true); } }
        public DateTime ExpectedCompletionDate { get { return mExpectedCompletionDate; } set { if (Set(ref mExpectedCompletionDate, value)) Changed(l => l.UpdateExpectedCompletionDate = true); } }
        /// <summary>The expected effort.</summary>
        public double Hours { get { return mHours; } set { if (Set(ref mHours, value)) Changed(l => l.UpdateHours = true); } }
        /// <summary>
        /// ActualEffort below reads and writes this property, so a write through either name marks
        /// UpdateCurrentEffort in the same way.
        /// </summary>
        public double CurrentEffort { get { return mCurrentEffort; } set { if (Set(ref mCurrentEffort, value)) Changed(l => l.UpdateCurrentEffort = true); } }
        /// <summary>The effort recorded in Task Recording: the current effort.</summary>
        public double ActualEffort { get { return CurrentEffort; } set { CurrentEffort = value; } }
        /// <summary>The task's name, as Task Recording lists it.</summary>
        public string ObjectName { get { return Name; } }
        public TaskState TasksState { get { return mTasksState; } set { if (Set(ref mTasksState, value)) Changed(l => l.UpdateState = true); } }

        public string Description { get { return mDescription; } set { if (Set(ref mDescription, value)) Changed(l => l.UpdateDescription = true); } }
        /// <summary>
        /// Starts at DateTime.MinValue; like the plain auto-properties below it, a change raises no
        /// Update flag on the links.
        /// </summary>
        public DateTime ActualCompletionDate { get; set; } = DateTime.MinValue;
        public bool IsAgileTask { get; set; }
        public bool IsDrawn { get; set; }
        public bool IsDependent { get; set; }
        public DateTime ParentStartDate { get; set; }
        public DateTime ParentEndDate { get; set; }
        public double XLoc { get; set; }
        public double yLoc { get; set; }
        public Point ReferencePoint { get; set; }
        public UIElement TaskStackPanel { get; set; }
        /// <summary>
        /// While true, Changed marks no link; the Set call in each setter still runs.
        /// </summary>
        public bool Loading { get; set; }
        public bool UpdatingFromSourceControl { get; set; }

        public ObservableCollection<Task> DependentTasks { get; set; } = new ObservableCollection<Task>();
        public ObservableCollection<Guid> AssignedPersonnel
        {
            get { return mAssignedPersonnel; }
            set
            {
                // The value must not be null, because the next line subscribes to it after the
                // field is already assigned; from then on any add, remove, replace, move or reset
                // marks UpdateAssignedPersonnel on every link.
                mAssignedPersonnel = value;
                value.CollectionChanged += (sender, e) => Changed(l => l.UpdateAssignedPersonnel = true);
            }
        }
        public ObservableCollection<AssociatedSource> SourceAssociated { get; set; } = new ObservableCollection<AssociatedSource>();
        public ObservableCollection<MetricResults> AssociatedMetrics { get; set; } = new ObservableCollection<MetricResults>();
        public List<ModifiedTask> ModifiedTasks { get; set; } = new List<ModifiedTask>();
        public List<SourceControlData> SourceControlLinkage { get; set; } = new List<SourceControlData>();

        /// <summary>
        /// A change made while the task is not loading marks it on each work item link, so the
        /// next save sends it.
        /// </summary>
        private void Changed(Action<SourceControlData> mark)
        {
            // With Loading true or no links nothing happens; otherwise every link gets the same
            // flag, so a task with two links marks both.
            if (!Loading)
                foreach (SourceControlData link in SourceControlLinkage)
                    mark(link);
        }

        public override string ToString()
        {
            // Name starts as an empty string, so a new task shows as empty text rather than null
            // until it is named.
            return Name;
        }
    }

    public class ModifiedTask
    {
        public enum TypeChange { }

        public TypeChange TypeChanged { get; set; }
        public DateTime Date { get; set; }
        public double Value { get; set; }
    }

    /// <summary>A task's link to a work item in source control.</summary>
    public class SourceControlData
    {
        public int SourceControlID { get; set; }
        public Guid AssignedPerson { get; set; }
        public bool Block { get; set; }
        /// <summary>
        /// Each Update flag is raised by Task.Changed when the matching task property changes;
        /// nothing in Task lowers it again.
        /// </summary>
        public bool UpdateAssignedPersonnel { get; set; }
        public bool UpdateExpectedCompletionDate { get; set; }
        public bool UpdateCurrentEffort { get; set; }
        public bool UpdateHours { get; set; }
        public bool UpdateState { get; set; }
        public bool UpdateTaskName { get; set; }
        public bool UpdateDescription { get; set; }
        public bool UpdateStartDate { get; set; }
        public bool AddAsNew { get; set; }
    }

    /// <summary>A source file associated with a task.</summary>
    public class AssociatedSource
    {
        public string Path { get; set; }
        public bool HasMetrics { get; set; }
    }
}
