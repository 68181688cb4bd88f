using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using TELNETRA.Apps.ProjectManagement;
using ProjectInfo = TELNETRA.Apps.ProjectManagement.ProjectInfo;
using System.Threading.Tasks;
using TELNETRA.Apps.TeamFoundationServer.Model;
using TELNETRA.ZENDELIA.Model;
using TELNETRA.ZENDELIA.Model.Management;
using TELNETRA.Display.Windows.WPFModel;

namespace TELNETRA.Apps.TeamFoundationServer
{
    /// <summary>
    /// Pulls task work items from the server into the current project's tasks and collects any work
    /// item that matches no task so the user can pick it afterwards.
    /// </summary>
    public class LoadFromTfs
    {
        /// <summary>
        /// The Current Project info
        /// </summary>
        private ProjectInfo mProjectInfo;

        /// <summary>
        /// The Work Item Helper data items Structure
        /// </summary>
        private TfsWorkItemData mTfsWIData;

        /// <summary>
        /// All Tasks returned from TFS Server
        /// </summary>
        private List<TELNETRA.ZENDELIA.Model.Management.Task> mAllTasks;

        private TFSItems mTFSItems;

        /// <summary>
        /// The dispatcher. Used to keep from causing Illegal cross thread calls from the Async Task to the 
        /// displayed Window(s)
        /// </summary>
        private Dispatcher mMyDispatcher;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadFromTfs"/> class.
        /// </summary>
        /// <param name="tfsItems"></param>
        /// <param name="projectInfo">The project info.</param>
        public LoadFromTfs(TFSItems tfsItems, ProjectInfo projectInfo)
        {
            // The project info is read both at click time and later on a background thread, so it
            // must stay the same object for the life of this instance.
            mProjectInfo = projectInfo;
            mTFSItems = tfsItems;
            mTfsWIData = new TfsWorkItemData();
            mAllTasks = new List<ZENDELIA.Model.Management.Task>();
            // Captured on the constructing thread, so this instance must be created on the UI
            // thread for ShowNewWI to marshal back to it.
            mMyDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Grabs from TFS Server (Async Call 'cause it may take a long time
        /// </summary>
        /// <param name="registeredUc">The RegisteredUC For Reporting Errors, and updating Progress
        /// The RegisteredUC  contains the project info, and the Tasks loaded.  
        ///  
        /// The CurrentProject Tasks will be updated with the TFS data.</param>
        public void GrabFromTFS_Click(RegisteredUC registeredUc)
        {
            //Validation
            if (mTFSItems == null ||
                mProjectInfo.TfsItems == null ||
                mTFSItems.TFSProjectCollection == null)
            {
                Output tempOutput = new Output();
                tempOutput.Message = "No TFS Connection Established.";
                tempOutput.FilePath = tempOutput.File = "TELNETRA.Apps.ProjectManagement";
                tempOutput.TypeEnum = OutputType.Error;
                if (registeredUc.ReportErrors != null)
                {
                    registeredUc.ReportErrors(tempOutput);
                }
                return;
            }
            if (mProjectInfo.CurrentProject == null)
            {
                Output tempOutput = new Output();
                tempOutput.Message = "No Active Project. Select a Project to Upload first.";
                tempOutput.FilePath = tempOutput.File = "TELNETRA.Apps.ProjectManagement";
                tempOutput.TypeEnum = OutputType.Error;
                if (registeredUc.ReportErrors != null)
                {
                    registeredUc.ReportErrors(tempOutput);
                }
                return;
            }

            // Both collections are rebuilt on every click so items found by an earlier grab are
            // not offered twice.
            mTfsWIData = new TfsWorkItemData();
            mAllTasks = new List<ZENDELIA.Model.Management.Task>();
            if (registeredUc.DisplayWaitCursor != null)
            {
                registeredUc.DisplayWaitCursor();
            }
            if (registeredUc.ReportProgress != null)
            {
                registeredUc.ReportProgress(0, "Obtaining Work Items...");
            }
            // The query runs on a pool thread; the RegisteredUC callbacks are therefore invoked
            // from that thread, not from the UI thread.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                WorkItemStore workItemStore = mTFSItems.TFSProjectCollection.GetService<WorkItemStore>();
                foreach (ZENDELIA.Model.Management.Task t in mProjectInfo.CurrentProject.Tasks)
                {
                    // Flattens the task tree so that subtasks can match work items too; mAllTasks
                    // is passed by ref and filled in place.
                    RecusriveTasks.GetRecursiveTasks(ref mAllTasks, t);
                }
                //add any new ones
                List<WorkItem> processedWi = new List<WorkItem>();
                foreach (Microsoft.TeamFoundation.Server.ProjectInfo tfsProj in mTFSItems.TFSProjects)
                {
                    string queryString =
                        "Select [Title] from WorkItems where [System.TeamProject] = @project and [Work Item Type] = 'Task'";
                    var wiCollection = workItemStore.Query(queryString, new Dictionary<string, object> { { "project", tfsProj.Name } });
                    int wiCount = wiCollection.Count;
                    // Enumerate Work Item Collection 
                    foreach (WorkItem wi in wiCollection)
                    {
                        if (registeredUc.ReportProgress != null)
                        {
                            // Progress is the share of items already obtained, so it stays below
                            // 100 until the final report.
                            registeredUc.ReportProgress(((wiCollection.Count - wiCount) * 100.0 / wiCollection.Count), "Obtaining Work Item ID: " + wi.Id + "...");
                        }
                        // Items are compared by Id, since the store hands back a new instance for
                        // each query.
                        if (processedWi.Any(p => p.Id == wi.Id) == false)
                        {
                            UpdateAllTasks(wi, mAllTasks, mTfsWIData);
                            foreach (var relWi in wi.Links)
                            {
                                if (relWi is RelatedLink)
                                {
                                    var preworkItem = workItemStore.GetWorkItem((relWi as RelatedLink).RelatedWorkItemId);
                                    processedWi.Add(preworkItem);
                                    // A related item that matches no task is recorded with this
                                    // item's Id as its parent, so the selection form can group it.
                                    UpdateAllTasks(preworkItem, mAllTasks, mTfsWIData, wi.Id);
                                }
                            }
                        }
                        --wiCount;
                    }
                }
            }).ContinueWith((c) =>
            {
                // Runs whether the fetch succeeded or faulted; a fault is reported and ends it.
                if (registeredUc.DisplayDefaultCursor != null)
                {
                    registeredUc.DisplayDefaultCursor();
                }
                if (c.IsFaulted)
                {
                    Output tempOutput = new Output();
                    tempOutput.Message = c.Exception.InnerException.Message;
                    tempOutput.FilePath = tempOutput.File = "TELNETRA.Apps.ProjectManagement";
                    tempOutput.TypeEnum = OutputType.Error;
                    if (registeredUc.ReportErrors != null)
                    {
                        registeredUc.ReportErrors(tempOutput);
                    }
                    return;
                }
                if (registeredUc.ReportProgress != null)
                {
                    registeredUc.ReportProgress(100, "Done Obtaining Work Items!");
                }
                if (registeredUc.ModifiedProject != null)
                {
                    registeredUc.ModifiedProject(true);
                }
                // The selection form opens only when at least one work item matched no task in the
                // plan.
                if (mTfsWIData.TfsWorkItems.Count > 0)
                {
                    this.ShowNewWI();
                }
            });
        }

        /// <summary>
        /// This method shows the WI select form (Only old projects will have to be merged with
        /// new work items.
        /// </summary>
        private void ShowNewWI()
        {
            //Thread Safe Cross Thread Function Call!
            if (Dispatcher.CurrentDispatcher == mMyDispatcher)
            {
                // ShowDialog blocks until the user closes the form.
                WISelect displayWi = new WISelect(mProjectInfo, mTfsWIData.TfsWorkItems, mAllTasks);
                displayWi.ShowDialog();
            }
            else
            {
                // A synchronous Invoke, so the continuation thread waits until the dialog is
                // closed on the UI thread.
                mMyDispatcher.Invoke(new Action(this.ShowNewWI));
            }
        }

        /// <summary>
        /// This method recursively updates all tasks information found in TFS.
        /// </summary>
        /// <param name="wi">The WorkItem</param>
        /// <param name="allTasks">All tasks should have been saved to current project first.</param>
        /// <param name="tfsWIData">The tfs wi data.</param>
        /// <param name="parentWI">The Parent Task's Work Item</param>
        private void UpdateAllTasks(WorkItem wi, List<ZENDELIA.Model.Management.Task> allTasks, TfsWorkItemData tfsWIData, int parentWI = int.MinValue)
        {
            // Stays true until some task links to this work item's Id; only unmatched items are
            // queued for selection.
            bool newTask = true;
            //loop through all tasks with the recursive tasks.
            //update task with new information
            //VSTS or TELNETRA field wins.
            {
                foreach (ZENDELIA.Model.Management.Task t in allTasks)
                {
                    if (t.SourceControlLinkage != null && t.SourceControlLinkage.Count > 0)
                    {
                        foreach (var scd in t.SourceControlLinkage)
                        {
                            //now update.
                            if (scd.SourceControlID == wi.Id)
                            {
                                newTask = false;
                                if (wi.Fields.Contains("Microsoft.VSTS.CMMI.Blocked"))
                                {
                                    // Blocked is stored as the text "Yes" or "No"; anything other
                                    // than "Yes" clears the flag.
                                    scd.Block = wi.Fields["Microsoft.VSTS.CMMI.Blocked"].Value.ToString() == "Yes";
                                }
                                UpdateOrAddDataFromTFS(wi, t);
                                // Stops at the task's first link with this Id; every other task
                                // linked to the same Id is updated too.
                                break;
                            }
                        }

                    }
                }
            }
            if (newTask == false) return;

            tfsWIData.TfsWorkItems.Add(new TfsWorkItemData.TfsWorkItem()
            {
                ID = wi.Id,
                AssignedTo = wi.Fields["System.AssignedTo"].Value.ToString(),
                Title = wi.Title,
                Description = wi.Description,
                TheWorkItem = wi,
                ParentId = parentWI
            });
        }

        /// <summary>
        /// This method updates the TELNETRA with the Task new information.  Or adds the information.  
        /// 
        /// Note a TFS Task which is an epic might very well be four seperate TELNETRA tasks.  Similar to what was available in 
        /// TFS.
        /// </summary>
        /// <param name="wi">The Work Item.</param>
        /// <param name="t">The task optional if new.</param>
        /// <returns>The New or Updated task.</returns>
        internal ZENDELIA.Model.Management.Task UpdateOrAddDataFromTFS(WorkItem wi, ZENDELIA.Model.Management.Task t = null)
        {
            // The new-task path runs only when no task is passed in; UpdateAllTasks always passes
            // one.
            bool newTask = false;
            if (t == null)
            {
                newTask = true;
                t = new ZENDELIA.Model.Management.Task();
                t.IsDrawn = true;
                t.SourceControlLinkage.Add(new SourceControlData() { SourceControlID = wi.Id });
            }
            // Values from the server are loaded, not edited.
            t.Loading = true;
            t.Name = wi.Title;
            // Descriptions are stored as HTML on the server; tags are stripped before storing the
            // text on the task.
            t.Description = HtmlRemoval.StripTagsRegex(wi.Description);
            // For each value the TELNETRA field wins, then the standard scheduling field, then
            // creation date; if none exists the task keeps its old value.
            if (wi.Fields.Contains("TELNETRA.StartDate"))
            {
                // DateTime.Parse uses the current culture, so the string form of the field value
                // must parse in that culture.
                t.StartDate = DateTime.Parse(wi.Fields["TELNETRA.StartDate"].Value.ToString());
            }
            else if (wi.Fields.Contains("Microsoft.VSTS.Scheduling.StartDate"))
            {
                t.StartDate = DateTime.Parse(wi.Fields["Microsoft.VSTS.Scheduling.StartDate"].Value.ToString());
            }
            else if (wi.Fields.Contains("System.CreatedDate"))
            {
                t.StartDate = DateTime.Parse(wi.Fields["System.CreatedDate"].Value.ToString());
            }

            if (wi.Fields.Contains("TELNETRA.ExpectedEffort"))
            {
                t.Hours = Double.Parse(wi.Fields["TELNETRA.ExpectedEffort"].Value.ToString());
            }
            else if (wi.Fields.Contains("Microsoft.VSTS.Scheduling.OriginalEstimate"))
            {
                t.Hours = Double.Parse(wi.Fields["Microsoft.VSTS.Scheduling.OriginalEstimate"].Value.ToString());
            }

            if (wi.Fields.Contains("TELNETRA.CurrentEffort"))
            {
                t.CurrentEffort = Double.Parse(wi.Fields["TELNETRA.CurrentEffort"].Value.ToString());
            }
            else if (wi.Fields.Contains("Microsoft.VSTS.Scheduling.CompletedWork"))
            {
                t.CurrentEffort = Double.Parse(wi.Fields["Microsoft.VSTS.Scheduling.CompletedWork"].Value.ToString());
            }

            if (wi.Fields.Contains("TELNETRA.ExpectedCompletionDate"))
            {
                t.ExpectedCompletionDate = DateTime.Parse(wi.Fields["TELNETRA.ExpectedCompletionDate"].Value.ToString());
            }

            // The assigned list is cleared only the first time a task is updated from the server;
            // later updates add to it, so links to several items can give several assignees.
            if (!t.UpdatingFromSourceControl)
            {
                t.UpdatingFromSourceControl = true;
                t.AssignedPersonnel = new System.Collections.ObjectModel.ObservableCollection<Guid>();
            }
            GetAssignedTo(wi, t, mProjectInfo.CurrentProject, newTask);

            GetState(wi, t);
            t.Loading = false;

            return t;
        }
        /// <summary>
        /// This method gets assigned to
        /// </summary>
        /// <param name="wi">The work item.</param>
        /// <param name="t">The task</param>
        /// <param name="proj">The Project</param>
        /// <param name="newTask">true if New Task</param>
        private void GetAssignedTo(WorkItem wi, ZENDELIA.Model.Management.Task t, ZENDELIA.Model.Management.Project proj, bool newTask)
        {
            foreach (var g in proj.Groups)
            {
                foreach (var gi in g.Personel)
                {
                    foreach (var p in gi.Personel)
                    {
                        // People are matched by their TFS identity text, so it has to equal the
                        // AssignedTo display value exactly.
                        if (p.TFSIdentity == wi.Fields["System.AssignedTo"].Value.ToString())
                        {
                            if (!t.AssignedPersonnel.Contains(p.PersonGuid))
                            {
                                t.AssignedPersonnel.Add(p.PersonGuid);
                                // Only a task created from this item has its first link's person
                                // set; existing links keep their person.
                                if (newTask) t.SourceControlLinkage[0].AssignedPerson = p.PersonGuid;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method gets the state of the object
        /// </summary>
        /// <param name="wi">The work item.</param>
        /// <param name="t">The Task</param>
        private void GetState(WorkItem wi, ZENDELIA.Model.Management.Task t)
        {
            // Both the CMMI/Agile names and the Scrum names are mapped; any other state leaves the
            // task's state unchanged.
            switch (wi.Fields["System.State"].Value.ToString())
            {
                case "Proposed":
                case "To Do":
                    t.TasksState = TaskState.NotStarted;
                    break;
                case "Active":
                case "In Progress":
                    t.TasksState = TaskState.Running;
                    break;
                case "Closed":
                case "Done":
                    t.TasksState = TaskState.Complete;
                    // Completion date is set only for closed items that carry a ClosedDate field.
                    if (wi.Fields.Contains("Microsoft.VSTS.Common.ClosedDate"))
                    {
                        t.ActualCompletionDate = DateTime.Parse(wi.Fields["Microsoft.VSTS.Common.ClosedDate"].Value.ToString());
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
