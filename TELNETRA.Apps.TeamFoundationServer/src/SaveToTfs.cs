/*
 * Writes a project's tasks back to TFS work items on a background task, using the same field
 * precedence as the load path. SaveTFS flattens the project's task tree. A task with no links gets
 * new work items through AddNewWI. For a linked task, each link with update flags set has its item
 * looked up in each selected team project; the flagged values are copied over through
 * UpdateAssignedTo, UpdateState and direct field writes, then the item is validated and saved. The
 * error flag and a single Output object are captured by both the background work and its
 * continuation, which restores the cursor, reports 100 percent and reports the stored message if
 * anything failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using TELNETRA.Apps.ProjectManagement;
using ProjectInfo = TELNETRA.Apps.ProjectManagement.ProjectInfo;
using Task = System.Threading.Tasks.Task;
using TELNETRA.ZENDELIA.Model;
using TELNETRA.Apps.TeamFoundationServer.Model;
using TELNETRA.ZENDELIA.Model.Management;
using TELNETRA.Display.Windows.WPFModel;

namespace TELNETRA.Apps.TeamFoundationServer
{
    /// <summary>
    /// Holds the connection the user chose and the project info; SaveTFS is the public entry, and
    /// each call starts its own background task.
    /// </summary>
    public class SaveToTfs
    {

        /// <summary>
        /// The Current Project info
        /// </summary>
        ProjectInfo mProjectInfo;

        /// <summary>
        /// The TFS Items available from user
        /// </summary>
        TFSItems mTFSItems;

        /// <summary>
        /// Only stores the references; nothing is checked here, and SaveTFS reads the collection
        /// and project list from them only when the background work runs.
        /// </summary>
        public SaveToTfs(TFSItems tfsItems, ProjectInfo projectInfo)
        {
            mTFSItems = tfsItems;
            mProjectInfo = projectInfo;
        }
        
        /// <summary>
        /// Saves the  TFS. This method is similar to the other load as it is called from the RegisteredUC component.
        /// </summary>
        /// <param name="registeredUC">The registered UserControl.</param>
        /// <param name="proj">The Project.</param>
        public void SaveTFS(RegisteredUC registeredUC, ZENDELIA.Model.Management.Project proj)
        {
            // Shared with the continuation: it is set by the background work on a failed
            // validation and by the continuation on a fault, so one report is made at the end if
            // it is true.
            bool error = false;
            // One Output serves the whole save; each failure overwrites its fields, so the final
            // report carries only the last message written.
            Output output = new Output();
            if (registeredUC.DisplayWaitCursor != null)
            {
                registeredUC.DisplayWaitCursor();
            }
            if (registeredUC.ReportProgress != null)
            {
                registeredUC.ReportProgress(0, "Saving Tasks to Work Items...");
            }
            // The server work runs off the calling thread, so the callbacks on registeredUC inside
            // it are invoked from that background thread.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {

                // Obtained once per save and shared by every update query and by AddNewWI when it
                // creates items.
                WorkItemStore workItemStore = mTFSItems.TFSProjectCollection.GetService<WorkItemStore>();
                // Built fresh on each call; RecusriveTasks flattens nested tasks into it, so child
                // tasks are saved as well as top-level ones.
                List<ZENDELIA.Model.Management.Task> allTasks = new List<ZENDELIA.Model.Management.Task>();
                foreach (ZENDELIA.Model.Management.Task t in proj.Tasks)
                {
                    RecusriveTasks.GetRecursiveTasks(ref allTasks, t);
                }

                // Counts down per task; progress is the share of tasks already saved, so it stays
                // below 100 until the final report.
                int taskCount = allTasks.Count;
                foreach (ZENDELIA.Model.Management.Task t in allTasks)
                {
                    // Example: with 4 tasks this reports 0, 25, 50 and 75 before the continuation
                    // reports 100; an empty list never enters the loop, so the division by Count
                    // is never reached.
                    registeredUC.ReportProgress(((allTasks.Count - taskCount) * 100.0 / allTasks.Count), "Saving Task:" +
                        t.Name + "to Work Item...");
                    // A task with no link has never been sent to TFS, so items are created for it
                    // instead of updated.
                    if (t.SourceControlLinkage == null ||
                        t.SourceControlLinkage.Count == 0)
                    {
                        // No Id is passed, so the first item AddNewWI creates becomes the one the
                        // others for this task link to.
                        this.AddNewWI(workItemStore, t, proj, registeredUC);
                    }
                    else
                    {
                        // A copy is walked, since AddNewWI adds links to the task.
                        foreach (var scd in t.SourceControlLinkage.ToList())
                        {
                            // Only flagged values are written, so fields changed on the server but
                            // not locally keep their server values; a link with no flag set is
                            // skipped unless it is marked AddAsNew.
                            if (scd.UpdateAssignedPersonnel ||
                                scd.UpdateExpectedCompletionDate ||
                                scd.UpdateCurrentEffort ||
                                scd.UpdateHours ||
                                scd.UpdateState ||
                                scd.UpdateTaskName ||
                                scd.UpdateDescription ||
                                scd.UpdateStartDate)
                            {
                                // The same Id is looked up in each selected team project; a team
                                // project that does not own the item returns an empty collection
                                // and nothing happens for it.
                                foreach (Microsoft.TeamFoundation.Server.ProjectInfo tfsProj in mTFSItems.TFSProjects)
                                {
                                    string queryString =
                                        "Select [Title] from WorkItems where ID = @id and [System.TeamProject] = @project";
                                    var wiCollection = workItemStore.Query(queryString,
                                        new Dictionary<string, object> { { "id", scd.SourceControlID }, { "project", tfsProj.Name } });
                                    // The query filters on a single Id, so at most one item per
                                    // team project is expected in this loop.
                                    foreach (WorkItem wi in wiCollection)
                                    {
                                        if (scd.UpdateAssignedPersonnel)
                                        {
                                            this.UpdateAssignedTo(wi, scd, proj);
                                        }
                                        if (scd.UpdateState)
                                        {
                                            // Runs before the remaining fields are written, so the
                                            // validation trials inside UpdateState judge the state
                                            // against the other fields as they were loaded.
                                            this.UpdateState(wi, t);
                                        }
                                        if (scd.UpdateHours)
                                        {
                                            // Each value goes to the TELNETRA field if the item type
                                            // has it, else to the standard scheduling field,
                                            // mirroring the load order.
                                            if (wi.Fields.Contains("TELNETRA.ExpectedEffort"))
                                            {
                                                wi.Fields["TELNETRA.ExpectedEffort"].Value = t.Hours;
                                            }
                                            else if (wi.Fields.Contains("Microsoft.VSTS.Scheduling.OriginalEstimate"))
                                            {
                                                wi.Fields["Microsoft.VSTS.Scheduling.OriginalEstimate"].Value = t.Hours;
                                            }
                                        }
                                        if (scd.UpdateCurrentEffort)
                                        {
                                            if (wi.Fields.Contains("TELNETRA.CurrentEffort"))
                                            {
                                                wi.Fields["TELNETRA.CurrentEffort"].Value = t.CurrentEffort;
                                            }
                                            else if (wi.Fields.Contains("Microsoft.VSTS.Scheduling.CompletedWork"))
                                            {
                                                wi.Fields["Microsoft.VSTS.Scheduling.CompletedWork"].Value = t.CurrentEffort;
                                            }
                                        }
                                        if (scd.UpdateExpectedCompletionDate)
                                        {
                                            if (wi.Fields.Contains("TELNETRA.ExpectedCompletionDate"))
                                            {
                                                wi.Fields["TELNETRA.ExpectedCompletionDate"].Value = t.ExpectedCompletionDate;
                                            }
                                        }
                                        // Blocked is only ever set to "Yes" here; a link whose
                                        // Block is false leaves the server value as it was.
                                        if (scd.Block)
                                        {
                                            if (wi.Fields.Contains("Microsoft.VSTS.CMMI.Blocked"))
                                            {
                                                wi.Fields["Microsoft.VSTS.CMMI.Blocked"].Value = "Yes";
                                            }
                                        }

                                        if (scd.UpdateTaskName)
                                        {
                                            wi.Title = t.Name;
                                        }
                                        if (scd.UpdateDescription)
                                        {
                                            wi.Description = t.Description;
                                        }
                                        if (scd.UpdateStartDate)
                                        {
                                            if (wi.Fields.Contains("TELNETRA.StartDate"))
                                            {
                                                wi.Fields["TELNETRA.StartDate"].Value = t.StartDate;
                                            }
                                            else if (wi.Fields.Contains("Microsoft.VSTS.Scheduling.StartDate"))
                                            {
                                                wi.Fields["Microsoft.VSTS.Scheduling.StartDate"].Value = t.StartDate;
                                            }
                                        }
                                        try
                                        {
                                            // Validate returns the fields that break the item
                                            // type's rules; a non-empty list reports the error at
                                            // once and skips Save, so none of this item's edits
                                            // reach the server.
                                            var vals = wi.Validate();
                                            if (vals.Count > 0)
                                            {
                                                error = true;
                                                output.Message = "The workItem threw a ValidationException. Cannot save Work Item #" + wi.Id;                                                                                               
                                                output.FilePath = output.File = "TELNETRA.Apps.ProjectManagement";
                                                output.TypeEnum = OutputType.Error;
                                                registeredUC.ReportErrors(output);
                                            }
                                            else
                                            {
                                                wi.Save();
                                            }

                                        }
                                        catch (ValidationException)
                                        {
                                            // A ValidationException from Save is only recorded in
                                            // the shared output, to be reported by the
                                            // continuation, unlike the non-empty list above, which
                                            // is reported at once.
                                            error = true;
                                            output.Message = "The workItem threw a ValidationException. Cannot save Work Item #" + wi.Id;
                                            output.FilePath = output.File = "TELNETRA.Apps.ProjectManagement";
                                            output.TypeEnum = OutputType.Error;
                                        }
                                    }
                                }
                            }
                            else if (scd.AddAsNew)
                            {
                                // The new items are linked to the Id of the task's first link, so
                                // on the server they appear as related to the item that already
                                // exists.
                                this.AddNewWI(workItemStore, t, proj, registeredUC, t.SourceControlLinkage[0].SourceControlID);
                            }
                        }
                    }
                    // Decremented after each task, so the next progress report counts this one as
                    // done.
                    --taskCount;
                }

            }).ContinueWith((t) =>
            {
                // The continuation runs after the background work ends, whether it finished or
                // faulted, so the wait cursor is restored in both cases.
                if (registeredUC.DisplayDefaultCursor != null)
                {
                    registeredUC.DisplayDefaultCursor();
                }
                // A fault of the background task is reported like a validation error.
                if (t.IsFaulted)
                {
                    // The inner exception is used because StartNew wraps whatever the work threw
                    // in an AggregateException.
                    error = true;
                    output.Message = t.Exception.InnerException.Message;
                    output.FilePath = output.File = "TELNETRA.Apps.ProjectManagement";
                    output.TypeEnum = OutputType.Error;
                }
                if (registeredUC.ReportProgress != null)
                {
                    registeredUC.ReportProgress(100, "Done Saving Work Items!");
                }
                // If a validation failure and a fault both happened, the fault's message has
                // overwritten the shared output, so only it is reported.
                if (error)
                {
                    registeredUC.ReportErrors(output);
                }
            });
        }

        /// <summary>
        /// This method adds a new work item in TFS.
        /// </summary>
        /// <param name="workItemStore">The work item store.</param>
        /// <param name="t">The TELNETRA Task.</param>
        /// <param name="proj">The TELNETRA Project.</param>
        /// <param name="registeredUc">The RegisteredUC for reporting info.</param>
        /// <param name="firstWI">The WorkItem available for linking (should contain MinValue if none required).</param>
        private void AddNewWI(WorkItemStore workItemStore, ZENDELIA.Model.Management.Task t, ZENDELIA.Model.Management.Project proj, RegisteredUC registeredUc,
            int firstWI = int.MinValue)
        {
            // One Task work item is created for each selected team project and each project person
            // assigned to the task, assigned to that person's TFS identity, so three assignees in
            // one team project give three items. When no Id is passed in, the first saved item's
            // Id becomes firstWI and every later one is linked to it. A task with no assignee
            // found in the groups creates nothing.
            foreach (Microsoft.TeamFoundation.Server.ProjectInfo tfsProj in mTFSItems.TFSProjects)
            {
                // The team project and its "Task" work item type are looked up by name in the
                // store.
                Microsoft.TeamFoundation.WorkItemTracking.Client.Project project = workItemStore.Projects[tfsProj.Name];
                WorkItemType taskWorkItem = project.WorkItemTypes["Task"];
                foreach (var g in proj.Groups)
                {
                    foreach (var gi in g.Personel)
                    {
                        foreach (var p in gi.Personel)
                        {
                            if (t.AssignedPersonnel.Contains(p.PersonGuid))
                            {
                                WorkItem newWI = new WorkItem(taskWorkItem)
                                {
                                    Title = t.Name,
                                    Description = t.Description
                                };
                                // Same precedence as the update path: the TELNETRA field if the
                                // item type defines it, otherwise the standard scheduling field.
                                if (newWI.Fields.Contains("TELNETRA.StartDate"))
                                {
                                    newWI.Fields["TELNETRA.StartDate"].Value = t.StartDate;
                                }
                                else if (newWI.Fields.Contains("Microsoft.VSTS.Scheduling.StartDate"))
                                {
                                    newWI.Fields["Microsoft.VSTS.Scheduling.StartDate"].Value = t.StartDate;
                                }
                                if (newWI.Fields.Contains("TELNETRA.ExpectedEffort"))
                                {
                                    newWI.Fields["TELNETRA.ExpectedEffort"].Value = t.Hours;
                                }
                                else if (newWI.Fields.Contains("Microsoft.VSTS.Scheduling.OriginalEstimate"))
                                {
                                    newWI.Fields["Microsoft.VSTS.Scheduling.OriginalEstimate"].Value = t.Hours;
                                }
                                if (newWI.Fields.Contains("TELNETRA.CurrentEffort"))
                                {
                                    newWI.Fields["TELNETRA.CurrentEffort"].Value = t.CurrentEffort;
                                }
                                else if (newWI.Fields.Contains("Microsoft.VSTS.Scheduling.CompletedWork"))
                                {
                                    newWI.Fields["Microsoft.VSTS.Scheduling.CompletedWork"].Value = t.CurrentEffort;
                                }
                                if (newWI.Fields.Contains("Microsoft.VSTS.Scheduling.RemainingWork"))
                                {
                                    // Derived rather than stored: Hours 10 and CurrentEffort 4
                                    // give 6; a CurrentEffort above Hours gives a negative value.
                                    newWI.Fields["Microsoft.VSTS.Scheduling.RemainingWork"].Value =
                                        t.Hours - t.CurrentEffort;
                                }
                                if (newWI.Fields.Contains("TELNETRA.ExpectedCompletionDate"))
                                {
                                    newWI.Fields["TELNETRA.ExpectedCompletionDate"].Value = t.ExpectedCompletionDate;
                                }
                                // Each item is assigned to exactly one person, which is why one
                                // item is made per assignee.
                                newWI.Fields["System.AssignedTo"].Value = p.TFSIdentity;

                                try
                                {
                                    var vals = newWI.Validate();
                                    // The first Save creates the item on the server and gives it
                                    // the Id that the link logic and the task's new link below
                                    // depend on.
                                    newWI.Save();
                                    // The state is chosen once the item exists; the second Save
                                    // then stores the state together with any link.
                                    this.UpdateState(newWI, t);
                                    // When no Id was given, the first item made becomes the
                                    // anchor, so items for later assignees or team projects link
                                    // to it rather than to each other.
                                    if (firstWI != int.MinValue)
                                    {
                                        newWI.Links.Add(new RelatedLink(firstWI));
                                    }
                                    else
                                    {
                                        firstWI = newWI.Id;
                                    }
                                    newWI.Save();
                                    if (t.SourceControlLinkage == null)
                                    {
                                        t.SourceControlLinkage = new List<SourceControlData>();
                                    }
                                    // Each created item is recorded on the task together with the
                                    // person it was made for, so later saves reach it through the
                                    // update path instead of creating it again.
                                    t.SourceControlLinkage.Add(new SourceControlData() { SourceControlID = newWI.Id, AssignedPerson = p.PersonGuid });
                                    // The project file was written before this link came, so the
                                    // project is marked modified to keep it at the next save.
                                    if (registeredUc.ModifiedProject != null)
                                    {
                                        registeredUc.ModifiedProject(true);
                                    }

                                }
                                catch (ValidationException)
                                {
                                    Console.WriteLine("The workItem threw a ValidationException.");
                                    Output tempOutput = new Output();
                                    tempOutput.Message = "The workItem threw a ValidationException. Cannot save Work Item # " + newWI.Id;
                                    tempOutput.FilePath = tempOutput.File = "TELNETRA.Apps.ProjectManagement";
                                    tempOutput.TypeEnum = OutputType.Error;
                                    registeredUc.ReportErrors(tempOutput);
                                }
                                catch
                                {
                                    // Any other failure is reported at once with the item's Id,
                                    // and the loop goes on to the next assigned person.
                                    Output tempOutput = new Output();
                                    tempOutput.Message = "Error saving Work Item # " + newWI.Id;
                                    tempOutput.FilePath = tempOutput.File = "TELNETRA.Apps.ProjectManagement";
                                    tempOutput.TypeEnum = OutputType.Error;
                                    registeredUc.ReportErrors(tempOutput);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method updates the assigned to person name field in TFS from TELNETRA.
        /// </summary>
        /// <param name="wi">WorkItem being updated.</param>
        /// <param name="scd">The SCD.</param>
        /// <param name="proj">THe Project.</param>
        private void UpdateAssignedTo(WorkItem wi, SourceControlData scd, ZENDELIA.Model.Management.Project proj)
        {
            // Walks every group's people for the person whose Guid is on the link and writes that
            // person's TFS identity; with no match the field stays as it was, and with several
            // matches the last one found is written.
            foreach (var g in proj.Groups)
            {
                foreach (var gi in g.Personel)
                {
                    foreach (var p in gi.Personel)
                    {
                        if (p.PersonGuid == scd.AssignedPerson)
                        {
                            wi.Fields["System.AssignedTo"].Value = p.TFSIdentity;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method updates the State from TFS from the information in TELNETRA (Task).
        /// </summary>
        /// <param name="wi">WorkItem being updated.</param>
        /// <param name="t">The Task.</param>
        private void UpdateState(WorkItem wi, ZENDELIA.Model.Management.Task t)
        {
            System.Collections.ArrayList vals = new System.Collections.ArrayList();
            // Each state tries names in order and keeps the first that validates; for NotStarted
            // that is "To Do", then "Proposed" if validation fails, then "Active" with no further
            // check. Any other TaskState leaves the state field untouched.
            switch (t.TasksState)
            {
                case TaskState.NotStarted:
                    wi.Fields["System.State"].Value = "To Do";
                    vals = wi.Validate();
                    if (vals.Count > 0)
                    {
                        wi.Fields["System.State"].Value = "Proposed";
                        vals = wi.Validate();
                        if (vals.Count > 0)
                        {
                            wi.Fields["System.State"].Value = "Active";
                        }
                    }
                    break;
                case TaskState.Running:
                    // Falls back to "Active" without validating it, so a rejected name shows up
                    // only at the caller's own Validate or Save.
                    wi.Fields["System.State"].Value = "In Progress";
                    vals = wi.Validate();
                    if (vals.Count > 0)
                    {
                        wi.Fields["System.State"].Value = "Active";
                    }
                    break;
                case TaskState.Complete:
                    // Tries "Done" first and falls back to "Closed" unvalidated; in AddNewWI any
                    // failure here is caught by its general handler and reported for this item.
                    wi.Fields["System.State"].Value = "Done";
                    vals = wi.Validate();
                    if (vals.Count > 0)
                    {
                        wi.Fields["System.State"].Value = "Closed";
                    }
                    break;
            }
        }
    }
}
