/*
 * Holds a label TextBlock and an Image for each button of the Project Management ribbon, paired by
 * name. Unlike the metrics add-in's set, it has no shared instance: each new RibbonButtons builds
 * its own elements, as TeamManagement does when it reads its closed button's label and image.
 * Because no image ships, every Image is bare and its Source is null.
 */
using System.Windows.Controls;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    /// <summary>
    /// The labels and images of the Project Management ribbon. No images ship, so every image
    /// source is empty.
    /// </summary>
    public class RibbonButtons
    {
        /// <summary>
        /// TeamManagement copies this pair onto its closed ribbon button, and this Text is the
        /// label shown there.
        /// </summary>
        public TextBlock btnClosedProjectLbl = new TextBlock { Text = "Project Management" };
        public Image btnClosedProjectImage = new Image();
        public TextBlock btnBackLbl = new TextBlock { Text = "Back" };
        public Image btnBackImage = new Image();
        public TextBlock btnForwardLbl = new TextBlock { Text = "Forward" };
        public Image btnForwardImage = new Image();
        public TextBlock btnLoginLbl = new TextBlock { Text = "Login" };
        public Image btnLoginImage = new Image();
        public TextBlock btnSaveExcelLbl = new TextBlock { Text = "Save to Excel" };
        public Image btnSaveExcelImage = new Image();
        public TextBlock btnSaveXmlLbl = new TextBlock { Text = "Save XML" };
        public Image btnSaveXmlImage = new Image();
        public TextBlock btnAddNewProjectLbl = new TextBlock { Text = "New Project" };
        public Image btnAddNewProjectImage = new Image();
        public TextBlock rbtnNewGroupLbl = new TextBlock { Text = "New Group" };
        public Image rbtnNewGroupImage = new Image();
        public TextBlock rbtnTaskSettingsLbl = new TextBlock { Text = "Task Settings" };
        public Image rbtnTaskSettingsImage = new Image();
        public TextBlock rbtnAddTaskLbl = new TextBlock { Text = "Add Task" };
        public Image rbtnAddTaskImage = new Image();
        public TextBlock rbtnViewAgileLbl = new TextBlock { Text = "View Agile" };
        public Image rbtnViewAgileImage = new Image();
        public TextBlock rbtnViewGanttLbl = new TextBlock { Text = "View Gantt" };
        public Image rbtnViewGanttImage = new Image();
        /// <summary>
        /// Every pair is created with the instance, so each new RibbonButtons gets fresh WPF
        /// elements owned by the thread that created it.
        /// </summary>
        public TextBlock rbtnSourceControlLbl = new TextBlock { Text = "Connect TFS" };
        public Image rbtnSourceControlImage = new Image();
        public TextBlock rbtnSourceControlApplyLbl = new TextBlock { Text = "Grab from TFS" };
        public Image rbtnSourceControlApplyImage = new Image();
    }
}
