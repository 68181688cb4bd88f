/*
 * Gives parts of the WPF metrics display one shared object whose delegate fields carry callbacks,
 * such as sending metric results to a trend or graph view, showing docks, or selecting a source or
 * script. Code reaches it through Instance, which creates it on first use.
 */
using TELNETRA.Display.Windows.WPFModel;

namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
    public delegate void SetMetricResultToTrendHandler(TELNETRA.ZENDELIA.Model.MetricResults metricResults);
    public delegate void SetMetricResultToGraphHandler(TELNETRA.ZENDELIA.Model.MetricResults metricResults);
    public delegate void ShowDocksHandler(object sender, System.Windows.RoutedEventArgs e);
    public delegate void SourceSelectedHandler(object sender, System.Windows.RoutedEventArgs e);
    public delegate void ScriptSelectedHandler(object sender, System.Windows.RoutedEventArgs e);
    public delegate void ShowGraphHandler(string calcName, System.Windows.RoutedEventArgs e);
    public delegate void ShowResultsHandler();

    public class Events
    {
        private static Events _instance;
        /// <summary>
        /// These are plain delegate fields, not events. Any caller can replace handlers with = or
        /// add one with +=, and can invoke a field directly. Each field is null until assigned.
        /// </summary>
        public SetMetricResultToTrendHandler SetMetricResultToTrend;

        public SetMetricResultToGraphHandler     SetMetricResultToGraph     ;

        public ShowDocksHandler ShowDocks;
        public SourceSelectedHandler SourceSelected;
        public ScriptSelectedHandler ScriptSelected;
        public ShowGraphHandler ShowGraph;
        public ShowResultsHandler                 ShowResults                ;
        public System.Windows.RoutedEventHandler ShowComplexity;

        /// <summary>
        /// Private, so Instance is the only way to get an object.
        /// </summary>
        private Events()
        {
        }

        public static Events Instance
        {
            get
            {
                // Created on the first read and reused afterwards, so every caller shares the same
                // handler fields.
                if (_instance == null)
                {
                    _instance = new Events();
                }
                return _instance;
            }
        }
    }
}
