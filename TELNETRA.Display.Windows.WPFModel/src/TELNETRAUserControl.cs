/*
 * A WPF UserControl base that stores add-in data, host delegates and layout flags in plain
 * properties for the host and subclasses to set and read. RegisterUC adds the instance to the
 * shared RegisteredUC list; within this class, nothing takes it out again. An explicit Dispose
 * disposes the designer container and suppresses the finalizer, while the finalizer path calls
 * Dispose(false), which frees nothing here. ResyncEvents and ReleaseEvents are empty hooks for
 * subclasses.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using Microsoft.Win32;
using TELNETRA;



namespace TELNETRA.Display.Windows.WPFModel
{
    /// <summary>
    /// Every property is a bare field wrapper with no checks or change notification, so assigning a
    /// delegate or flag raises nothing by itself.
    /// </summary>
    public class TELNETRAUserControl : System.Windows.Controls.UserControl, AddIn, IDisposable
    {
        //AddIn data

        private object _Owner;
        /// <summary>
        /// Both items are untyped objects, so whoever reads them has to cast to the type the sender
        /// stored.
        /// </summary>
        private object _ItemsToPass;
        private object _ItemsRecieved;
        private bool _AddTab;
        private ViewTrendsHandler _ViewTrends;
        private RecievedDataHandler _RecievedData;
        private RequestDataHandler _RequestData;
        private AddInEventHandler _StatusEvent;

        //Currently used data
        private List<GenericRibbonButtons> _RibbonButtons;
        private ClosedRibbonButton _ClosedRibbonButton;
        private System.Windows.RoutedEventHandler _Complete;
        private System.Windows.RoutedEventHandler _SaveFired;
        private ModifiedProjectHandler _ModifiedProject;
        private System.Windows.RoutedEventHandler _ProjectLoad;
        private System.Windows.RoutedEventHandler _AfterProjectLoad;
        /// <summary>
        /// These flags start false and the strings null until something assigns them.
        /// </summary>
        private bool _isAdded;
        private bool _buttonsOnly;
        private string _cleanName;
        private bool _left_side;
        private bool _hide;
        private SwapDisplays _swapDisplay;
        private string _TELNETRA_UserControl_Association;


        //designer stuff
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent must run in every constructor so components exists before Dispose
        /// can release it.
        /// </summary>
        public TELNETRAUserControl()
        {
            //Designer stuff
            InitializeComponent();
        }

        /// <summary>
        /// Builds the same state as the parameterless constructor.
        /// </summary>
        public TELNETRAUserControl(System.ComponentModel.IContainer container)
        {
            //Designer stuff
            InitializeComponent();
        }

        #region Properties
        //Begin Property region

        public object Owner
        {
            get { return _Owner; }
            set { _Owner = value; }
        }

        public object ItemsToPass
        {
            get { return _ItemsToPass; }
            set { _ItemsToPass = value; }
        }

        public object ItemsRecieved
        {
            get { return _ItemsRecieved; }
            set { _ItemsRecieved = value; }
        }

        public bool AddTab
        {
            get { return _AddTab; }
            set { _AddTab = value; }
        }

        public ViewTrendsHandler ViewTrends
        {
            get { return _ViewTrends; }
            set { _ViewTrends = value; }
        }

        public RecievedDataHandler RecievedData
        {
            set { _RecievedData = value; }
            get { return _RecievedData; }
        }

        public RequestDataHandler RequestData
        {
            get { return _RequestData; }
            set { _RequestData = value; }
        }

        public AddInEventHandler StatusEvent
        {
            get { return _StatusEvent; }
            set { _StatusEvent = value; }
        }

        public List<GenericRibbonButtons> RibbonButtons
        {
            get { return _RibbonButtons; }
            set { _RibbonButtons = value; }
        }

        public ClosedRibbonButton ClosedRibbonButton
        {
            get { return _ClosedRibbonButton; }
            set { _ClosedRibbonButton = value; }
        }

        public System.Windows.RoutedEventHandler Complete
        {
            get { return _Complete; }
            set { _Complete = value; }
        }


        public System.Windows.RoutedEventHandler SaveFired
        {
            get { return _SaveFired; }
            set { _SaveFired = value; }
        }

        public ModifiedProjectHandler ModifiedProject
        {
            get { return _ModifiedProject; }
            set { _ModifiedProject = value; }
        }

        public System.Windows.RoutedEventHandler ProjectLoad
        {
            get { return _ProjectLoad; }
            set { _ProjectLoad = value; }
        }

        public System.Windows.RoutedEventHandler AfterProjectLoad
        {
            get { return _AfterProjectLoad; }
            set { _AfterProjectLoad = value; }
        }

        #endregion //End Property region


        /// <summary>
        /// No duplicate check: calling this twice puts the same control in the shared list twice,
        /// and observers see two additions.
        /// </summary>
        public void RegisterUC()
        {
            RegisteredUC Reg = RegisteredUC.Instance;
            Reg.UserControls.Add(this);        
        }

        #region Properties
        public bool IsAdded
        {
            get { return _isAdded; }
            set { _isAdded = value; }
        }

        public bool ButtonsOnly
        {
            get { return _buttonsOnly; }
            set { _buttonsOnly = value; }
        }

        public string CleanName
        {
            get { return _cleanName; }
            set { _cleanName = value; }
        }

        public bool LeftSide
        {
            get { return _left_side; }
            set { _left_side = value; }
        }

        public bool DefaultHidden
        {
            get { return _hide; }
            set { _hide = value; }
        }

        public SwapDisplays SwapDisplay
        {
            get { return _swapDisplay; }
            set { _swapDisplay = value; }
        }
        #endregion //End Properties

        #region virtual functions

        /// <summary>
        /// Empty in this class; calling it on a control that doesn't override it has no effect.
        /// </summary>
        public virtual void ResyncEvents()
        {
        }

        public virtual void ReleaseEvents()
        {
        }

#endregion//End Virtual functions

        #region Constructors/Destructors

        //Begins finilize methods
        ~TELNETRAUserControl()
        {
            // Passes false so finalization never touches components, a managed object that may
            // already have been finalized.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed after cleanup so Dispose(false) won't run again later.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overrides that free their own resources need to call this base version, or components is
        /// never disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                //cleanup
                if (components != null)
                {
                    components.Dispose();
                    // Nulling the field makes a second Dispose(true) skip this block, so disposing
                    // twice does nothing more.
                    components = null;
                }
            }
        }

        #endregion //Ends finilize methods

        #region Properties stuff
        /// <summary>
        /// Reads and writes _TELNETRA_UserControl_Association; nothing in this class assigns it, so
        /// it stays null until a caller sets it.
        /// </summary>
        public string AssociatedCSMSUC
        {
            get { return _TELNETRA_UserControl_Association; }
            set { _TELNETRA_UserControl_Association = value; }
        }


        #endregion 

        //Designer stuff
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
