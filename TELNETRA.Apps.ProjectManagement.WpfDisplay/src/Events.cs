using TELNETRA.ZENDELIA.Model;
using System.Collections.ObjectModel;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    public delegate void RequestRetrieveDataHandler();
    public delegate void PushChangesToMetricsHandler();
    public delegate void ViewMetricTrendsHandler(ZENDELIA.Model.Management.AssociatedSource source);
    public delegate void PushErrorsHandler(Output output);
    public delegate void SetTaskViewHeightHandler(double height);

    /*   Event responder classes for Project Management Workbench

    */
    public class Events
    {
        private static Events _instance;

        //Request Data from User to query sources
        public RequestRetrieveDataHandler RequestRetreiveData;

        //Using data, reach out to metrics and push metrics to active Project Management Profile
        public PushChangesToMetricsHandler PushChangesToMetrics;

        //Create View After data is pushed to metric database
        public ViewMetricTrendsHandler ViewMetricTrends;

        //Use to flag errors
        public PushErrorsHandler PushErrors;

        /// <summary>
        /// Like the handlers above, a plain delegate field: = replaces earlier handlers, and
        /// calling it unset throws.
        /// </summary>
        public SetTaskViewHeightHandler SetTaskViewHeight;


        private Events() { }

        public static Events Instance
        {
            get
            {
                // Created on first read, after which every screen gets this same object.
                if (_instance == null)
                {
                    _instance = new Events();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Stays null until a screen assigns it, so readers must check first.
        /// </summary>
        private ObservableCollection<Sources> _sourcesFromMetrics;

        /// <summary>
        /// Property for sources gathered from metrics
        /// </summary>
        public ObservableCollection<Sources> SourcesFromMetrics
        {
            get { return _sourcesFromMetrics; }
            set { _sourcesFromMetrics = value; }
        }
    }
}
