/*
 * Kinds of item or screen being edited, stored in CurrentTypeToModify and in NavObject entries.
 */
namespace TELNETRA.Apps.ProjectManagement
{
    public enum TypeToModify
    {
        Manager,
        Developer,
        Tester,
        QA,
        Group,
        Project,
        Tasks,
        Budget,
        Burndown,
        GroupManagement,
        ProjectManagement,
        TaskRecording,
        TeamManagement
    }

}
