/*
 * Keeps one shared registry, created on first access, that holds the list of TELNETRAUserControl
 * instances and a set of public delegate fields other code can assign and invoke. Reset empties
 * the list but keeps the same collection object and every delegate.
 */
using System.Collections.ObjectModel;


namespace TELNETRA.Display.Windows.WPFModel
{
    public class RegisteredUC
    {
        private static RegisteredUC _instance;
        public ReportProgressHandler ReportProgress;
        public ReportErrorsHandler ReportErrors;
        public PythonErrorHandler PythonErrors;
        public ModifiedProjectHandler ModifiedProject;
        public SwapDisplays SwapDisplay;
        public RequestDataHandler RequestData;
        public DisplayWaitCursorHandler DisplayWaitCursor;
        public ShowDockHandler ShowDock;
        public DisplayDefaultCursorHandler DisplayDefaultCursor;



        private ObservableCollection<TELNETRAUserControl> _userControl;

        /// <summary>
        /// Private, so the only way to get an instance is through Instance.
        /// </summary>
        private RegisteredUC()
        {
            UserControls = new ObservableCollection<TELNETRAUserControl>();
        }

        public static RegisteredUC Instance
        {
            get
            {
                // Created on the first read; every later read returns that same object.
                if (_instance == null)
                {
                    _instance = new RegisteredUC();
                }
                return _instance;
            }
        }

        public void Reset()
        {
            // Clear keeps the same collection, so anything already observing it gets the removal
            // notification. Assigning a new collection through the setter would leave those
            // observers on the old one.
            UserControls.Clear();
        }
        public ObservableCollection<TELNETRAUserControl> UserControls
        {
            get { return _userControl; }
            set { _userControl = value; }
        }
    }
}
