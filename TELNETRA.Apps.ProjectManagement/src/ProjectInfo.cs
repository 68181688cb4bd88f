/*
 * Holds app-wide state in one lazily created instance: the project list, assigned personnel, the
 * current project, display and logged-in person, and the back and forward navigation stacks. The
 * constructor fills each collection with an empty one. It then probes for a work item tracking
 * client assembly by trying three versioned names in turn. Only when one of them loads does it
 * load the app's own TFS assembly; otherwise TfsItems stays null.
 */
using TELNETRA.ZENDELIA.Model.Management;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TELNETRA.Apps.ProjectManagement
{
    public class ProjectInfo
    {
        /// <summary>
        /// Role group names, kept as public constants so one spelling is shared.
        /// </summary>
        public const string MANAGERS = "Managers";
        public const string DEVELOPERS = "Developers";
        public const string TESTERS = "Testers";
        public const string QUALITYASSURANCE = "Quality Assurance";

        #region Variables

        /// <summary>
        /// Backing field for Instance; stays null until Instance is first read.
        /// </summary>
        private static ProjectInfo mInstance;

        /// <summary>
        /// Typed as object, so no TFS type is referenced in this class.
        /// </summary>
        private object mTfsConnection;

        private ObservableCollection<Project> mProjects;

        private ObservableCollection<BasePersonel> mAssignedPersonnel;

        private Project mCurrentProject;

        private BasePersonel mLoggedInPersonnel;

        /// <summary>
        /// Null when neither the client assembly nor the app's TFS assembly could be loaded.
        /// </summary>
        private System.Reflection.Assembly mTfsItems;

        private bool mEnforceDateColor;

        private Stack<NavObject> mBackNav;

        private Stack<NavObject> mForwardNav;

        private Object mCurrentDisplay;

        private TypeToModify mCurrentTypeToModify;

        #endregion

        #region Constructor
        /// <summary>
        /// Private by default, so instances come only through Instance. Every collection is created
        /// here, so none reads as null unless a setter replaces it.
        /// </summary>
        ProjectInfo()
        {
            this.Projects = new ObservableCollection<Project>();
            this.AssignedPersonnel = new ObservableCollection<BasePersonel>();
            this.BackNav = new Stack<NavObject>();
            this.ForwardNav = new Stack<NavObject>();

            // Date coloring starts switched on.
            this.EnforceDateColor = true; 

            // Load tfs assembly

            try
            {
                bool wasLoaded = false;

                // Starts the probe at the first of the three names. wasLoaded becomes true only if
                // one of them loads.
                this.attemptLoadAssembly(0, ref wasLoaded);

                if (wasLoaded)
                {
                    // A failure here falls to the catch below, which also leaves TfsItems null.
                    this.mTfsItems = System.Reflection.Assembly.Load("TELNETRA.Apps.TeamFoundationServer, Version=1.0.0.0, Culture=neutral, PublicKeyToken=507caaf584b01bb7");
                }
                else
                {
                    this.mTfsItems = null;
                }
            }
            catch
            {
                // couldnt load assembly

                this.mTfsItems = null;
            }
            
        }

        /// <summary>
        /// Tries the name for the given iteration and, if it throws, calls itself with the next
        /// iteration. Example: if the first two names throw and the third loads, found becomes true
        /// after two recursive calls. At iteration 3 no case matches, so nothing throws and the
        /// recursion ends with found unchanged.
        /// </summary>
        void attemptLoadAssembly(int iteration, ref bool found)
        {
            try
            {
                // loop through trying to find the correct last, hopefully hit on first 9.0 
                switch(iteration)
                {
                    case 0:
                        System.Reflection.Assembly.Load(
                            "Microsoft.TeamFoundation.WorkItemTracking.Client, Version=9.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                        // Set only after Load returns, so a load that throws never marks the
                        // assembly as found.
                        found = true;
                        break;
                    case 1:
                        System.Reflection.Assembly.Load(
                            "Microsoft.TeamFoundation.WorkItemTracking.Client, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                        found = true;
                        break;
                    case 2:
                        System.Reflection.Assembly.Load(
                            "Microsoft.TeamFoundation.WorkItemTracking.Client, Version=11.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
                        found = true;
                        break;
                }
            }
            catch
            {
                // Pre-increment passes the next index rather than the current one.
                this.attemptLoadAssembly(++iteration, ref found);
            }
        }



        #endregion

        #region Singleton

        /// <summary>
        /// Builds the instance on the first read and returns that same object on every later read.
        /// </summary>
        public static ProjectInfo Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new ProjectInfo();
                }

                return mInstance;
            }
        }



        #endregion

        #region Getters and Setters

        /// <summary>
        /// Read-only; null means the TFS support could not be loaded.
        /// </summary>
        public System.Reflection.Assembly TfsItems
        {
            get
            {
                return this.mTfsItems;
            }
        }

        public object TfsConnection
        {
            get { return mTfsConnection; }
            set { mTfsConnection = value; }
        }

        public ObservableCollection<Project> Projects
        {
            get { return mProjects; }
            set { mProjects = value; }
        }

        /// <summary>
        /// The projects a login hid from the user; they are still saved.
        /// </summary>
        public List<Project> HiddenProjects { get; } = new List<Project>();

        public ObservableCollection<BasePersonel> AssignedPersonnel
        {
            get { return mAssignedPersonnel; }
            set { mAssignedPersonnel = value; }
        }

        public Project CurrentProject
        {
            get { return mCurrentProject; }
            set { mCurrentProject = value; }
        }

        public BasePersonel LoggedInPersonnel
        {
            get { return mLoggedInPersonnel; }
            set { mLoggedInPersonnel = value; }
        }

        /// <summary>
        /// Back history. Each NavObject pairs a saved control with the TypeToModify it was editing.
        /// </summary>
        public Stack<NavObject> BackNav
        {
            get { return mBackNav; }
            set { mBackNav = value; }
        }

        public Stack<NavObject> ForwardNav
        {
            get { return mForwardNav; }
            set { mForwardNav = value; }
        }

        public Object CurrentDisplay
        {
            get { return mCurrentDisplay; }
            set { mCurrentDisplay = value; }
        }

        public TypeToModify CurrentTypeToModify
        {
            get { return mCurrentTypeToModify; }
            set { mCurrentTypeToModify = value; }
        }

        public bool EnforceDateColor
        {
            get
            {
                return this.mEnforceDateColor;
            }
            set
            {
                // Assigns only when the value changes; the stored result is the same either way.
                if (this.mEnforceDateColor != value)
                {
                    mEnforceDateColor = value;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// One navigation step: the user control that was shown and the kind of item it was modifying,
    /// as held on the BackNav and ForwardNav stacks.
    /// </summary>
    public class NavObject
    {
        Object mSavedUserControl;

        TypeToModify mTypeToMod;

        public NavObject()
        {
        }


        public Object UserControl
        {
            get { return mSavedUserControl; }
            set { mSavedUserControl = value; }
        }

        public TypeToModify TypeToMod
        {
            get { return mTypeToMod; }
            set { mTypeToMod = value; }
        }
    }
}
