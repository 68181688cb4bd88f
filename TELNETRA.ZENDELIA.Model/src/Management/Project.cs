/*
 * Models a managed project with its groups of people and its tasks. Name, Description, the planned
 * dates and Budget go through Notifying.Set, so bindings see their changes; the other members
 * raise nothing when set. Groups hold GroupItems, one per category, and each GroupItems holds
 * BasePersonel; each person also carries a list of tasks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TELNETRA.ZENDELIA.Model.Management
{
    public class Project : Notifying
    {
        private string mName;
        private string mDescription;
        // Starts after every date, so the budget graph's first date moves it earlier; EndDate
        // starts before every date.
        private DateTime mStartDate = DateTime.MaxValue;
        private DateTime mEndDate;
        private double mBudget;

        public string Name { get { return mName; } set { Set(ref mName, value); } }
        public string Description { get { return mDescription; } set { Set(ref mDescription, value); } }
        public DateTime StartDate { get { return mStartDate; } set { Set(ref mStartDate, value); } }
        public DateTime EndDate { get { return mEndDate; } set { Set(ref mEndDate, value); } }
        public double Budget { get { return mBudget; } set { Set(ref mBudget, value); } }
        /// <summary>
        /// Plain auto-properties: setting these raises no PropertyChanged, so a two-way binding
        /// does not see a change made from code.
        /// </summary>
        public DateTime ActualStartDate { get; set; }
        public DateTime ActualEndDate { get; set; }

        public Group CatchAllGroup { get; set; } = new Group();
        public ObservableCollection<Group> Groups { get; set; } = new ObservableCollection<Group>();
        public ObservableCollection<Task> Tasks { get; set; } = new ObservableCollection<Task>();

        public ObservableCollection<KeyValuePair<int, double>> CompletedTasks { get; set; } = new ObservableCollection<KeyValuePair<int, double>>();
        public ObservableCollection<KeyValuePair<int, double>> RemainingEffort { get; set; } = new ObservableCollection<KeyValuePair<int, double>>();
        public ObservableCollection<KeyValuePair<int, double>> IdealBurndown { get; set; } = new ObservableCollection<KeyValuePair<int, double>>();
        public ObservableCollection<KeyValuePair<int, double>> RemainingTasks { get; set; } = new ObservableCollection<KeyValuePair<int, double>>();
        public DateTime BurndownStart { get; set; }
        public DateTime BurndownEnd { get; set; }

        /// <summary>
        /// These three have no initializer and are null until assigned, unlike the collections
        /// above, so a reader must handle null.
        /// </summary>
        public List<KeyValuePair<DateTime, double>> ExpectedBudget { get; set; }
        public List<KeyValuePair<DateTime, double>> ActualBudget { get; set; }
        public ObservableCollection<KeyValuePair<DateTime, double>> BudgetThreshold { get; set; }

        /// <summary>
        /// Returns Name, which is null until set. WPF lists and combo boxes show this text when no
        /// template is given.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    public class Group
    {
        public string Name { get; set; }
        public ObservableCollection<GroupItems> Personel { get; set; } = new ObservableCollection<GroupItems>();

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>The people of one category (Managers, Developers, Testers, Quality Assurance) in a group.</summary>
    public class GroupItems
    {
        public string ObjectName { get; set; }
        public ObservableCollection<BasePersonel> Personel { get; set; } = new ObservableCollection<BasePersonel>();

        public override string ToString()
        {
            return ObjectName;
        }
    }

    public enum PersonnelPermission
    {
        None,
        Administrator,
        /// <summary>
        /// Aliases share a value: Adminstrator and ADMIN equal Administrator (1), and READONLY
        /// equals ReadOnly (2), so PM is 3 and Management is 4. Parsing any alias yields the same
        /// value, but turning a value into text may give any of its names.
        /// </summary>
        Adminstrator = Administrator,
        ADMIN = Administrator,
        ReadOnly,
        READONLY = ReadOnly,
        PM,
        Management
    }

    public class BasePersonel
    {
        /// <summary>
        /// A fresh Guid for each new instance, so two people built with the same names still
        /// differ.
        /// </summary>
        public Guid PersonGuid { get; set; } = Guid.NewGuid();
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// A null part becomes empty text: FirstName set with LastName null gives the first name
        /// followed by a space.
        /// </summary>
        public string FullName { get { return FirstName + " " + LastName; } }
        public double HoursPerYear { get; set; }
        public string Role { get; set; }
        public double Salary { get; set; }
        /// <summary>
        /// Computed on read, not stored: 52000 over 2080 hours gives 25. HoursPerYear of 0 gives
        /// positive infinity, or NaN when Salary is also 0.
        /// </summary>
        public double SalaryPerHour { get { return Salary / HoursPerYear; } }
        public System.Windows.Media.ImageSource Image { get; set; }
        public bool HasPassword { get; set; }
        /// <summary>The encrypted password.</summary>
        public string Password { get; set; }
        public PersonnelPermission Permissions { get; set; }
        public string TFSIdentity { get; set; }
        public Guid TfsIdentityGuid { get; set; }
        public ObservableCollection<Task> Tasks { get; set; } = new ObservableCollection<Task>();

        public override string ToString()
        {
            return FullName;
        }
    }
}
