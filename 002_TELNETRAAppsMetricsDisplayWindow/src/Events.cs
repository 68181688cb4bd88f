using TELNETRA.Display.Windows.WPFModel;
using TELNETRA.Apps.Metrics.Spec;

namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
    public class Events
    {
        private static Events _instance;
        /// <summary>
        /// Plain delegate fields: assigning one replaces any earlier handler, and an unassigned one
        /// is null, so check before invoking.
        /// </summary>
        public SetMetricResultToTrendHandler SetMetricResultToTrend;

        public SetMetricResultToGraphHandler     SetMetricResultToGraph     ;

        public ShowDocksHandler ShowDocks;
        public SourceSelectedHandler SourceSelected;
        public ScriptSelectedHandler ScriptSelected;
        public ShowGraphHandler ShowGraph;
        public ShowResultsHandler                 ShowResults                ;
        public System.Windows.RoutedEventHandler ShowComplexity;

        private Events()
        {
        }

        /// <summary>
        /// Created on first read; all screens share this one instance.
        /// </summary>
        public static Events Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Events();
                }
                return _instance;
            }
        }
    }
}
