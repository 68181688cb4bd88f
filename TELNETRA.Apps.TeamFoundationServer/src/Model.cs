using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace TELNETRA.Apps.TeamFoundationServer.Model
{
    /// <summary>The connection the user chose: a team project collection and some of its projects.</summary>
    public class TFSItems
    {
        public TfsTeamProjectCollection TFSProjectCollection { get; set; }
        public Microsoft.TeamFoundation.Server.ProjectInfo[] TFSProjects { get; set; }
    }

    /// <summary>The work items a grab found that match no task of the project.</summary>
    public class TfsWorkItemData
    {
        public List<TfsWorkItem> TfsWorkItems { get; } = new List<TfsWorkItem>();

        public class TfsWorkItem
        {
            public int ID { get; set; }
            public string AssignedTo { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public WorkItem TheWorkItem { get; set; }
            /// <summary>The Id of the work item whose related link led to this one; int.MinValue for none.</summary>
            public int ParentId { get; set; }
        }
    }

    public static class HtmlRemoval
    {
        /// <summary>The text with every HTML tag taken out.</summary>
        public static string StripTagsRegex(string source)
        {
            return source == null ? null : Regex.Replace(source, "<.*?>", string.Empty);
        }
    }
}
