using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using TELNETRA.Display.Windows.WPFModel;
using TELNETRA.ZENDELIA.Model.Management;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    /// <summary>
    /// The team view of the current project. Project swaps its dock to this control by name; its
    /// default content opens the project's views, shown in its place, and CommonEvents.ChangeUC
    /// brings them back on Back and Forward.
    /// </summary>
    public partial class TeamManagement : TELNETRAUserControl
    {
        /// <summary>The ribbon buttons that act on one of the views; each view shows its own.</summary>
        private static readonly string[] ViewButtons = { "btnAddNewGroup", "btnTaskSettings", "btnAddTask", "btnViewAgile", "btnViewGantt" };

        private ProjectInfo mProjectInfo = ProjectInfo.Instance;
        private CommonEvents mCommonEvents = CommonEvents.Instance;
        private Events mEvents = Events.Instance;
        private RegisteredUC mRegisteredUC = RegisteredUC.Instance;

        public TeamManagement()
        {
            InitializeComponent();
            Name = "TeamManagement";
            CleanName = "Team Management";
            // It has no dock of its own: it is shown in Project's dock.
            ButtonsOnly = true;

            ClosedRibbonButton closeButton = new ClosedRibbonButton();
            RibbonButtons labels = new RibbonButtons();
            closeButton.Text = labels.btnClosedProjectLbl.Text;
            closeButton.Image = labels.btnClosedProjectImage.Source;
            closeButton.Name = "btnTeamClosed";
            closeButton.ButtonPress += delegate { };
            ClosedRibbonButton = closeButton;

            RecievedData += SourcesFromMetricsRecieved;
        }

        /// <summary>Wires the ribbon buttons it took over from Project, and shows the default content.</summary>
        public override void ResyncEvents()
        {
            CommonEventsButtons(true);
            mCommonEvents.ChangeUC = ChangeUC;
            mEvents.PushChangesToMetrics = ExchangeSourcesWithMetrics;
            mEvents.RequestRetreiveData = ExchangeSourcesWithMetrics;
            mEvents.ViewMetricTrends = ViewMetricTrends;
            ShowDefault();
        }

        public override void ReleaseEvents()
        {
            CommonEventsButtons(false);
            SetViewButtons();
            mCommonEvents.ChangeUC = null;
            mEvents.PushChangesToMetrics = null;
            mEvents.RequestRetreiveData = null;
            mEvents.ViewMetricTrends = null;
        }

        /// <summary>Adds or removes the CommonEvents handlers of the buttons taken over from Project.</summary>
        private void CommonEventsButtons(bool wire)
        {
            foreach (GenericRibbonButtons button in RibbonButtons ?? new List<GenericRibbonButtons>())
            {
                ButtonPressHandler handler = button.Name == "btnProjBack" ? mCommonEvents.BackNavPressed
                    : button.Name == "btnProjForward" ? mCommonEvents.ForwardNavPressed
                    : button.Name == "btnAddNewGroup" ? mCommonEvents.btnAddNewGroup_Click
                    : button.Name == "btnTaskSettings" ? mCommonEvents.btnTaskSettings_Click
                    : button.Name == "btnAddTask" ? mCommonEvents.btnAddTask_Click
                    : button.Name == "btnViewAgile" ? mCommonEvents.btnViewAgile_Click
                    : button.Name == "btnViewGantt" ? mCommonEvents.btnViewGantt_Click
                    : button.Name == "btnProjSaveExcel" ? mCommonEvents.SaveExcel_Pressed : null;
                if (handler != null)
                {
                    // Project keeps the same buttons: one press must act once.
                    button.RouteEvent = false;
                    button.ButtonPress -= handler;
                    if (wire)
                        button.ButtonPress += handler;
                }
            }
        }

        /// <summary>Shows the named view buttons and collapses the other ones.</summary>
        private void SetViewButtons(params string[] shown)
        {
            foreach (GenericRibbonButtons button in RibbonButtons ?? new List<GenericRibbonButtons>())
            {
                if (ViewButtons.Contains(button.Name))
                    button.setCollapsed(!shown.Contains(button.Name));
            }
        }

        /// <summary>Shows the view a navigation entry holds; null, or this control, is the default content.</summary>
        private void ChangeUC(NavObject aObject)
        {
            if (aObject == null || aObject.UserControl == this || aObject.UserControl is TeamManagement)
            {
                ShowDefault();
                return;
            }
            Show(aObject.UserControl, aObject.TypeToMod);
        }

        private void ShowDefault()
        {
            tbProjectName.Text = mProjectInfo.CurrentProject == null ? "" : mProjectInfo.CurrentProject.Name;
            ccView.Content = spDefault;
            mProjectInfo.CurrentDisplay = this;
            mProjectInfo.CurrentTypeToModify = TypeToModify.TeamManagement;
            SetViewButtons();
        }

        private void Show(object view, TypeToModify typeToModify)
        {
            ccView.Content = view;
            mProjectInfo.CurrentDisplay = view;
            mProjectInfo.CurrentTypeToModify = typeToModify;
            if (view is ManageGroups)
                SetViewButtons("btnAddNewGroup");
            else if (view is TaskGraph)
                SetViewButtons("btnTaskSettings", "btnAddTask", "btnViewAgile");
            else
                SetViewButtons();
        }

        /// <summary>Opens a view of the current project in place of the default content.</summary>
        private void Open(object view, TypeToModify typeToModify)
        {
            mProjectInfo.BackNav.Push(new NavObject() { UserControl = this, TypeToMod = TypeToModify.TeamManagement });
            mProjectInfo.ForwardNav.Clear();
            Show(view, typeToModify);
        }

        private bool HasProject()
        {
            return mProjectInfo.CurrentProject != null;
        }

        private void btnManageGroups_Click(object sender, RoutedEventArgs e)
        {
            if (HasProject())
                Open(new ManageGroups(), TypeToModify.GroupManagement);
        }

        private void btnTasks_Click(object sender, RoutedEventArgs e)
        {
            if (HasProject())
                Open(new TaskGraph(Window.GetWindow(this)), TypeToModify.Tasks);
        }

        private void btnBudget_Click(object sender, RoutedEventArgs e)
        {
            if (HasProject())
                Open(new BudgetGraph(), TypeToModify.Budget);
        }

        private void btnTaskRecording_Click(object sender, RoutedEventArgs e)
        {
            if (HasProject())
                Open(new TaskRecording(Window.GetWindow(this)), TypeToModify.TaskRecording);
        }

        private void btnManageProjects_Click(object sender, RoutedEventArgs e)
        {
            Open(new ManageProjects(), TypeToModify.ProjectManagement);
        }

        /// <summary>
        /// Hands the current project's associated sources to the Source Files view, which adds the
        /// ones it lacks; its answer gives the sources the metrics know.
        /// </summary>
        private void ExchangeSourcesWithMetrics()
        {
            if (!HasProject() || mRegisteredUC.RequestData == null)
                return;
            List<Task> tasks = new List<Task>();
            foreach (Task task in mProjectInfo.CurrentProject.Tasks)
                RecusriveTasks.GetRecursiveTasks(ref tasks, task);
            ItemsToPass = new ObservableCollection<AssociatedSource>(tasks.SelectMany(t => t.SourceAssociated));
            mRegisteredUC.RequestData(this, "SourceFilesViewer");
        }

        /// <summary>
        /// Hands the source to the metrics add-in as the sources are handed, which attaches it to
        /// the trends, and shows the Trends View.
        /// </summary>
        private void ViewMetricTrends(AssociatedSource source)
        {
            ItemsToPass = new ObservableCollection<AssociatedSource> { source };
            if (mRegisteredUC.RequestData != null)
                mRegisteredUC.RequestData(this, "SourceFilesViewer");
            if (mRegisteredUC.ShowDock != null)
                mRegisteredUC.ShowDock("TrendsView", null);
        }

        private void SourcesFromMetricsRecieved(TELNETRAUserControl from)
        {
            List<object> items = ItemsRecieved as List<object>;
            if (items != null && items.Count > 0)
                mEvents.SourcesFromMetrics = items[0] as ObservableCollection<ZENDELIA.Model.Sources>;
        }
    }
}
