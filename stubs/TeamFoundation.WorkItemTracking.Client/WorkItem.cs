// Stand-in for the Team Foundation work-item tracking client (see WorkItemStore.cs): a work item
// of the Task type, its fields and its links.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    public class WorkItem
    {
        /// <summary>The states a Task may be in.</summary>
        private static readonly string[] States = { "To Do", "In Progress", "Done" };

        private readonly WorkItemStore mStore;

        /// <summary>A new, unsaved Task of the type's team project.</summary>
        public WorkItem(WorkItemType type) : this(type.Store)
        {
            Fields["System.TeamProject"].Value = type.Project.Name;
            Fields["System.WorkItemType"].Value = type.Name;
            Fields["System.State"].Value = States[0];
            Fields["System.AssignedTo"].Value = "";
        }

        internal WorkItem(WorkItemStore store)
        {
            mStore = store;
            Fields = new FieldCollection(this);
        }

        public int Id { get { return Fields["System.Id"].Value == null ? 0 : (int)Fields["System.Id"].Value; } }
        public string Title { get { return (string)Fields["System.Title"].Value; } set { Fields["System.Title"].Value = value; } }
        public string Description { get { return (string)Fields["System.Description"].Value; } set { Fields["System.Description"].Value = value; } }
        public FieldCollection Fields { get; }
        public List<Link> Links { get; } = new List<Link>();

        /// <summary>The fields whose values the Task type refuses: an empty title, or an unknown state.</summary>
        public ArrayList Validate()
        {
            ArrayList invalid = new ArrayList();
            if (string.IsNullOrEmpty(Title))
                invalid.Add(Fields["System.Title"]);
            if (!States.Contains(Fields["System.State"].Value as string))
                invalid.Add(Fields["System.State"]);
            return invalid;
        }

        public void Save()
        {
            if (Validate().Count > 0)
                throw new ValidationException("Work item " + Id + " has invalid fields.");
            if ((string)Fields["System.State"].Value == "Done" && Fields["Microsoft.VSTS.Common.ClosedDate"].Value == null)
                Fields["Microsoft.VSTS.Common.ClosedDate"].Value = DateTime.Now;
            mStore.Save(this);
        }
    }

    public class Field
    {
        internal Field(string name) { Name = name; }

        public string Name { get; }
        public object Value { get; set; }
    }

    public class FieldCollection : IEnumerable<Field>
    {
        /// <summary>The fields of the Task type.</summary>
        private static readonly string[] TaskFields =
        {
            "System.Id", "System.Title", "System.Description", "System.State", "System.AssignedTo", "System.TeamProject",
            "System.WorkItemType", "System.CreatedDate", "Microsoft.VSTS.Scheduling.StartDate", "Microsoft.VSTS.Scheduling.OriginalEstimate",
            "Microsoft.VSTS.Scheduling.CompletedWork", "Microsoft.VSTS.Scheduling.RemainingWork", "Microsoft.VSTS.Common.ClosedDate",
            "Microsoft.VSTS.CMMI.Blocked"
        };

        private readonly WorkItem mItem;
        private readonly Dictionary<string, Field> mFields = TaskFields.ToDictionary(name => name, name => new Field(name));

        internal FieldCollection(WorkItem item) { mItem = item; }

        /// <summary>
        /// Whether the field can be used: on a new work item every field of its type, on a saved
        /// one the fields that hold a value.
        /// </summary>
        public bool Contains(string name)
        {
            Field field;
            return mFields.TryGetValue(name, out field) && (mItem.Id == 0 || field.Value != null);
        }

        public Field this[string name]
        {
            get
            {
                Field field;
                if (!mFields.TryGetValue(name, out field))
                    throw new ArgumentException("The Task type has no field " + name + ".");
                return field;
            }
        }

        public IEnumerator<Field> GetEnumerator() { return mFields.Values.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Link { }

    public class RelatedLink : Link
    {
        public RelatedLink(int relatedWorkItemId)
        {
            RelatedWorkItemId = relatedWorkItemId;
        }

        public int RelatedWorkItemId { get; }
    }

    public class ValidationException : Exception
    {
        public ValidationException(string message) : base(message) { }
    }
}
