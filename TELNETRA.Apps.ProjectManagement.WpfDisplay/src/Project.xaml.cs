/*
 * Loads and saves the project list held in the shared ProjectInfo singleton as XML in the project
 * file, and drives the project list view, its ribbon buttons and the switch to the team view. A
 * save writes the current project first, then every other visible and hidden project. Each of
 * those writes re-reads and re-saves the file, and a Reset flag decides whether the Projects and
 * TaskSettings elements are emptied before the next project is appended. A load clears the shared
 * state and rebuilds projects from the TeamManagement element, then an AfterProjectLoad pass links
 * tasks to people by Guid and offers a login. Dependent tasks are written and read recursively,
 * nested under their parent task. The ribbon buttons are built once with their handlers attached;
 * ResyncEvents and ReleaseEvents add and remove the routed handlers, and the TfsItems buttons find
 * their worker classes by type name through reflection.
 */
using TELNETRA.Display.Windows.WPFModel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using Task = TELNETRA.ZENDELIA.Model.Management.Task;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    /// <summary>
    /// Interaction logic for Project.xaml
    /// </summary>
    public partial class Project : TELNETRAUserControl
    {
        /// <summary>
        /// Shared singletons: RegisteredUC supplies the ReportErrors and ModifiedProject callbacks
        /// used throughout this class, and CommonEvents supplies the handlers that most ribbon
        /// buttons share with other views.
        /// </summary>
        private RegisteredUC mRegisteredUC = RegisteredUC.Instance;
        CommonEvents mCommonEvents = CommonEvents.Instance;
        /// <summary>
        /// Set from ProjectInfo.Instance in the constructor. It holds the project list, current
        /// project, hidden projects, logged-in person, back and forward stacks and the
        /// TfsItems/TfsConnection pair, so every holder of the same instance sees these changes.
        /// </summary>
        private ProjectInfo mProjectInfo;
        /// <summary>
        /// Replaced by a new TeamManagement each time a project is opened or created, just before
        /// the display swaps to it.
        /// </summary>
        TeamManagement teamManagement = new TeamManagement();
        /// <summary>
        /// Source of the ribbon labels and images; only the Text and Source of its controls are
        /// read, when the buttons are built.
        /// </summary>
        RibbonButtons mRibbonButtons = new RibbonButtons();
        /// <summary>
        /// Path of the project file last loaded or saved. It stays empty until one of those runs,
        /// and SaveXml_Pressed refuses to export while it is empty.
        /// </summary>
        private string mDefaultProjPathXml = "";
        /// <summary>
        /// Dispatcher of the thread that created this control, captured once at construction.
        /// </summary>
        Dispatcher mMyDispatcher;

        /// <summary>
        /// Sets the tab metadata, builds the ribbon buttons with their handlers attached, binds the
        /// list view to the shared Projects collection and subscribes to the host's save and load
        /// events. ProjectLoad builds every project first, and AfterProjectLoad then links tasks to
        /// people once all groups exist.
        /// </summary>
        public Project()
        {
            InitializeComponent();
            mProjectInfo = ProjectInfo.Instance;
            AddTab = true;
            CleanName = "Project Management";
            Name = "ProjectManagement";
            LeftSide = true;
            ClosedRibbonButton = SetClosedRibbonButton();
            RibbonButtons = SetGenericRibbonButtons();

            // Binding to the shared collection itself lets adds and removes show in the list;
            // other handlers later set DataContext to null and back to force a rebind.
            lvProjects.DataContext = mProjectInfo.Projects;

            // A ModifiedProject raised on CommonEvents is passed on to RegisteredUC as a modified
            // flag of true.
            mCommonEvents.ModifiedProject += mCommonEvents_ModifiedProject;
            SaveFired += SaveProject;
            ProjectLoad += LoadProject;
            AfterProjectLoad += AfterLoadProject;

            mMyDispatcher = Dispatcher.CurrentDispatcher;
        }

        #region Save - Methods

        #region Save - Events

        /// <summary>
        /// Handler for SaveFired; the sender must be a ProjectInfo carrying the target path. Trace
        /// with current project A and others B and C: A is written with Reset true, which empties
        /// Projects and TaskSettings before appending A. Reset then becomes false because a current
        /// project exists, so B and C are appended after A. With no current project and only B, the
        /// first call writes nothing, Reset becomes true, and B's write empties the old list before
        /// adding B.
        /// </summary>
        private void SaveProject(object sender, RoutedEventArgs e)
        {
            Display.Windows.WPFModel.ProjectInfo pInfo = sender as Display.Windows.WPFModel.ProjectInfo;

            // Starts true so that the current project's write replaces whatever projects the file
            // already held.
            bool Reset = true;

            // Each SaveDefaultXml call loads, edits and saves the whole file, so the file is read
            // and written once per project saved.
            SaveDefaultXml(pInfo.ProjectFullPath, mProjectInfo.CurrentProject, ref Reset);

            // With no current project, the first project written clears the old ones.
            Reset = mProjectInfo.CurrentProject == null;

            // The projects a login hides are written too.
            foreach (ZENDELIA.Model.Management.Project proj in mProjectInfo.Projects.Concat(mProjectInfo.HiddenProjects))
            {
                // The current project was written first; skipping it here keeps it from appearing
                // twice in the file.
                if (proj != mProjectInfo.CurrentProject)
                {
                    SaveDefaultXml(pInfo.ProjectFullPath, proj, ref Reset);
                    // After the first write only appends follow, so the list built so far in the
                    // file is kept.
                    Reset = false;
                }
            }

            // With no project left, the file keeps no projects.
            if (Reset && File.Exists(pInfo.ProjectFullPath))
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading does not fetch DTDs or other external resources that
                // the file refers to.
                doc.XmlResolver = null;
                doc.Load(pInfo.ProjectFullPath);
                XmlNodeList projects = doc.GetElementsByTagName("Projects");
                if (projects.Count > 0)
                {
                    // Only the children and attributes of the first Projects element are removed;
                    // TaskSettings and the rest of the file stay as they were.
                    projects[0].RemoveAll();
                    doc.Save(pInfo.ProjectFullPath);
                }
            }
        }

        /// <summary>
        /// Writes one project into the file at projPath, under TELNETRAProject/TeamManagement, and
        /// creates TeamManagement, TaskSettings and Projects when they are absent. A null project
        /// does nothing. A file that does not exist skips the XML step, but the TfsItems save below
        /// can still run. When the elements exist and Reset is true, both TaskSettings and Projects
        /// are emptied first. The branches that create elements force Reset to false and hand that
        /// value back through the ref parameter.
        /// </summary>
        public void SaveDefaultXml(string projPath, ZENDELIA.Model.Management.Project proj, ref bool Reset)
        {
            if (proj != null)
            {
                // Remembers the path so that a later export in SaveXml_Pressed can find the same
                // file.
                mDefaultProjPathXml = projPath;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (File.Exists(mDefaultProjPathXml))
                {
                    doc.Load(mDefaultProjPathXml);

                    XmlNode teamManNode, taskSettingsNode, projectNode;

                    // GetElementsByTagName searches the whole document, so the first
                    // TeamManagement element anywhere in the file is the one used.
                    if (doc.GetElementsByTagName("TeamManagement") != null && doc.GetElementsByTagName("TeamManagement").Count > 0)
                    {
                        teamManNode = doc.GetElementsByTagName("TeamManagement")[0];
                        if (doc.GetElementsByTagName("TaskSettings") != null && doc.GetElementsByTagName("TaskSettings").Count > 0)
                        {
                            // Existing settings are written again from CanvasDraw; with Reset
                            // true, the old children and attributes are dropped first.
                            AppendTaskSettingsToXml(doc, doc.GetElementsByTagName("TaskSettings")[0], Reset);
                        }
                        else
                        {
                            // A newly created TaskSettings element is empty, so it is filled
                            // without a reset before being attached.
                            taskSettingsNode = doc.CreateNode(XmlNodeType.Element, "TaskSettings", null);
                            AppendTaskSettingsToXml(doc, taskSettingsNode, false);
                            teamManNode.AppendChild(taskSettingsNode);
                        }

                        if (doc.GetElementsByTagName("Projects") != null && doc.GetElementsByTagName("Projects").Count > 0)
                        {
                            AppendProjectToXml(doc, doc.GetElementsByTagName("Projects")[0], proj, Reset);
                        }
                        else
                        {
                            projectNode = doc.CreateNode(XmlNodeType.Element, "Projects", null);
                            // A newly created Projects element has nothing to clear, so Reset is
                            // turned off for it and for the caller.
                            Reset = false;
                            AppendProjectToXml(doc, projectNode, proj, Reset);
                            teamManNode.AppendChild(projectNode);
                        }
                    }
                    else
                    {
                        // There is no TeamManagement element yet, so the whole subtree is built
                        // fresh and attached under the first TELNETRAProject element, which the
                        // file must already contain.
                        teamManNode = doc.CreateNode(XmlNodeType.Element, "TeamManagement", null);
                        Reset = false;
                        taskSettingsNode = doc.CreateNode(XmlNodeType.Element, "TaskSettings", null);
                        AppendTaskSettingsToXml(doc, taskSettingsNode, Reset);
                        teamManNode.AppendChild(taskSettingsNode);
                        projectNode = doc.CreateNode(XmlNodeType.Element, "Projects", null);
                        AppendProjectToXml(doc, projectNode, proj, Reset);
                        teamManNode.AppendChild(projectNode);
                        doc.GetElementsByTagName("TELNETRAProject")[0].AppendChild(teamManNode);
                    }

                    // Saved once per call, after the project's element is in place.
                    doc.Save(mDefaultProjPathXml);
                }

                // The TfsItems save runs only for projects with at least one task, whether or not
                // the XML part was written.
                if (mProjectInfo.TfsItems != null && proj.Tasks != null && proj.Tasks.Count > 0)
                {
                    SaveTFS(proj);
                }
            }
        }

        /// <summary>
        /// Scans the types that TfsItems reports for the first class whose full name ends in
        /// ".SaveToTfs". It builds that class with TfsConnection and the shared ProjectInfo, then
        /// calls its SaveTFS method with RegisteredUC and the project. Nothing runs unless both
        /// TfsItems and TfsConnection are set, or when no type matches, and the break limits the
        /// work to the first match.
        /// </summary>
        private void SaveTFS(ZENDELIA.Model.Management.Project proj)
        {
            if (mProjectInfo.TfsItems != null && mProjectInfo.TfsConnection != null)
            {
                Type[] types = mProjectInfo.TfsItems.GetTypes();
                foreach (Type type in types)
                {
                    if (type.IsClass)
                    {
                        if (type.FullName.EndsWith(".SaveToTfs"))
                        {
                            // Activator.CreateInstance picks the constructor that takes these two
                            // arguments and throws MissingMethodException if there is none.
                            object propertyInstance = Activator.CreateInstance(type, mProjectInfo.TfsConnection, mProjectInfo);
                            object reesult = type.InvokeMember("SaveTFS", BindingFlags.InvokeMethod, null, propertyInstance, new object[] { mRegisteredUC, proj });
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the hours per day and the working days held in CanvasDraw. Example: HoursPerDay
        /// 7.5 with WorkDays Monday to Friday gives WorkHoursPerDay with WHpD set to 7.5, and a
        /// WorkWeek element with five attributes named Monday through Friday. Those attributes
        /// carry no value, because loading reads only their names.
        /// </summary>
        private void AppendTaskSettingsToXml(XmlDocument doc, XmlNode parentNode, bool reset)
        {
            if (reset)
            {
                // RemoveAll drops the node's attributes as well as its child elements.
                parentNode.RemoveAll();
            }

            XmlNode hpdNode = doc.CreateNode(XmlNodeType.Element, "WorkHoursPerDay", null);
            XmlAttribute hpdAtt = doc.CreateAttribute("WHpD");
            // ToString follows the current culture, and loading reads this back with
            // Double.TryParse under the current culture, so the value round-trips on machines with
            // the same number format.
            hpdAtt.Value = CanvasDraw.HoursPerDay.ToString();
            hpdNode.Attributes.Append(hpdAtt);

            parentNode.AppendChild(hpdNode);

            XmlNode workWeek = doc.CreateNode(XmlNodeType.Element, "WorkWeek", null);

            foreach (DayOfWeek day in CanvasDraw.WorkDays)
            {
                // Interpolating a DayOfWeek gives the member name, such as Monday, which is
                // exactly the text AddProjectsFromXml compares attribute names against.
                XmlAttribute attribute = doc.CreateAttribute($"{day}");
                workWeek.Attributes.Append(attribute);
            }

            parentNode.AppendChild(workWeek);
        }

        /// <summary>
        /// Appends one Project element to the Projects node, emptying that node first when reset is
        /// true; this is where SaveProject's Reset flag takes effect on the project list.
        /// </summary>
        public void AppendProjectToXml(XmlDocument doc, XmlNode node, ZENDELIA.Model.Management.Project proj, bool reset)
        {
            if (reset)
                node.RemoveAll();

            AppendProjectDataToXml(doc, proj, node);
        }

        /// <summary>
        /// Builds one Project element: scalar fields become attributes, and CatchAllGroup, Groups,
        /// Tasks and four Key/Value series become child elements. This is the same shape that
        /// AddProjectsFromXml reads back. Dates and numbers go through ToString under the current
        /// culture, with no fixed format.
        /// </summary>
        private void AppendProjectDataToXml(XmlDocument doc, ZENDELIA.Model.Management.Project proj, XmlNode parentNode)
        {
            XmlNode projectNode = doc.CreateNode(XmlNodeType.Element, "Project", null);

            XmlAttribute name = doc.CreateAttribute("Name");
            name.Value = proj.Name;
            projectNode.Attributes.Append(name);

            XmlAttribute startDate = doc.CreateAttribute("StartDate");
            // Dates written with DateTime.ToString are read back with DateTime.Parse, so the round
            // trip depends on the reader using the same date format as the writer.
            startDate.Value = proj.StartDate.ToString();
            projectNode.Attributes.Append(startDate);

            XmlAttribute actualStart = doc.CreateAttribute("ActualStartDate");
            actualStart.Value = proj.ActualStartDate.ToString();
            projectNode.Attributes.Append(actualStart);

            XmlAttribute endDate = doc.CreateAttribute("EndDate");
            endDate.Value = proj.EndDate.ToString();
            projectNode.Attributes.Append(endDate);

            XmlAttribute actualEnd = doc.CreateAttribute("ActualEndDate");
            actualEnd.Value = proj.ActualEndDate.ToString();
            projectNode.Attributes.Append(actualEnd);

            XmlAttribute budget = doc.CreateAttribute("Budget");
            budget.Value = proj.Budget.ToString();
            projectNode.Attributes.Append(budget);

            XmlAttribute description = doc.CreateAttribute("Description");
            description.Value = proj.Description;
            projectNode.Attributes.Append(description);

            XmlNode catchAllGroup = doc.CreateNode(XmlNodeType.Element, "CatchAllGroup", null);
            // The catch-all group's name and items are written onto this element itself, not onto
            // a child of it.
            AppendCatchAllGroupToXml(doc, catchAllGroup, proj.CatchAllGroup);

            projectNode.AppendChild(catchAllGroup);

            XmlNode groups = doc.CreateNode(XmlNodeType.Element, "Groups", null);
            AppendGroupsToXml(doc, groups, proj.Groups);

            projectNode.AppendChild(groups);

            XmlNode tasks = doc.CreateNode(XmlNodeType.Element, "Tasks", null);
            AppendTasksToXml(doc, tasks, proj.Tasks);

            projectNode.AppendChild(tasks);

            XmlNode completedTasks = doc.CreateNode(XmlNodeType.Element, "CompletedTasks", null);

            // Each pair becomes one CompletedTask element with Key and Value attributes; for
            // example, key 3 with value 12.5 gives Key 3 and Value 12.5.
            foreach (var KeyVal in proj.CompletedTasks)
            {
                XmlNode node = doc.CreateNode(XmlNodeType.Element, "CompletedTask", null);

                XmlAttribute key = doc.CreateAttribute("Key");
                key.Value = KeyVal.Key.ToString();
                node.Attributes.Append(key);

                XmlAttribute val = doc.CreateAttribute("Value");
                val.Value = KeyVal.Value.ToString();
                node.Attributes.Append(val);

                completedTasks.AppendChild(node);
            }

            projectNode.AppendChild(completedTasks);

            XmlNode remainingEfforts = doc.CreateNode(XmlNodeType.Element, "RemainingEfforts", null);

            foreach (var KeyVal in proj.RemainingEffort)
            {
                XmlNode node = doc.CreateNode(XmlNodeType.Element, "RemainingEffort", null);

                XmlAttribute key = doc.CreateAttribute("Key");
                key.Value = KeyVal.Key.ToString();
                node.Attributes.Append(key);

                XmlAttribute val = doc.CreateAttribute("Value");
                val.Value = KeyVal.Value.ToString();
                node.Attributes.Append(val);

                remainingEfforts.AppendChild(node);
            }

            projectNode.AppendChild(remainingEfforts);

            XmlNode idealBurndown = doc.CreateNode(XmlNodeType.Element, "IdealBurndowns", null);

            // The burndown window is written only when there are ideal burndown points, so a
            // project without points stores no start or end, and on load it keeps the defaults of
            // a new Project.
            if (proj.IdealBurndown.Count > 0)
            {
                XmlAttribute start = doc.CreateAttribute("BurndownStart");
                start.Value = proj.BurndownStart.ToString();
                idealBurndown.Attributes.Append(start);

                XmlAttribute end = doc.CreateAttribute("BurndownEnd");
                end.Value = proj.BurndownEnd.ToString();
                idealBurndown.Attributes.Append(end);
            }

            foreach (var KeyVal in proj.IdealBurndown)
            {
                XmlNode node = doc.CreateNode(XmlNodeType.Element, "IdealBurndown", null);

                XmlAttribute key = doc.CreateAttribute("Key");
                key.Value = KeyVal.Key.ToString();
                node.Attributes.Append(key);

                XmlAttribute val = doc.CreateAttribute("Value");
                val.Value = KeyVal.Value.ToString();
                node.Attributes.Append(val);

                idealBurndown.AppendChild(node);
            }

            projectNode.AppendChild(idealBurndown);

            XmlNode remainingTasks = doc.CreateNode(XmlNodeType.Element, "RemainingTasks", null);

            // Same Key/Value layout as the other series, but under RemainingTask elements.
            foreach (var KeyVal in proj.RemainingTasks)
            {
                XmlNode node = doc.CreateNode(XmlNodeType.Element, "RemainingTask", null);

                XmlAttribute key = doc.CreateAttribute("Key");
                key.Value = KeyVal.Key.ToString();
                node.Attributes.Append(key);

                XmlAttribute val = doc.CreateAttribute("Value");
                val.Value = KeyVal.Value.ToString();
                node.Attributes.Append(val);

                remainingTasks.AppendChild(node);
            }

            projectNode.AppendChild(remainingTasks);

            // The Project element is attached to its parent only after all of its children are
            // built.
            parentNode.AppendChild(projectNode);
        }

        /// <summary>
        /// Writes the catch-all group's Name and GroupItems straight onto parentNode, which is the
        /// CatchAllGroup element created by AppendProjectDataToXml. The element created here is
        /// then added inside it with no content. Loading reads the outer element through
        /// LoadGroupFromXml, which looks only for GroupItems children, so the inner element is
        /// passed over.
        /// </summary>
        private void AppendCatchAllGroupToXml(XmlDocument doc, XmlNode parentNode, ZENDELIA.Model.Management.Group catchAllGroup)
        {
            XmlNode group;
            group = doc.CreateNode(XmlNodeType.Element, "CatchAllGroup", null);
            AppendGroupToXml(doc, parentNode, catchAllGroup, true);
            parentNode.AppendChild(group);
        }

        /// <summary>
        /// Writes one Group element per group, in collection order; an empty collection leaves an
        /// empty Groups element.
        /// </summary>
        private void AppendGroupsToXml(XmlDocument doc, XmlNode parentNode, ObservableCollection<ZENDELIA.Model.Management.Group> groups)
        {
            XmlNode group;
            foreach (ZENDELIA.Model.Management.Group g in groups)
            {
                group = doc.CreateNode(XmlNodeType.Element, "Group", null);
                AppendGroupToXml(doc, group, g);
                parentNode.AppendChild(group);
            }
        }

        /// <summary>
        /// Puts a Name attribute on parentNode and adds a GroupItems child holding the group's
        /// items. With CatchAll true, the name written is always CatchAll, whatever the group's own
        /// Name, so a loaded catch-all group comes back named CatchAll.
        /// </summary>
        private void AppendGroupToXml(XmlDocument doc, XmlNode parentNode, ZENDELIA.Model.Management.Group group, bool CatchAll = false)
        {
            XmlAttribute nameOfGroup = doc.CreateAttribute("Name");
            nameOfGroup.Value = CatchAll ? "CatchAll" : group.Name;

            parentNode.Attributes.Append(nameOfGroup);

            XmlNode groupItems = doc.CreateNode(XmlNodeType.Element, "GroupItems", null);
            AppendGroupItemsToXml(doc, groupItems, group);
            parentNode.AppendChild(groupItems);
        }

        /// <summary>
        /// Each item becomes a GroupItem element carrying its ObjectName and a Personel child that
        /// lists its people.
        /// </summary>
        private void AppendGroupItemsToXml(XmlDocument doc, XmlNode parentNode, ZENDELIA.Model.Management.Group group)
        {
            XmlNode gi;
            XmlNode groupItems;
            foreach (ZENDELIA.Model.Management.GroupItems gItems in group.Personel)
            {
                gi = doc.CreateNode(XmlNodeType.Element, "GroupItem", null);

                XmlAttribute name = doc.CreateAttribute("ObjectName");
                name.Value = gItems.ObjectName;
                gi.Attributes.Append(name);

                groupItems = doc.CreateNode(XmlNodeType.Element, "Personel", null);
                AppendPersonelToXml(doc, groupItems, gItems.Personel);

                gi.AppendChild(groupItems);

                parentNode.AppendChild(gi);
            }
        }

        /// <summary>
        /// Writes one Person element per entry, with the attributes that LoadPersonnelFromXml reads
        /// back. Image is written only when set, and Password only when non-empty, so on load those
        /// properties keep their defaults when absent. Guids and Permissions are written with
        /// ToString and read back with Guid.Parse and Enum.Parse.
        /// </summary>
        private void AppendPersonelToXml(XmlDocument doc, XmlNode parentNode, ObservableCollection<ZENDELIA.Model.Management.BasePersonel> bpList)
        {
            XmlNode p;

            foreach (ZENDELIA.Model.Management.BasePersonel bp in bpList)
            {
                p = doc.CreateNode(XmlNodeType.Element, "Person", null);

                XmlAttribute guid = doc.CreateAttribute("Guid");
                guid.Value = bp.PersonGuid.ToString();
                p.Attributes.Append(guid);

                XmlAttribute firstName = doc.CreateAttribute("FirstName");
                firstName.Value = bp.FirstName;
                p.Attributes.Append(firstName);

                XmlAttribute lastName = doc.CreateAttribute("LastName");
                lastName.Value = bp.LastName;
                p.Attributes.Append(lastName);

                XmlAttribute hoursPerYear = doc.CreateAttribute("HoursPerYear");
                hoursPerYear.Value = bp.HoursPerYear.ToString();
                p.Attributes.Append(hoursPerYear);

                XmlAttribute role = doc.CreateAttribute("Role");
                role.Value = bp.Role;
                p.Attributes.Append(role);

                XmlAttribute salary = doc.CreateAttribute("Salary");
                salary.Value = bp.Salary.ToString();
                p.Attributes.Append(salary);

                if (bp.Image != null)
                {
                    XmlAttribute image = doc.CreateAttribute("Image");
                    image.Value = bp.Image.ToString();
                    p.Attributes.Append(image);
                }

                XmlAttribute hasPassword = doc.CreateAttribute("HasPassword");
                hasPassword.Value = bp.HasPassword.ToString();
                p.Attributes.Append(hasPassword);

                if (!String.IsNullOrEmpty(bp.Password))
                {
                    XmlAttribute password = doc.CreateAttribute("Password");
                    password.Value = bp.Password;
                    p.Attributes.Append(password);
                }


                XmlAttribute permission = doc.CreateAttribute("Permission");
                // The enum member name is stored, so renaming a PersonnelPermission member makes
                // files that hold the old name fail Enum.Parse on load.
                permission.Value = bp.Permissions.ToString();
                p.Attributes.Append(permission);

                XmlAttribute tfsIdentity = doc.CreateAttribute("TFSIdentity");
                tfsIdentity.Value = bp.TFSIdentity;
                p.Attributes.Append(tfsIdentity);

                XmlAttribute tfsIdentityGuid = doc.CreateAttribute("FullTfsIdentity");
                tfsIdentityGuid.Value = bp.TfsIdentityGuid.ToString();
                p.Attributes.Append(tfsIdentityGuid);

                parentNode.AppendChild(p);
            }
        }

        /// <summary>
        /// Writes one Task element per task, with its scalar fields as attributes followed by six
        /// child lists. Dependent tasks are written by calling this method again, so nesting can go
        /// to any depth. Example: task A whose DependentTasks holds B, which in turn holds C, gives
        /// Task A containing DependentTasks with Task B, which contains DependentTasks with Task C.
        /// </summary>
        private void AppendTasksToXml(XmlDocument doc, XmlNode parentNode, ObservableCollection<Task> tasks)
        {
            XmlNode t;
            foreach (Task task in tasks)
            {
                t = doc.CreateNode(XmlNodeType.Element, "Task", null);

                XmlAttribute startdate = doc.CreateAttribute("StartDate");
                startdate.Value = task.StartDate.ToString();
                t.Attributes.Append(startdate);

                XmlAttribute actualCompletionDate = doc.CreateAttribute("ActualCompletionDate");
                actualCompletionDate.Value = task.ActualCompletionDate.ToString();
                t.Attributes.Append(actualCompletionDate);

                XmlAttribute currentEffort = doc.CreateAttribute("CurrentEffort");
                currentEffort.Value = task.CurrentEffort.ToString();
                t.Attributes.Append(currentEffort);

                XmlAttribute expCompDate = doc.CreateAttribute("ExpectedCompletionDate");
                expCompDate.Value = task.ExpectedCompletionDate.ToString();
                t.Attributes.Append(expCompDate);

                XmlAttribute hours = doc.CreateAttribute("Hours");
                hours.Value = task.Hours.ToString();
                t.Attributes.Append(hours);

                XmlAttribute isAgileTask = doc.CreateAttribute("IsAgileTask");
                isAgileTask.Value = task.IsAgileTask.ToString();
                t.Attributes.Append(isAgileTask);

                XmlAttribute isDrawn = doc.CreateAttribute("IsDrawn");
                isDrawn.Value = task.IsDrawn.ToString();
                t.Attributes.Append(isDrawn);

                XmlAttribute isDependent = doc.CreateAttribute("IsDependent");
                isDependent.Value = task.IsDependent.ToString();
                t.Attributes.Append(isDependent);

                XmlAttribute name = doc.CreateAttribute("Name");
                name.Value = task.Name.ToString();
                t.Attributes.Append(name);

                XmlAttribute parentStart = doc.CreateAttribute("ParentStartDate");
                parentStart.Value = task.ParentStartDate.ToString();
                t.Attributes.Append(parentStart);

                XmlAttribute parentEnd = doc.CreateAttribute("ParentEndDate");
                parentEnd.Value = task.ParentEndDate.ToString();
                t.Attributes.Append(parentEnd);

                XmlAttribute taskState = doc.CreateAttribute("TaskState");
                taskState.Value = task.TasksState.ToString();
                t.Attributes.Append(taskState);

                XmlAttribute desc = doc.CreateAttribute("Description");
                desc.Value = task.Description;
                t.Attributes.Append(desc);

                XmlAttribute xLoc = doc.CreateAttribute("XLoc");
                xLoc.Value = task.XLoc.ToString();
                t.Attributes.Append(xLoc);

                XmlAttribute yLoc = doc.CreateAttribute("YLoc");
                // The YLoc attribute comes from the lower-case yLoc property, and loading sets
                // that same property back.
                yLoc.Value = task.yLoc.ToString();
                t.Attributes.Append(yLoc);

                XmlAttribute refX = doc.CreateAttribute("RefX");
                // ReferencePoint is stored as two separate attributes; on load, an absent RefY
                // takes RefX's value.
                refX.Value = task.ReferencePoint.X.ToString();
                t.Attributes.Append(refX);

                XmlAttribute refY = doc.CreateAttribute("RefY");
                refY.Value = task.ReferencePoint.Y.ToString();
                t.Attributes.Append(refY);


                // Dependent Tasks
                XmlNode dt = doc.CreateNode(XmlNodeType.Element, "DependentTasks", null);

                AppendTasksToXml(doc, dt, task.DependentTasks);

                t.AppendChild(dt);

                //Assigned personnel
                XmlNode associatedpersonel = doc.CreateNode(XmlNodeType.Element, "AssignedPersonnel", null);
                // Only Guids are stored here; the people themselves are linked to the task after
                // loading, in AfterLoadProject.
                AppendAssignedPersonnel(doc, associatedpersonel, task.AssignedPersonnel);
                t.AppendChild(associatedpersonel);

                //Associated Sources
                XmlNode associatedfiles = doc.CreateNode(XmlNodeType.Element, "AssociatedSources", null);
                AppendAssociatedSourceToXml(doc, associatedfiles, task.SourceAssociated);
                t.AppendChild(associatedfiles);

                // Metrics
                XmlNode metrics = doc.CreateNode(XmlNodeType.Element, "MetricResults", null);
                AppendMetricResultsToXml(doc, metrics, task.AssociatedMetrics);
                t.AppendChild(metrics);

                XmlNode modTasks = doc.CreateNode(XmlNodeType.Element, "ModifiedTasks", null);
                foreach (ZENDELIA.Model.Management.ModifiedTask mtask in task.ModifiedTasks)
                {
                    XmlNode modTask = doc.CreateNode(XmlNodeType.Element, "ModifiedTask", null);

                    XmlAttribute typeChange = doc.CreateAttribute("TypeChanged");
                    typeChange.Value = mtask.TypeChanged.ToString();
                    modTask.Attributes.Append(typeChange);

                    XmlAttribute date = doc.CreateAttribute("Date");
                    // Only the date part is kept: a change recorded at 14:30 on a given day is
                    // written as midnight of that day.
                    date.Value = mtask.Date.Date.ToString();
                    modTask.Attributes.Append(date);

                    XmlAttribute dateVal = doc.CreateAttribute("Value");
                    dateVal.Value = mtask.Value.ToString();
                    modTask.Attributes.Append(dateVal);

                    modTasks.AppendChild(modTask);
                }

                t.AppendChild(modTasks);

                XmlNode scLinks = doc.CreateNode(XmlNodeType.Element, "SourceControlLinkage", null);
                foreach (ZENDELIA.Model.Management.SourceControlData scDat in task.SourceControlLinkage)
                {
                    XmlNode scData = doc.CreateNode(XmlNodeType.Element, "SourceControlData", null);

                    XmlAttribute scId = doc.CreateAttribute("SCID");
                    scId.Value = scDat.SourceControlID.ToString();
                    scData.Attributes.Append(scId);

                    XmlAttribute assPers = doc.CreateAttribute("AssignedPerson");
                    assPers.Value = scDat.AssignedPerson.ToString();
                    scData.Attributes.Append(assPers);

                    scLinks.AppendChild(scData);
                }

                t.AppendChild(scLinks);

                // The Task element is attached only after its children, including any nested
                // dependent tasks, are complete.
                parentNode.AppendChild(t);
            }

        }

        /// <summary>
        /// Writes one AssignedPerson element per Guid, with the Guid in its default hyphenated text
        /// form.
        /// </summary>
        private void AppendAssignedPersonnel(XmlDocument doc, XmlNode parentnode, ObservableCollection<Guid> assPersonnel)
        {
            XmlNode assPersNode;
            foreach (Guid assPers in assPersonnel)
            {
                assPersNode = doc.CreateNode(XmlNodeType.Element, "AssignedPerson", null);

                XmlAttribute assPersGuid = doc.CreateAttribute("Guid");
                assPersGuid.Value = assPers.ToString();
                assPersNode.Attributes.Append(assPersGuid);

                parentnode.AppendChild(assPersNode);
            }
        }

        /// <summary>
        /// Stores HasMetrics and Path for each associated source; LoadAssociatedSourcesFromXml
        /// reads the same two attributes back.
        /// </summary>
        private void AppendAssociatedSourceToXml(XmlDocument doc, XmlNode parentNode, ObservableCollection<ZENDELIA.Model.Management.AssociatedSource> assSources)
        {
            XmlNode assSrcs;
            foreach (ZENDELIA.Model.Management.AssociatedSource Source in assSources)
            {
                assSrcs = doc.CreateNode(XmlNodeType.Element, "AssociatedSource", null);

                XmlAttribute hasMetrics = doc.CreateAttribute("HasMetrics");
                hasMetrics.Value = Source.HasMetrics.ToString();
                assSrcs.Attributes.Append(hasMetrics);

                XmlAttribute path = doc.CreateAttribute("Path");
                path.Value = Source.Path;
                assSrcs.Attributes.Append(path);

                parentNode.AppendChild(assSrcs);
            }
        }

        /// <summary>
        /// CalculatedOn, MetricsName and Source are strings stored as they are; Value goes through
        /// ToString and is read back with float.Parse.
        /// </summary>
        private void AppendMetricResultsToXml(XmlDocument doc, XmlNode parentNode, ObservableCollection<ZENDELIA.Model.MetricResults> metricResults)
        {
            XmlNode mResult;
            foreach (ZENDELIA.Model.MetricResults mRes in metricResults)
            {
                mResult = doc.CreateNode(XmlNodeType.Element, "MetricResult", null);

                XmlAttribute cOn = doc.CreateAttribute("CalculatedOn");
                cOn.Value = mRes.CalculatedOn;
                mResult.Attributes.Append(cOn);

                XmlAttribute mName = doc.CreateAttribute("MetricsName");
                mName.Value = mRes.MetricsName;
                mResult.Attributes.Append(mName);

                XmlAttribute source = doc.CreateAttribute("Source");
                source.Value = mRes.Source;
                mResult.Attributes.Append(source);

                XmlAttribute val = doc.CreateAttribute("Value");
                val.Value = mRes.Value.ToString();
                mResult.Attributes.Append(val);

                parentNode.AppendChild(mResult);
            }
        }

        private void AppendHistoryToXml(XmlDocument doc, XmlNode parentNode)
        {
        }

        #endregion - Events

        #endregion - Save - Methods


        #region Load - Methods

        #region Load - Events

        /// <summary>
        /// Handler for ProjectLoad; the sender must be a ProjectInfo carrying the file path. The
        /// shared state is emptied before parsing, so the file's projects replace the current ones
        /// rather than joining them. Every child of the first TeamManagement element goes to
        /// AddProjectsFromXml, which picks out TaskSettings and Projects. A parse error stops the
        /// load, leaving only the projects completed so far in the list.
        /// </summary>
        private void LoadProject(object sender, RoutedEventArgs e)
        {
            mProjectInfo.Projects.Clear();
            // Another file starts with no current project, nobody logged in and no history.
            mProjectInfo.CurrentProject = null;
            mProjectInfo.LoggedInPersonnel = null;
            mProjectInfo.HiddenProjects.Clear();
            mProjectInfo.BackNav.Clear();
            mProjectInfo.ForwardNav.Clear();
            // Rebinding here keeps the list view on the shared Projects collection that parsing is
            // about to fill.
            lvProjects.DataContext = mProjectInfo.Projects;
            Display.Windows.WPFModel.ProjectInfo pInfo = sender as Display.Windows.WPFModel.ProjectInfo;
            mDefaultProjPathXml = pInfo.ProjectFullPath;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            doc.Load(mDefaultProjPathXml);

            // When the file has no TeamManagement element, nothing is read and the project list
            // stays empty.
            if (doc.GetElementsByTagName("TeamManagement") != null && doc.GetElementsByTagName("TeamManagement").Count > 0)
            {
                foreach (XmlNode node in doc.GetElementsByTagName("TeamManagement")[0].ChildNodes)
                {
                    AddProjectsFromXml(node);
                }
            }
        }

        /// <summary>
        /// Handler for AfterProjectLoad. For each loaded project, it walks the tasks and their
        /// dependent tasks and adds each task to the Tasks list of every person whose Guid the task
        /// holds. It then offers the login window. It has to run after LoadProject, because the
        /// Guid lookup needs the project's groups already built.
        /// </summary>
        private void AfterLoadProject(object sender, RoutedEventArgs e)
        {
            if (mProjectInfo.Projects != null)
            {
                ZENDELIA.Model.Management.Project proj;
                //assign any of the tasks found here
                foreach (ZENDELIA.Model.Management.Project project in mProjectInfo.Projects)
                {
                    proj = project;
                    // Only top-level tasks are listed here; FindAssignedPersonnel goes down into
                    // their dependent tasks.
                    foreach (ZENDELIA.Model.Management.Task task in proj.Tasks)
                    {
                        FindAssignedPersonnel(task, proj);
                    }
                }

                // The login check runs even when no project has people; ShowLogin then shows
                // nothing and returns false.
                ShowLogin();
            }
        }

        #endregion - Events

        #region Workers

        /// <summary>
        /// Handles one child of TeamManagement: TaskSettings updates the shared CanvasDraw
        /// settings, Projects adds one project per Project element to the shared list, and any
        /// other element is ignored. Each project is added only after all its attributes and child
        /// lists are read, so an exception thrown partway leaves that half-read project out.
        /// </summary>
        private void AddProjectsFromXml(XmlNode node)
        {
            XmlAttribute att;
            if (node.Name == "TaskSettings")
            {
                foreach (XmlNode subNode in node.ChildNodes)
                {
                    if (subNode.Name == "WorkHoursPerDay")
                    {
                        att = subNode.Attributes["WHpD"];
                        if (att != null)
                        {
                            // An unparsable WHpD leaves CanvasDraw.HoursPerDay as it was, rather
                            // than setting it to zero.
                            double hpd = 0;
                            if (Double.TryParse(att.Value, out hpd))
                            {
                                CanvasDraw.HoursPerDay = hpd;
                            }
                        }
                    }
                    else if (subNode.Name == "WorkWeek")
                    {
                        // Cleared first, so a WorkWeek element with no attributes leaves no
                        // working days at all.
                        CanvasDraw.WorkDays.Clear();
                        // Only attribute names count, and names that are not day names are
                        // skipped. Example: attributes Friday then Monday are added in that order,
                        // then sorted to Monday, Friday; a Sunday would sort first, since its enum
                        // value is zero.
                        foreach (XmlAttribute day in subNode.Attributes)
                        {
                            if (day.Name == $"{DayOfWeek.Monday}")
                            {
                                CanvasDraw.WorkDays.Add(DayOfWeek.Monday);
                            }
                            else if (day.Name == $"{DayOfWeek.Tuesday}")
                            {
                                CanvasDraw.WorkDays.Add(DayOfWeek.Tuesday);
                            }
                            else if (day.Name == $"{DayOfWeek.Wednesday}")
                            {
                                CanvasDraw.WorkDays.Add(DayOfWeek.Wednesday);
                            }
                            else if (day.Name == $"{DayOfWeek.Thursday}")
                            {
                                CanvasDraw.WorkDays.Add(DayOfWeek.Thursday);
                            }
                            else if (day.Name == $"{DayOfWeek.Friday}")
                            {
                                CanvasDraw.WorkDays.Add(DayOfWeek.Friday);
                            }
                            else if (day.Name == $"{DayOfWeek.Saturday}")
                            {
                                CanvasDraw.WorkDays.Add(DayOfWeek.Saturday);
                            }
                            else if (day.Name == $"{DayOfWeek.Sunday}")
                            {
                                CanvasDraw.WorkDays.Add(DayOfWeek.Sunday);
                            }
                        }
                        // The date code expects the days in ascending order, whatever order
                        // the file holds.
                        CanvasDraw.WorkDays.Sort();
                    }
                }
            }

            if (node.Name == "Projects")
            {
                ZENDELIA.Model.Management.Project proj;
                int kvInt;
                XmlNode kvNode;
                double kvDbl;
                KeyValuePair<int, double> keyval;
                // Child elements other than Project are skipped.
                foreach (XmlNode projects in node.ChildNodes)
                {
                    if (projects.Name == "Project")
                    {
                        proj = new ZENDELIA.Model.Management.Project();

                        // An absent attribute leaves the new Project's default value in place; the
                        // same holds for every field read below.
                        att = projects.Attributes["Name"];
                        if (att != null)
                        {
                            proj.Name = projects.Attributes["Name"].Value;
                        }

                        att = projects.Attributes["StartDate"];
                        if (att != null)
                        {
                            // DateTime.Parse and Double.Parse throw on text they cannot read,
                            // which ends the whole load.
                            proj.StartDate = DateTime.Parse(projects.Attributes["StartDate"].Value);
                        }

                        att = projects.Attributes["ActualStartDate"];
                        if (att != null)
                        {
                            proj.ActualStartDate = DateTime.Parse(projects.Attributes["ActualStartDate"].Value);
                        }

                        att = projects.Attributes["EndDate"];
                        if (att != null)
                        {
                            proj.EndDate = DateTime.Parse(projects.Attributes["EndDate"].Value);
                        }

                        att = projects.Attributes["ActualEndDate"];
                        if (att != null)
                        {
                            proj.ActualEndDate = DateTime.Parse(projects.Attributes["ActualEndDate"].Value);
                        }

                        att = projects.Attributes["Budget"];
                        if (att != null)
                        {
                            proj.Budget = Double.Parse(projects.Attributes["Budget"].Value);
                        }

                        att = projects.Attributes["Description"];
                        if (att != null)
                        {
                            proj.Description = projects.Attributes["Description"].Value;
                        }

                        foreach (XmlNode subNode in projects.ChildNodes)
                        {
                            if (subNode.Name == "CatchAllGroup")
                            {
                                // Children are matched by element name in any order, and unknown
                                // names are ignored.
                                LoadCatchAllGroupFromXml(subNode, proj);
                            }
                            else if (subNode.Name == "Groups")
                            {
                                LoadGroupsFromXml(subNode, proj);
                            }
                            else if (subNode.Name == "Tasks")
                            {
                                LoadTasksFromXml(subNode, proj);
                            }
                            else if (subNode.Name == "CompletedTasks")
                            {
                                // A new collection replaces the one the Project started with, so
                                // only pairs read from the file remain.
                                proj.CompletedTasks = new ObservableCollection<KeyValuePair<int, double>>();
                                foreach (XmlNode completedTask in subNode.ChildNodes)
                                {
                                    kvNode = (XmlNode)completedTask;

                                    // MinValue marks an absent attribute, so a pair is kept only
                                    // when both Key and Value were present. A stored key of
                                    // Int32.MinValue or a value of Double.MinValue looks the same
                                    // as an absent one and is dropped.
                                    kvInt = Int32.MinValue;
                                    kvDbl = Double.MinValue;

                                    att = kvNode.Attributes["Key"];
                                    if (att != null)
                                    {
                                        kvInt = Int32.Parse(att.Value);
                                    }

                                    att = kvNode.Attributes["Value"];
                                    if (att != null)
                                    {
                                        kvDbl = Double.Parse(att.Value);
                                    }

                                    if (kvInt != Int32.MinValue && kvDbl != Double.MinValue)
                                    {
                                        keyval = new KeyValuePair<int, double>(kvInt, kvDbl);
                                        proj.CompletedTasks.Add(keyval);
                                    }

                                }
                            }
                            else if (subNode.Name == "RemainingEfforts")
                            {
                                proj.RemainingEffort = new ObservableCollection<KeyValuePair<int, double>>();
                                foreach (XmlNode RemEffort in subNode.ChildNodes)
                                {
                                    kvNode = (XmlNode)RemEffort;

                                    kvInt = Int32.MinValue;
                                    kvDbl = Double.MinValue;

                                    att = kvNode.Attributes["Key"];
                                    if (att != null)
                                    {
                                        kvInt = Int32.Parse(att.Value);
                                    }

                                    att = kvNode.Attributes["Value"];
                                    if (att != null)
                                    {
                                        kvDbl = Double.Parse(att.Value);
                                    }

                                    if (kvInt != Int32.MinValue && kvDbl != Double.MinValue)
                                    {
                                        keyval = new KeyValuePair<int, double>(kvInt, kvDbl);
                                        proj.RemainingEffort.Add(keyval);
                                    }
                                }
                            }
                            else if (subNode.Name == "IdealBurndowns")
                            {
                                // Start and end are read only when present, and
                                // AppendProjectDataToXml writes them only for a non-empty series.
                                proj.IdealBurndown = new ObservableCollection<KeyValuePair<int, double>>();

                                att = subNode.Attributes["BurndownStart"];
                                if (att != null)
                                {
                                    proj.BurndownStart = DateTime.Parse(att.Value);
                                }

                                att = subNode.Attributes["BurndownEnd"];
                                if (att != null)
                                {
                                    proj.BurndownEnd = DateTime.Parse(att.Value);
                                }

                                foreach (XmlNode idealBD in subNode.ChildNodes)
                                {
                                    kvNode = (XmlNode)idealBD;

                                    kvInt = Int32.MinValue;
                                    kvDbl = Double.MinValue;

                                    att = kvNode.Attributes["Key"];
                                    if (att != null)
                                    {
                                        kvInt = Int32.Parse(att.Value);
                                    }

                                    att = kvNode.Attributes["Value"];
                                    if (att != null)
                                    {
                                        kvDbl = Double.Parse(att.Value);
                                    }

                                    if (kvInt != Int32.MinValue && kvDbl != Double.MinValue)
                                    {
                                        keyval = new KeyValuePair<int, double>(kvInt, kvDbl);
                                        proj.IdealBurndown.Add(keyval);
                                    }
                                }
                            }
                            else if (subNode.Name == "RemainingTasks")
                            {
                                // Same Key/Value reading as above, filling RemainingTasks.
                                proj.RemainingTasks = new ObservableCollection<KeyValuePair<int, double>>();
                                foreach (XmlNode completedTask in subNode.ChildNodes)
                                {
                                    kvNode = (XmlNode)completedTask;

                                    kvInt = Int32.MinValue;
                                    kvDbl = Double.MinValue;

                                    att = kvNode.Attributes["Key"];
                                    if (att != null)
                                    {
                                        kvInt = Int32.Parse(att.Value);
                                    }

                                    att = kvNode.Attributes["Value"];
                                    if (att != null)
                                    {
                                        kvDbl = Double.Parse(att.Value);
                                    }

                                    if (kvInt != Int32.MinValue && kvDbl != Double.MinValue)
                                    {
                                        keyval = new KeyValuePair<int, double>(kvInt, kvDbl);
                                        proj.RemainingTasks.Add(keyval);
                                    }
                                }
                            }
                        }
                        // Added to the shared list that the list view is bound to.
                        mProjectInfo.Projects.Add(proj);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the CatchAllGroup element as a group of its own and puts it in place of the
        /// project's catch-all group. Its Name comes back as CatchAll, the fixed name that
        /// AppendGroupToXml writes for it.
        /// </summary>
        private void LoadCatchAllGroupFromXml(XmlNode node, ZENDELIA.Model.Management.Project loadedProj)
        {
            ZENDELIA.Model.Management.Group catchAllGroup = new ZENDELIA.Model.Management.Group();
            LoadGroupFromXml(node, catchAllGroup);
            loadedProj.CatchAllGroup = catchAllGroup;
        }

        /// <summary>
        /// Adds each Group element to the project's Groups in file order; other child names are
        /// skipped.
        /// </summary>
        private void LoadGroupsFromXml(XmlNode node, ZENDELIA.Model.Management.Project loadedProj)
        {
            ZENDELIA.Model.Management.Group group;
            foreach (XmlNode groups in node.ChildNodes)
            {
                if (groups.Name == "Group")
                {
                    group = new ZENDELIA.Model.Management.Group();
                    LoadGroupFromXml(groups, group);
                    loadedProj.Groups.Add(group);
                }
            }
        }

        /// <summary>
        /// Reads the Name attribute and every child of each GroupItems element; all children of
        /// GroupItems are treated as group items, whatever their element name.
        /// </summary>
        private void LoadGroupFromXml(XmlNode node, ZENDELIA.Model.Management.Group group)
        {
            XmlAttribute att;
            att = node.Attributes["Name"];
            if (att != null)
            {
                group.Name = node.Attributes["Name"].Value;
            }

            ZENDELIA.Model.Management.GroupItems gi;
            foreach (XmlNode groups in node.ChildNodes)
            {
                if (groups.Name == "GroupItems")
                {
                    foreach (XmlNode gItems in groups.ChildNodes)
                    {
                        gi = new ZENDELIA.Model.Management.GroupItems();
                        LoadGroupItemsFromXml(gItems, gi);
                        group.Personel.Add(gi);
                    }
                }

            }
        }

        /// <summary>
        /// Sets ObjectName and adds one BasePersonel for each Person element found under Personel.
        /// </summary>
        private void LoadGroupItemsFromXml(XmlNode node, ZENDELIA.Model.Management.GroupItems gi)
        {
            XmlAttribute att;
            att = node.Attributes["ObjectName"];
            if (att != null)
            {
                gi.ObjectName = node.Attributes["ObjectName"].Value;
            }

            ZENDELIA.Model.Management.BasePersonel bp;
            foreach (XmlNode subNode in node.ChildNodes)
            {
                if (subNode.Name == "Personel")
                {
                    foreach (XmlNode pNode in subNode.ChildNodes)
                    {
                        if (pNode.Name == "Person")
                        {
                            bp = new ZENDELIA.Model.Management.BasePersonel();
                            LoadPersonnelFromXml(pNode, bp);
                            gi.Personel.Add(bp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills a person from the Person attributes written by AppendPersonelToXml; each absent
        /// attribute leaves that property at its default. Guid.Parse, Double.Parse, Boolean.Parse,
        /// Enum.Parse and the Uri constructor throw on text they cannot read, which ends the load.
        /// </summary>
        private void LoadPersonnelFromXml(XmlNode node, ZENDELIA.Model.Management.BasePersonel personnel)
        {
            XmlAttribute att = null;
            att = node.Attributes["Guid"];
            if (att != null)
            {
                personnel.PersonGuid = Guid.Parse(node.Attributes["Guid"].Value);
            }

            att = node.Attributes["FirstName"];
            if (att != null)
            {
                personnel.FirstName = node.Attributes["FirstName"].Value;
            }

            att = node.Attributes["LastName"];
            if (att != null)
            {
                personnel.LastName = node.Attributes["LastName"].Value;
            }

            att = node.Attributes["HoursPerYear"];
            if (att != null)
            {
                personnel.HoursPerYear = Double.Parse(node.Attributes["HoursPerYear"].Value);
            }

            att = node.Attributes["Role"];
            if (att != null)
            {
                personnel.Role = node.Attributes["Role"].Value;
            }

            att = node.Attributes["Salary"];
            if (att != null)
            {
                personnel.Salary = Double.Parse(node.Attributes["Salary"].Value);
            }

            att = node.Attributes["Image"];
            if (att != null)
            {
                // The stored text must be an absolute URI; a relative path makes the Uri
                // constructor throw UriFormatException.
                personnel.Image = new BitmapImage(new Uri(node.Attributes["Image"].Value));
            }

            att = node.Attributes["HasPassword"];
            if (att != null)
            {
                // Boolean.Parse accepts the True and False text that bool.ToString writes, in any
                // letter case.
                personnel.HasPassword = Boolean.Parse(node.Attributes["HasPassword"].Value);
            }

            att = node.Attributes["Password"];
            if (att != null)
            {
                personnel.Password = node.Attributes["Password"].Value;
            }

            att = node.Attributes["Permission"];
            if (att != null)
            {
                personnel.Permissions = (ZENDELIA.Model.Management.PersonnelPermission)Enum.Parse(typeof(ZENDELIA.Model.Management.PersonnelPermission), node.Attributes["Permission"].Value);
            }

            att = node.Attributes["TFSIdentity"];
            if (att != null)
            {
                personnel.TFSIdentity = att.Value;
            }

            att = node.Attributes["FullTfsIdentity"];
            if (att != null)
            {
                personnel.TfsIdentityGuid = Guid.Parse(att.Value);
            }
        }

        /// <summary>
        /// Adds one Task per Task element to the project. Loading stays true while the task's
        /// fields are set and while it is added to the project, and is set to false only after the
        /// task is in the project.
        /// </summary>
        private void LoadTasksFromXml(XmlNode node, ZENDELIA.Model.Management.Project loadedProj)
        {
            ZENDELIA.Model.Management.Task task;

            foreach (XmlNode taskNode in node.ChildNodes)
            {
                if (taskNode.Name == "Task")
                {
                    task = new ZENDELIA.Model.Management.Task();
                    task.Loading = true;
                    LoadTaskFromXml(taskNode, task);
                    loadedProj.Tasks.Add(task);
                    task.Loading = false;
                }
            }
        }

        /// <summary>
        /// Fills the given Task with the values stored for this task.
        /// </summary>
        private void LoadTaskFromXml(XmlNode node, ZENDELIA.Model.Management.Task t)
        {
            XmlAttribute att = null;
            // Each attribute is optional; an absent one keeps the new task's default.
            att = node.Attributes["StartDate"];
            if (att != null)
            {
                t.StartDate = DateTime.Parse(att.Value);
            }

            att = node.Attributes["CurrentEffort"];
            if (att != null)
            {
                t.CurrentEffort = Double.Parse(att.Value);
            }

            att = node.Attributes["Hours"];
            if (att != null)
            {
                t.Hours = Double.Parse(att.Value);
            }

            att = node.Attributes["IsAgileTask"];
            if (att != null)
            {
                t.IsAgileTask = Boolean.Parse(att.Value);
            }

            att = node.Attributes["IsDrawn"];
            if (att != null)
            {
                t.IsDrawn = Boolean.Parse(att.Value);
            }

            att = node.Attributes["IsDependent"];
            if (att != null)
            {
                t.IsDependent = Boolean.Parse(att.Value);
            }

            att = node.Attributes["Name"];
            if (att != null)
            {
                t.Name = att.Value;
            }

            att = node.Attributes["ParentStartDate"];
            if (att != null)
            {
                t.ParentStartDate = DateTime.Parse(att.Value);
            }

            att = node.Attributes["ParentEndDate"];
            if (att != null)
            {
                t.ParentEndDate = DateTime.Parse(att.Value);
            }

            att = node.Attributes["TaskState"];
            if (att != null)
            {
                // TaskState holds an enum member name, and Enum.Parse throws on any other text.
                t.TasksState = (ZENDELIA.Model.Management.TaskState)Enum.Parse(typeof(ZENDELIA.Model.Management.TaskState), att.Value);
            }

            att = node.Attributes["ActualCompletionDate"];
            if (att != null)
            {
                t.ActualCompletionDate = DateTime.Parse(att.Value);
            }

            att = node.Attributes["ExpectedCompletionDate"];
            if (att != null)
            {
                t.ExpectedCompletionDate = DateTime.Parse(att.Value);
            }

            att = node.Attributes["Description"];
            if (att != null)
            {
                t.Description = att.Value;
            }

            att = node.Attributes["XLoc"];
            if (att != null)
            {
                t.XLoc = Double.Parse(att.Value);
            }

            att = node.Attributes["YLoc"];
            if (att != null)
            {
                t.yLoc = Double.Parse(att.Value);
            }

            // Example: RefX 40 with RefY 25 gives Point(40, 25), and RefX 40 with no RefY gives
            // Point(40, 40). With no RefX, ReferencePoint is left alone even when RefY is present.
            att = node.Attributes["RefX"];
            if (att != null)
            {
                Double x = Double.Parse(att.Value);
                Double y = x;
                XmlAttribute refY = node.Attributes["RefY"];
                if (refY != null)
                {
                    y = Double.Parse(refY.Value);
                }
                t.ReferencePoint = new Point(x, y);
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                // Dependent tasks are read by this same method, so nesting of any depth comes back
                // as it was written. Each child is flagged Loading while it is filled and added.
                if (child.Name == "DependentTasks")
                {
                    foreach (XmlNode xNode in child.ChildNodes)
                    {
                        if (xNode.Name == "Task")
                        {
                            ZENDELIA.Model.Management.Task dependT = new ZENDELIA.Model.Management.Task();
                            dependT.Loading = true;
                            LoadTaskFromXml(xNode, dependT);
                            t.DependentTasks.Add(dependT);
                            dependT.Loading = false;
                        }
                    }
                }
                else if (child.Name == "AssignedPersonnel")
                {
                    Guid guid;
                    foreach (XmlNode xNode in child.ChildNodes)
                    {
                        if (xNode.Name == "AssignedPerson")
                        {
                            // An AssignedPerson without a Guid attribute is skipped; a malformed
                            // Guid makes Guid.Parse throw.
                            att = xNode.Attributes["Guid"];
                            if (att != null)
                            {
                                guid = Guid.Parse(att.Value);
                                t.AssignedPersonnel.Add(guid);
                            }
                        }
                    }
                }
                else if (child.Name == "AssociatedSources")
                {
                    foreach (XmlNode xNode in child.ChildNodes)
                    {
                        if (xNode.Name == "AssociatedSource")
                        {
                            ZENDELIA.Model.Management.AssociatedSource assSrc = new ZENDELIA.Model.Management.AssociatedSource();
                            LoadAssociatedSourcesFromXml(xNode, assSrc);
                            t.SourceAssociated.Add(assSrc);
                        }
                    }
                }
                else if (child.Name == "MetricResults")
                {
                    foreach (XmlNode xNode in child.ChildNodes)
                    {
                        if (xNode.Name == "MetricResult")
                        {
                            ZENDELIA.Model.MetricResults mRes = new ZENDELIA.Model.MetricResults();
                            LoadMetricResultsFromXml(xNode, mRes);
                            t.AssociatedMetrics.Add(mRes);
                        }
                    }
                }

                else if (child.Name == "ModifiedTasks")
                {
                    ZENDELIA.Model.Management.ModifiedTask modifiedTask;
                    // Every child is read as a ModifiedTask, whatever its element name; absent
                    // attributes keep the defaults of a new ModifiedTask, and saved dates come
                    // back at midnight.
                    foreach (XmlNode xNode in child.ChildNodes)
                    {
                        modifiedTask = new ZENDELIA.Model.Management.ModifiedTask();

                        att = xNode.Attributes["TypeChanged"];
                        if (att != null)
                        {
                            modifiedTask.TypeChanged = (ZENDELIA.Model.Management.ModifiedTask.TypeChange)Enum.Parse(typeof(ZENDELIA.Model.Management.ModifiedTask.TypeChange), att.Value);
                        }

                        att = xNode.Attributes["Date"];
                        if (att != null)
                        {
                            modifiedTask.Date = DateTime.Parse(att.Value);
                        }

                        att = xNode.Attributes["Value"];
                        if (att != null)
                        {
                            modifiedTask.Value = Double.Parse(att.Value);
                        }

                        t.ModifiedTasks.Add(modifiedTask);
                    }
                }
                else if (child.Name == "SourceControlLinkage")
                {
                    ZENDELIA.Model.Management.SourceControlData scData;

                    // Every child is read as SourceControlData, whatever its name; an absent SCID
                    // or AssignedPerson keeps the new object's default.
                    foreach (XmlNode xNode in child.ChildNodes)
                    {
                        scData = new ZENDELIA.Model.Management.SourceControlData();
                        att = xNode.Attributes["SCID"];
                        if (att != null)
                        {
                            scData.SourceControlID = Int32.Parse(att.Value);
                        }

                        att = xNode.Attributes["AssignedPerson"];
                        if (att != null)
                        {
                            scData.AssignedPerson = Guid.Parse(att.Value);
                        }

                        t.SourceControlLinkage.Add(scData);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the two attributes written by AppendAssociatedSourceToXml; an absent one keeps the
        /// default.
        /// </summary>
        private void LoadAssociatedSourcesFromXml(XmlNode node, ZENDELIA.Model.Management.AssociatedSource assSrc)
        {
            XmlAttribute att = null;

            att = node.Attributes["HasMetrics"];
            if (att != null)
            {
                assSrc.HasMetrics = Boolean.Parse(att.Value);
            }

            att = node.Attributes["Path"];
            if (att != null)
            {
                assSrc.Path = att.Value;
            }
        }

        /// <summary>
        /// The three text attributes are copied as they are; Value goes through float.Parse, which
        /// throws on unreadable text.
        /// </summary>
        private void LoadMetricResultsFromXml(XmlNode node, ZENDELIA.Model.MetricResults mRes)
        {
            XmlAttribute att = null;

            att = node.Attributes["CalculatedOn"];
            if (att != null)
            {
                mRes.CalculatedOn = att.Value;
            }

            att = node.Attributes["MetricsName"];
            if (att != null)
            {
                mRes.MetricsName = att.Value;
            }

            att = node.Attributes["Source"];
            if (att != null)
            {
                mRes.Source = att.Value;
            }

            att = node.Attributes["Value"];
            if (att != null)
            {
                mRes.Value = float.Parse(att.Value);
            }
        }

        /// <summary>
        /// Links this task to its people and then recursively handles each dependent task, so a
        /// task at any depth reaches the people it names. A task without assigned Guids is skipped,
        /// but its dependent tasks are still visited.
        /// </summary>
        private void FindAssignedPersonnel(ZENDELIA.Model.Management.Task t, ZENDELIA.Model.Management.Project proj)
        {
            if (t.AssignedPersonnel.Count > 0)
            {
                AssociateTasksToPersonnel(t.AssignedPersonnel, t, proj);
            }

            foreach (ZENDELIA.Model.Management.Task dependentTask in t.DependentTasks)
            {
                FindAssignedPersonnel(dependentTask, proj);
            }
        }

        /// <summary>
        /// For each Guid, every group and then the catch-all group are searched. A person listed in
        /// two group items receives the task twice, and a Guid that matches nobody adds nothing.
        /// </summary>
        private void AssociateTasksToPersonnel(ObservableCollection<Guid> assPersonnel, ZENDELIA.Model.Management.Task t, ZENDELIA.Model.Management.Project proj)
        {
            foreach (Guid g in assPersonnel)
            {
                foreach (ZENDELIA.Model.Management.Group group in proj.Groups)
                {
                    AddTaskToPersonnel(group, g, t);
                }
                AddTaskToPersonnel(proj.CatchAllGroup, g, t);
            }
        }

        /// <summary>
        /// Compares PersonGuid across every item of the group; each match gets the task appended to
        /// its Tasks list.
        /// </summary>
        private void AddTaskToPersonnel(ZENDELIA.Model.Management.Group g, Guid guid, ZENDELIA.Model.Management.Task t)
        {
            foreach (ZENDELIA.Model.Management.GroupItems gi in g.Personel)
            {
                foreach (ZENDELIA.Model.Management.BasePersonel bp in gi.Personel)
                {
                    if (bp.PersonGuid == guid)
                    {
                        bp.Tasks.Add(t);
                    }
                }
            }
        }

        #endregion - Load - Methods

        #endregion

        #region Process Button Presses

        /// <summary>
        /// Re-attaches the routed button handlers and shows the new-project button; ReleaseEvents
        /// removes exactly these. The handlers are already attached when SetGenericRibbonButtons
        /// builds the buttons, so calls must alternate, starting with ReleaseEvents, or a press
        /// runs its handler twice. Buttons not named here, such as login, XML export and the two
        /// TfsItems buttons, keep their handlers throughout.
        /// </summary>
        public override void ResyncEvents()
        {
            foreach (GenericRibbonButtons gbtns in RibbonButtons)
            {
                if (gbtns.Name == "btnProjBack")
                {
                    gbtns.ButtonPress += mCommonEvents.BackNavPressed;
                }
                else if (gbtns.Name == "btnProjForward")
                {
                    gbtns.ButtonPress += mCommonEvents.ForwardNavPressed;
                }
                else if (gbtns.Name == "btnProjNewProj")
                {
                    gbtns.ButtonPress += btnAddNewProj_Click;
                    // The new-project button is visible only while this view's handlers are
                    // attached.
                    gbtns.setCollapsed(false);
                }
                else if (gbtns.Name == "btnProjSaveExcel")
                {
                    gbtns.ButtonPress += mCommonEvents.SaveExcel_Pressed;
                }
                else if (gbtns.Name == "btnAddNewGroup")
                {
                    gbtns.ButtonPress += mCommonEvents.btnAddNewGroup_Click;
                }
                else if (gbtns.Name == "btnTaskSettings")
                {
                    gbtns.ButtonPress += mCommonEvents.btnTaskSettings_Click;
                }
                else if (gbtns.Name == "btnAddTask")
                {
                    gbtns.ButtonPress += mCommonEvents.btnAddTask_Click;
                }
                else if (gbtns.Name == "btnViewAgile")
                {
                    gbtns.ButtonPress += mCommonEvents.btnViewAgile_Click;
                }
                else if (gbtns.Name == "btnViewGantt")
                {
                    gbtns.ButtonPress += mCommonEvents.btnViewGantt_Click;
                }
            }
        }

        /// <summary>
        /// Detaches the handlers that ResyncEvents attaches and collapses the new-project button,
        /// so presses no longer reach the handlers removed here.
        /// </summary>
        public override void ReleaseEvents()
        {
            foreach (GenericRibbonButtons gbtns in RibbonButtons)
            {
                if (gbtns.Name == "btnProjBack")
                {
                    gbtns.ButtonPress -= mCommonEvents.BackNavPressed;
                }
                else if (gbtns.Name == "btnProjForward")
                {
                    gbtns.ButtonPress -= mCommonEvents.ForwardNavPressed;
                }
                else if (gbtns.Name == "btnProjNewProj")
                {
                    gbtns.ButtonPress -= btnAddNewProj_Click;
                    gbtns.setCollapsed(true);
                }
                else if (gbtns.Name == "btnProjSaveExcel")
                {
                    gbtns.ButtonPress -= mCommonEvents.SaveExcel_Pressed;
                }
                else if (gbtns.Name == "btnAddNewGroup")
                {
                    gbtns.ButtonPress -= mCommonEvents.btnAddNewGroup_Click;
                }
                else if (gbtns.Name == "btnTaskSettings")
                {
                    gbtns.ButtonPress -= mCommonEvents.btnTaskSettings_Click;
                }
                else if (gbtns.Name == "btnAddTask")
                {
                    gbtns.ButtonPress -= mCommonEvents.btnAddTask_Click;
                }
                else if (gbtns.Name == "btnViewAgile")
                {
                    gbtns.ButtonPress -= mCommonEvents.btnViewAgile_Click;
                }
                else if (gbtns.Name == "btnViewGantt")
                {
                    gbtns.ButtonPress -= mCommonEvents.btnViewGantt_Click;
                }
            }
        }

        /// <summary>
        /// Builds the button shown for this view when it is closed; pressing it runs
        /// CloseButtonPressed.
        /// </summary>
        private ClosedRibbonButton SetClosedRibbonButton()
        {
            ClosedRibbonButton crb = new ClosedRibbonButton();

            crb.Image = mRibbonButtons.btnClosedProjectImage.Source;
            crb.Text = mRibbonButtons.btnClosedProjectLbl.Text;
            crb.Name = "btnProjectClosed";
            crb.ButtonPress += CloseButtonPressed;

            return crb;
        }

        /// <summary>
        /// Builds the ribbon buttons in display order and attaches each button's handler. The order
        /// is back, forward, login, Excel and XML export, new project, add group, task settings,
        /// add task, the Gantt/Agile pair and the two TfsItems buttons. The group, task-settings,
        /// add-task and view buttons start collapsed.
        /// </summary>
        private List<GenericRibbonButtons> SetGenericRibbonButtons()
        {
            List<GenericRibbonButtons> genericRibbonButtons = new List<GenericRibbonButtons>();

            GenericRibbonButtons backButton = new GenericRibbonButtons();
            backButton.Text = mRibbonButtons.btnBackLbl.Text;
            backButton.Image = mRibbonButtons.btnBackImage.Source;
            backButton.Name = "btnProjBack";
            backButton.ButtonPress += mCommonEvents.BackNavPressed;
            genericRibbonButtons.Add(backButton);

            GenericRibbonButtons forwardButton = new GenericRibbonButtons();
            forwardButton.Text = mRibbonButtons.btnForwardLbl.Text;
            forwardButton.Image = mRibbonButtons.btnForwardImage.Source;
            forwardButton.Name = "btnProjForward";
            forwardButton.ButtonPress += mCommonEvents.ForwardNavPressed;
            genericRibbonButtons.Add(forwardButton);

            GenericRibbonButtons loginButton = new GenericRibbonButtons();
            loginButton.Text = mRibbonButtons.btnLoginLbl.Text;
            loginButton.Image = mRibbonButtons.btnLoginImage.Source;
            loginButton.Name = "btnProjLogin";
            // Login stays wired while another view holds the buttons, and acts once.
            loginButton.ButtonPress += Login_Pressed;
            loginButton.RouteEvent = false;
            genericRibbonButtons.Add(loginButton);

            GenericRibbonButtons saveExcelButton = new GenericRibbonButtons();
            saveExcelButton.Text = mRibbonButtons.btnSaveExcelLbl.Text;
            saveExcelButton.Image = mRibbonButtons.btnSaveExcelImage.Source;
            saveExcelButton.Name = "btnProjSaveExcel";
            saveExcelButton.ButtonPress += mCommonEvents.SaveExcel_Pressed;
            saveExcelButton.RouteEvent = false;
            genericRibbonButtons.Add(saveExcelButton);

            GenericRibbonButtons saveXmlButton = new GenericRibbonButtons();
            saveXmlButton.Text = mRibbonButtons.btnSaveXmlLbl.Text;
            saveXmlButton.Image = mRibbonButtons.btnSaveXmlImage.Source;
            saveXmlButton.Name = "btnProjSaveXml";
            saveXmlButton.ButtonPress += SaveXml_Pressed;
            saveXmlButton.RouteEvent = false;
            genericRibbonButtons.Add(saveXmlButton);

            GenericRibbonButtons newProjButton = new GenericRibbonButtons();
            newProjButton.Text = mRibbonButtons.btnAddNewProjectLbl.Text;
            newProjButton.Image = mRibbonButtons.btnAddNewProjectImage.Source;
            newProjButton.Name = "btnProjNewProj";
            newProjButton.RouteEvent = false;
            newProjButton.ButtonPress += btnAddNewProj_Click;
            genericRibbonButtons.Add(newProjButton);

            GenericRibbonButtons addGroupButton = new GenericRibbonButtons();
            addGroupButton.Text = mRibbonButtons.rbtnNewGroupLbl.Text;
            addGroupButton.Image = mRibbonButtons.rbtnNewGroupImage.Source;
            addGroupButton.Name = "btnAddNewGroup";
            addGroupButton.RouteEvent = false;
            addGroupButton.ButtonPress += mCommonEvents.btnAddNewGroup_Click;
            addGroupButton.setCollapsed(true);
            genericRibbonButtons.Add(addGroupButton);

            GenericRibbonButtons taskSettingsButton = new GenericRibbonButtons();
            taskSettingsButton.Text = mRibbonButtons.rbtnTaskSettingsLbl.Text;
            taskSettingsButton.Image = mRibbonButtons.rbtnTaskSettingsImage.Source;
            taskSettingsButton.Name = "btnTaskSettings";
            taskSettingsButton.RouteEvent = false;
            taskSettingsButton.ButtonPress += mCommonEvents.btnTaskSettings_Click;
            taskSettingsButton.setCollapsed(true);
            genericRibbonButtons.Add(taskSettingsButton);

            GenericRibbonButtons addTaskButton = new GenericRibbonButtons();
            addTaskButton.Text = mRibbonButtons.rbtnAddTaskLbl.Text;
            addTaskButton.Image = mRibbonButtons.rbtnAddTaskImage.Source;
            addTaskButton.Name = "btnAddTask";
            addTaskButton.RouteEvent = false;
            addTaskButton.ButtonPress += mCommonEvents.btnAddTask_Click;
            addTaskButton.setCollapsed(true);
            genericRibbonButtons.Add(addTaskButton);

            GenericRibbonButtons viewAgileButton = new GenericRibbonButtons();
            viewAgileButton.Text = mRibbonButtons.rbtnViewAgileLbl.Text;
            viewAgileButton.Image = mRibbonButtons.rbtnViewAgileImage.Source;
            viewAgileButton.Name = "btnViewAgile";
            viewAgileButton.RouteEvent = false;
            viewAgileButton.ButtonPress += mCommonEvents.btnViewAgile_Click;
            viewAgileButton.setCollapsed(true);

            GenericRibbonButtons viewGanttButton = new GenericRibbonButtons();
            viewGanttButton.Text = mRibbonButtons.rbtnViewGanttLbl.Text;
            viewGanttButton.Image = mRibbonButtons.rbtnViewGanttImage.Source;
            viewGanttButton.Name = "btnViewGantt";
            viewGanttButton.ButtonPress += mCommonEvents.btnViewGantt_Click;
            viewGanttButton.setCollapsed(true);
            // The Gantt and Agile buttons refer to each other through associatedGenericButton;
            // Agile is added to the list only after both links are set, so it comes after Gantt.
            viewGanttButton.associatedGenericButton = viewAgileButton;
            viewGanttButton.RouteEvent = false;
            genericRibbonButtons.Add(viewGanttButton);

            viewAgileButton.associatedGenericButton = viewGanttButton;
            genericRibbonButtons.Add(viewAgileButton);

            GenericRibbonButtons connectTFSButton = new GenericRibbonButtons();
            connectTFSButton.Text = mRibbonButtons.rbtnSourceControlLbl.Text;
            connectTFSButton.Image = mRibbonButtons.rbtnSourceControlImage.Source;
            connectTFSButton.Name = "btnConnectTFS";
            connectTFSButton.ButtonPress += btnConnectTFS_Click;
            connectTFSButton.RouteEvent = false;
            genericRibbonButtons.Add(connectTFSButton);

            GenericRibbonButtons grabFromTFSButton = new GenericRibbonButtons();
            grabFromTFSButton.Text = mRibbonButtons.rbtnSourceControlApplyLbl.Text;
            grabFromTFSButton.Image = mRibbonButtons.rbtnSourceControlApplyImage.Source;
            grabFromTFSButton.Name = "btnGrabFromTFS";
            grabFromTFSButton.ButtonPress += btnGrabFromTFS_Click;
            grabFromTFSButton.RouteEvent = false;
            genericRibbonButtons.Add(grabFromTFSButton);

            return genericRibbonButtons;
        }

        #endregion

        /// <summary>
        /// Calls RegisteredUC.ModifiedProject with true when a handler is attached; it runs from
        /// CommonEvents and directly after a new project is created.
        /// </summary>
        private void mCommonEvents_ModifiedProject()
        {
            Display.Windows.WPFModel.RegisteredUC registeredUC = RegisteredUC.Instance;
            if (registeredUC.ModifiedProject != null)
            {
                registeredUC.ModifiedProject(true);
            }
        }

        /// <summary>
        /// Finds the first class in TfsItems whose full name ends in ".SelectTfsServer", builds it
        /// with its parameterless constructor, and stores the result of its Connect method as
        /// TfsConnection. SaveTFS and the grab button then use that connection. A null TfsItems or
        /// a DllNotFoundException reports the not-installed message. Any other exception reports a
        /// general connection error, and TfsConnection then keeps its earlier value.
        /// </summary>
        private void btnConnectTFS_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mProjectInfo.TfsItems != null)
                {
                    Type[] types = mProjectInfo.TfsItems.GetTypes();
                    foreach (Type type in types)
                    {
                        if (type.IsClass)
                        {
                            if (type.FullName.EndsWith(".SelectTfsServer"))
                            {
                                object propertyInstance = Activator.CreateInstance(type);
                                mProjectInfo.TfsConnection = type.InvokeMember("Connect", BindingFlags.InvokeMethod, null, propertyInstance, null);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    ZENDELIA.Model.Output output = new ZENDELIA.Model.Output();
                    output.Message = "TFS Does not seem to be installed on your machine or is not up to date.\r\n" +
                        "Visit msdn.com to obtain the latest TFS Power Tools.";
                    output.File = output.FilePath = "TELNETRA.Apps.ProjectManagement";
                    output.TypeEnum = ZENDELIA.Model.OutputType.Generic;
                    if (mRegisteredUC.ReportErrors != null)
                    {
                        mRegisteredUC.ReportErrors(output);
                    }
                }
            }
            catch (System.DllNotFoundException)
            {
                ZENDELIA.Model.Output output = new ZENDELIA.Model.Output();
                output.Message = "TFS Does not seem to be installed on your machine or is not up to date.\r\n" +
                    "Visit msdn.com to obtain the latest TFS Power Tools.";
                output.File = output.FilePath = "TELNETRA.Apps.ProjectManagement";
                output.TypeEnum = ZENDELIA.Model.OutputType.Generic;
                if (mRegisteredUC.ReportErrors != null)
                {
                    mRegisteredUC.ReportErrors(output);
                }
            }
            catch
            {
                ZENDELIA.Model.Output output = new ZENDELIA.Model.Output();
                output.Message = "An error occured when attempting to connect to TFS.";
                output.File = output.FilePath = "TELNETRA.Apps.ProjectManagement";
                output.TypeEnum = ZENDELIA.Model.OutputType.Generic;
                if (mRegisteredUC.ReportErrors != null)
                {
                    mRegisteredUC.ReportErrors(output);
                }
            }
        }

        /// <summary>
        /// Reports an error when TfsItems is unset or no project is current. Otherwise it builds
        /// the first class whose full name ends in ".LoadFromTfs" with TfsConnection and the shared
        /// ProjectInfo, and calls its GrabFromTFS_Click with RegisteredUC. If no type matches, the
        /// press does nothing.
        /// </summary>
        private void btnGrabFromTFS_Click(object sender, RoutedEventArgs e)
        {
            ZENDELIA.Model.Output output;

            if (mProjectInfo.TfsItems == null)
            {
                output = new ZENDELIA.Model.Output();
                output.Message = "TFS Does not seem to be installed on your machine or is not up to date.\r\n" +
                    "Visit msdn.com to obtain the latest TFS Power Tools.";
                output.File = output.FilePath = "TELNETRA.Apps.ProjectManagement";
                output.TypeEnum = ZENDELIA.Model.OutputType.Generic;
                if (mRegisteredUC.ReportErrors != null)
                {
                    mRegisteredUC.ReportErrors(output);
                }
            }
            else if (mProjectInfo.CurrentProject == null)
            {
                output = new ZENDELIA.Model.Output();
                output.Message = "No Active Project. Select a Project to Upload first.";
                output.File = output.FilePath = "TELNETRA.Apps.ProjectManagement";
                output.TypeEnum = ZENDELIA.Model.OutputType.Generic;
                if (mRegisteredUC.ReportErrors != null)
                {
                    mRegisteredUC.ReportErrors(output);
                }
            }
            else
            {
                Type[] types = mProjectInfo.TfsItems.GetTypes();
                foreach (Type type in types)
                {
                    if (type.IsClass)
                    {
                        if (type.FullName.EndsWith(".LoadFromTfs"))
                        {
                            object propertyInstance = Activator.CreateInstance(type, mProjectInfo.TfsConnection, mProjectInfo);
                            object reesult = type.InvokeMember("GrabFromTFS_Click", BindingFlags.InvokeMethod, null, propertyInstance, new object[] { mRegisteredUC });
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the login window when a project has a person to log in as, and binds the
        /// project list to the projects the login leaves. Returns whether it was shown.
        /// </summary>
        private bool ShowLogin()
        {
            // Login is offered as soon as one project has a person in any item of its catch-all
            // group or of any of its groups; groups whose items hold no people do not count.
            bool login = false;
            foreach (ZENDELIA.Model.Management.Project project in mProjectInfo.Projects)
            {
                if (project.CatchAllGroup.Personel.Any(gi => gi.Personel.Count > 0))
                {
                    login = true;
                    break;
                }
                else if (project.Groups != null && project.Groups.Any(g => g.Personel.Any(gi => gi.Personel.Count > 0)))
                {
                    login = true;
                    break;
                }
            }

            if (login)
            {
                LoginPopup popup = new LoginPopup(mProjectInfo);
                // Owner ties the dialog to the hosting window, and ShowDialog blocks until the
                // login window closes.
                popup.Owner = this.Owner as Window;

                popup.ShowDialog();
                // Setting DataContext to null before assigning it again forces the list to rebind,
                // since assigning the same collection again would not refresh it.
                lvProjects.DataContext = null;
                lvProjects.DataContext = mProjectInfo.Projects;
            }
            return login;
        }

        /// <summary>
        /// Reports why no login window appeared: no person exists in any project, or there is no
        /// project list at all.
        /// </summary>
        private void Login_Pressed(object sender, RoutedEventArgs e)
        {
            if (mProjectInfo.Projects != null)
            {
                if (!ShowLogin())
                {
                    ZENDELIA.Model.Output output = new ZENDELIA.Model.Output();
                    output.Message = "No Users Established for any Project.";
                    output.File = output.FilePath = "TELNETRA.Apps.ProjectManagement";
                    output.TypeEnum = ZENDELIA.Model.OutputType.Generic;
                    if (mRegisteredUC.ReportErrors != null)
                    {
                        mRegisteredUC.ReportErrors(output);
                    }
                }
            }
            else
            {
                ZENDELIA.Model.Output output = new ZENDELIA.Model.Output();
                output.Message = "No Projects Defined.";
                output.File = output.FilePath = "TELNETRA.Apps.ProjectManagement";
                output.TypeEnum = ZENDELIA.Model.OutputType.Generic;
                if (mRegisteredUC.ReportErrors != null)
                {
                    mRegisteredUC.ReportErrors(output);
                }
            }
        }

        /// <summary>
        /// Exports the project file as readable XML, for a person with Adminstrator permission
        /// only. The file at mDefaultProjPathXml is decrypted in place and loaded, then offered
        /// through a save dialog. It is encrypted again afterwards, whether the user saved or
        /// cancelled.
        /// </summary>
        private void SaveXml_Pressed(object sender, RoutedEventArgs e)
        {
            if (mProjectInfo.LoggedInPersonnel != null && mProjectInfo.LoggedInPersonnel.Permissions == ZENDELIA.Model.Management.PersonnelPermission.Adminstrator)
            {
                RegisteredUC registeredUC = RegisteredUC.Instance;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                Display.Windows.WPFModel.ProjectInfo projInfo = new Display.Windows.WPFModel.ProjectInfo();
                // Without a path from an earlier load or save, there is nothing to export.
                if (mDefaultProjPathXml.Length > 0)
                {
                    if (MessageBox.Show("This will decrypt the information stored for this project thus potentially containing sensative information!\r\n\r\nDistribution of this information is ill-advised!\r\n\r\nDo you wish to continue?", "Warning", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.No)
                    {
                        return;
                    }
                    // Records whether the file on disk is currently decrypted, so the catch knows
                    // whether to encrypt it back.
                    bool decrypted = false;
                    try
                    {
                        projInfo.DecryptFile(mDefaultProjPathXml);
                        decrypted = true;
                        doc.Load(mDefaultProjPathXml);
                    }
                    catch (Exception ex)
                    {
                        // A file that was decrypted is encrypted again before the error is shown.
                        if (decrypted)
                        {
                            projInfo.EncryptFile(mDefaultProjPathXml);
                        }
                        ZENDELIA.Model.Output output = new ZENDELIA.Model.Output();
                        output.TypeEnum = ZENDELIA.Model.OutputType.TFS;
                        output.Position = 0;
                        output.LineNumber = 0;
                        output.Message = ex.Message;
                        if (registeredUC.ReportErrors != null)
                        {
                            registeredUC.ReportErrors(output);
                        }
                        return;
                    }
                }
                else
                {
                    if (registeredUC.ReportErrors != null)
                    {
                        ZENDELIA.Model.Output output = new ZENDELIA.Model.Output();
                        output.TypeEnum = ZENDELIA.Model.OutputType.TFS;
                        output.Position = 0;
                        output.LineNumber = 0;
                        output.Message = "No Data to Save!\r\nSave the TELNETRA Project First from the drop-down button!";
                        registeredUC.ReportErrors(output);
                    }

                    return;
                }

                Microsoft.Win32.SaveFileDialog dialog = new SaveFileDialog();
                // Replace swaps the .telnetra extension for the suffix, so Alpha.telnetra is
                // suggested as AlphaProject Management.xml.
                dialog.FileName = Path.GetFileName(mDefaultProjPathXml).Replace(".telnetra", "Project Management.xml");
                // The pattern *xml matches any file name ending in xml.
                dialog.Filter = "XML Files|*xml";
                if (dialog.ShowDialog() == true)
                {
                    doc.Save(dialog.FileName);
                }

                //Encrypt the project file again
                if (mDefaultProjPathXml.Length > 0)
                {
                    projInfo.EncryptFile(mDefaultProjPathXml);
                }
            }
            else
            {
                MessageBox.Show("Only Adminstrators have the ability to save projects as XML.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CloseButtonPressed(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Dbl-click, the project is opened and displayed here
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lvProjects_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // With no selection, a double-click changes nothing.
            if (lvProjects.SelectedItem != null)
            {
                mProjectInfo.CurrentProject = lvProjects.SelectedItem as ZENDELIA.Model.Management.Project;
                // Without a SwapDisplay handler, the selected project only becomes current and
                // this view stays shown.
                if (SwapDisplay != null)
                {
                    mProjectInfo.CurrentProject = lvProjects.SelectedItem as ZENDELIA.Model.Management.Project;

                    // This view is pushed so that the back button can return to it.
                    mProjectInfo.BackNav.Push(new NavObject() { UserControl = this, TypeToMod = TypeToModify.ProjectManagement });
                    // A new path through the views: what lay forward is gone.
                    mProjectInfo.ForwardNav.Clear();

                    // Each opening builds a new TeamManagement rather than reusing the previous
                    // one.
                    teamManagement = new TeamManagement();
                    mProjectInfo.CurrentDisplay = teamManagement;
                    mProjectInfo.CurrentTypeToModify = TypeToModify.TeamManagement;
                    // Swaps by control names, from this view's Name, ProjectManagement, to the new
                    // view's Name.
                    SwapDisplay(this.Name, teamManagement.Name);
                }
            }
        }

        /// <summary>
        /// Opens the name popup when nobody is logged in or the logged-in person has Adminstrator
        /// permission; any other user gets no response.
        /// </summary>
        private void btnAddNewProj_Click(object sender, RoutedEventArgs e)
        {
            if (mProjectInfo.LoggedInPersonnel == null
                 ||
                mProjectInfo.LoggedInPersonnel.Permissions == ZENDELIA.Model.Management.PersonnelPermission.Adminstrator)
            {
                ppAddProject.IsOpen = true;
                tbProjName.Focus();
            }
        }

        /// <summary>
        /// Deletes A Project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void miDelete_Click(object sender, RoutedEventArgs e)
        {
            // Unlike adding a project, deleting needs a logged-in Adminstrator, so with nobody
            // logged in the request is refused with a message.
            if (mProjectInfo.LoggedInPersonnel == null || mProjectInfo.LoggedInPersonnel.Permissions != ZENDELIA.Model.Management.PersonnelPermission.Adminstrator)
            {
                ZENDELIA.Model.Output output = new ZENDELIA.Model.Output();
                output.TypeEnum = ZENDELIA.Model.OutputType.Generic;
                output.Position = 0;
                output.LineNumber = 0;
                output.Message = $"Log in as an Adminstrator to delete Projects.";
                ReportErrors(output);
                return;
            }

            if (lvProjects.SelectedItem != null)
            {
                // i is stepped back after each removal, so every pass reads index 0. The loop
                // relies on a project removed from Projects also leaving the list view's
                // SelectedItems, which shrinks the count to zero.
                for (int i = 0; i < lvProjects.SelectedItems.Count; i++)
                {
                    ZENDELIA.Model.Management.Project proj = lvProjects.SelectedItems[i] as ZENDELIA.Model.Management.Project;
                    // CurrentProject is cleared when it is among the deleted projects.
                    if (mProjectInfo.CurrentProject == proj)
                    {
                        mProjectInfo.CurrentProject = null;
                    }
                    mProjectInfo.Projects.Remove(proj);
                    i--;
                }
                lvProjects.DataContext = null;
                lvProjects.DataContext = mProjectInfo.Projects;

            }
        }

        #region New Project Functionality

        /// <summary>
        /// Creates a project named from the popup text, makes it current and adds it to Projects.
        /// When SwapDisplay is set, it also records this view for back navigation, opens a new
        /// TeamManagement and flags the project as modified. An empty name keeps the popup open and
        /// reports an error instead.
        /// </summary>
        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            if (tbProjName.Text.Length > 0)
            {
                ppAddProject.IsOpen = false;
                mProjectInfo.CurrentProject = new ZENDELIA.Model.Management.Project();
                mProjectInfo.CurrentProject.Name = tbProjName.Text;

                // Contains uses the Project's equality, so the new project is added unless
                // Projects already holds one equal to it.
                if (!mProjectInfo.Projects.Contains(mProjectInfo.CurrentProject))
                {
                    mProjectInfo.Projects.Add(mProjectInfo.CurrentProject);
                    lvProjects.DataContext = null;
                    lvProjects.DataContext = mProjectInfo.Projects;
                }
                if (SwapDisplay != null)
                {
                    mProjectInfo.BackNav.Push(new NavObject() { UserControl = this, TypeToMod = TypeToModify.ProjectManagement });
                    // A new path through the views: what lay forward is gone.
                    mProjectInfo.ForwardNav.Clear();
                    teamManagement = new TeamManagement();
                    mProjectInfo.CurrentDisplay = teamManagement;
                    mProjectInfo.CurrentTypeToModify = TypeToModify.TeamManagement;
                    SwapDisplay(this.Name, teamManagement.Name);
                    // The modified flag is raised only on this path; without SwapDisplay, the new
                    // project is added but not flagged.
                    mCommonEvents_ModifiedProject();
                }
            }
            else
            {
                ZENDELIA.Model.Output output = new ZENDELIA.Model.Output();
                output.TypeEnum = ZENDELIA.Model.OutputType.Generic;
                output.Position = 0;
                output.LineNumber = 0;
                output.Message = $"A project name is required!";
                ReportErrors(output);
            }
        }

        /// <summary>
        /// Passes the message to the host's ReportErrors callback; with no callback attached, the
        /// message is dropped.
        /// </summary>
        private void ReportErrors(ZENDELIA.Model.Output output)
        {
            if (mRegisteredUC.ReportErrors != null)
            {
                mRegisteredUC.ReportErrors(output);
            }
        }

        /// <summary>
        /// Walks from the Popup through its Border and StackPanel to reach tbProjName, so the
        /// popup's XAML must keep that nesting or these casts throw InvalidCastException.
        /// </summary>
        private void ppAddProject_Opened(object sender, EventArgs e)
        {
            System.Windows.Controls.Primitives.Popup p = (System.Windows.Controls.Primitives.Popup)sender;
            System.Windows.Controls.Border orgBorder = (System.Windows.Controls.Border)p.Child;
            StackPanel sp = (StackPanel)orgBorder.Child;
            TextBox projName = (TextBox)sp.FindName("tbProjName");
            projName.Focus();
        }

        private void tbProjName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return only moves focus to the Continue button; it does not create the project
            // itself.
            if (e.Key == Key.Return)
            {
                btnContinue.Focus();
            }
        }

        private void btnCancelNewProj_Click(object sender, RoutedEventArgs e)
        {
            // Closes the popup without creating a project; the typed name stays in tbProjName for
            // the next opening.
            ppAddProject.IsOpen = false;
        }

        #endregion
    }
}
