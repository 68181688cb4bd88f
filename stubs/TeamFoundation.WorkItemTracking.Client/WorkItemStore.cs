// Stand-in for the Team Foundation work-item tracking client, which cannot be had here. The work
// item store keeps the work items of a team project collection in the collection's own file (see
// the client stand-in), answers queries of the form "... where [field] = value and ...", with
// @name parameters, follows related links, validates work items against the Task type and saves
// them back to the file one at a time, against what the file holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItemStore
    {
        private static readonly object SaveLock = new object();
        private readonly string mLocation;
        private readonly List<WorkItem> mItems = new List<WorkItem>();
        private readonly List<string> mProjects = new List<string>();

        public WorkItemStore(TfsTeamProjectCollection collection)
        {
            mLocation = collection.Location;
            XElement root = XDocument.Load(mLocation).Root;
            mProjects.AddRange(root.Elements("Project").Select(p => (string)p.Attribute("Name")));
            foreach (XElement item in root.Elements("WorkItem"))
            {
                WorkItem workItem = new WorkItem(this);
                foreach (XElement field in item.Elements("Field"))
                    workItem.Fields[(string)field.Attribute("Name")].Value = FromText((string)field.Attribute("Type"), field.Value);
                workItem.Links.AddRange(item.Elements("Link").Select(l => new RelatedLink((int)l.Attribute("RelatedWorkItemId"))));
                mItems.Add(workItem);
            }
        }

        public ProjectCollection Projects { get { return new ProjectCollection(this, mProjects); } }

        /// <summary>The work items whose fields equal every condition of the query's where clause.</summary>
        public WorkItemCollection Query(string wiql, Dictionary<string, object> parameters)
        {
            int where = wiql.IndexOf(" where ", StringComparison.OrdinalIgnoreCase);
            IEnumerable<WorkItem> found = mItems;
            if (where >= 0)
            {
                foreach (string condition in Regex.Split(wiql.Substring(where + 7), @"\s+and\s+", RegexOptions.IgnoreCase))
                {
                    // Only equality conditions joined by "and" are parsed: a condition with no =
                    // sign, such as [State] <> 'Done', throws, and or, order by and other WIQL
                    // operators are not handled.
                    Match match = Regex.Match(condition, @"^\s*\[?([^\]=]+?)\]?\s*=\s*(.+?)\s*$");
                    if (!match.Success)
                        throw new ArgumentException("Unsupported query condition: " + condition);
                    string field = match.Groups[1].Value;
                    // Apart from ID and Work Item Type, fields must be named by reference name,
                    // such as System.State; a friendly name like State throws in the field lookup
                    // below, while WIQL accepts both.
                    field = field == "ID" || field == "Id" ? "System.Id" : field == "Work Item Type" ? "System.WorkItemType" : field;
                    string value = match.Groups[2].Value;
                    string wanted = value.StartsWith("@") ? Convert.ToString(parameters[value.Substring(1)], CultureInfo.InvariantCulture) : value.Trim('\'');
                    // Values are compared as invariant text, ignoring case, so [ID] = 07 matches
                    // nothing here, where WIQL compares the number.
                    found = found.Where(w => string.Equals(Convert.ToString(w.Fields[field].Value, CultureInfo.InvariantCulture), wanted, StringComparison.OrdinalIgnoreCase)).ToList();
                }
            }
            return new WorkItemCollection(found.ToList());
        }

        public WorkItem GetWorkItem(int id)
        {
            WorkItem item = mItems.FirstOrDefault(w => w.Id == id);
            // A missing id throws ArgumentException in this stub; the TFS client throws
            // DeniedOrNotExistException.
            if (item == null)
                throw new ArgumentException("There is no work item " + id + ".");
            return item;
        }

        /// <summary>
        /// Saves one work item as a server would: one save at a time, against what the file holds
        /// then. A new item gets the next Id there; the file's other items stay as they are.
        /// </summary>
        internal void Save(WorkItem item)
        {
            lock (SaveLock)
            {
                XDocument document = XDocument.Load(mLocation);
                List<XElement> stored = document.Root.Elements("WorkItem").ToList();
                if (item.Id == 0)
                {
                    item.Fields["System.Id"].Value = stored.Select(IdOf).DefaultIfEmpty(0).Max() + 1;
                    item.Fields["System.CreatedDate"].Value = DateTime.Now;
                    mItems.Add(item);
                }
                XElement old = stored.FirstOrDefault(e => IdOf(e) == item.Id);
                if (old != null)
                    old.ReplaceWith(ToElement(item));
                else
                    document.Root.Add(ToElement(item));
                document.Save(mLocation);
            }
        }

        private static int IdOf(XElement item)
        {
            return (int)item.Elements("Field").First(f => (string)f.Attribute("Name") == "System.Id");
        }

        private static XElement ToElement(WorkItem item)
        {
            return new XElement("WorkItem",
                item.Fields.Where(f => f.Value != null).Select(f => new XElement("Field", new XAttribute("Name", f.Name), new XAttribute("Type", f.Value.GetType().Name), ToText(f.Value))),
                item.Links.OfType<RelatedLink>().Select(l => new XElement("Link", new XAttribute("RelatedWorkItemId", l.RelatedWorkItemId))));
        }

        private static string ToText(object value)
        {
            return value is DateTime date ? XmlConvert.ToString(date, XmlDateTimeSerializationMode.RoundtripKind) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromText(string type, string text)
        {
            switch (type)
            {
                case "Int32": return int.Parse(text, CultureInfo.InvariantCulture);
                case "Double": return double.Parse(text, CultureInfo.InvariantCulture);
                case "DateTime": return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
                default: return text;
            }
        }
    }

    public class WorkItemCollection : IEnumerable<WorkItem>
    {
        private readonly List<WorkItem> mItems;

        internal WorkItemCollection(List<WorkItem> items) { mItems = items; }

        public int Count { get { return mItems.Count; } }

        public IEnumerator<WorkItem> GetEnumerator() { return mItems.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ProjectCollection
    {
        private readonly WorkItemStore mStore;
        private readonly List<string> mNames;

        internal ProjectCollection(WorkItemStore store, List<string> names) { mStore = store; mNames = names; }

        public Project this[string name]
        {
            get
            {
                if (!mNames.Contains(name))
                    throw new ArgumentException("There is no team project " + name + ".");
                return new Project(mStore, name);
            }
        }
    }

    public class Project
    {
        internal Project(WorkItemStore store, string name)
        {
            Name = name;
            WorkItemTypes = new WorkItemTypeCollection(store, this);
        }

        public string Name { get; }
        public WorkItemTypeCollection WorkItemTypes { get; }
    }

    public class WorkItemTypeCollection
    {
        private readonly WorkItemStore mStore;
        private readonly Project mProject;

        internal WorkItemTypeCollection(WorkItemStore store, Project project) { mStore = store; mProject = project; }

        /// <summary>The one work item type this stand-in knows: Task.</summary>
        public WorkItemType this[string name]
        {
            get
            {
                if (name != "Task")
                    throw new ArgumentException("There is no work item type " + name + ".");
                return new WorkItemType(mStore, mProject, name);
            }
        }
    }

    public class WorkItemType
    {
        internal WorkItemType(WorkItemStore store, Project project, string name)
        {
            Store = store;
            Project = project;
            Name = name;
        }

        internal WorkItemStore Store { get; }
        public Project Project { get; }
        public string Name { get; }
    }
}
