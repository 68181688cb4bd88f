namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    public partial class ManageProjects : System.Windows.Controls.UserControl {
        private ProjectInfo mProjectInfo;
        private ZENDELIA.Model.Management.Group mGroupToAdd;
    }
}
