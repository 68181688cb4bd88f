/*
 * Holds one shared set of observable collections for sources, scripts and metric results that WPF
 * views can bind to. The first read of Instance creates the object, and its constructor gives each
 * property an empty collection, so callers see null only if they assign it.
 */
using TELNETRA.ZENDELIA.Model;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
    public class ObservableCollections
    {
        /// <summary>
        /// Stays null until Instance is first read.
        /// </summary>
        private static ObservableCollections _instance;
        private ObservableCollection<Sources> _ocSources;
        private ObservableCollection<Scripts> _ocScripts;
        private ObservableCollection<MetricResults> _ocMetricsResults;

        /// <summary>
        /// Private, so Instance is the only way to get an object.
        /// </summary>
        private ObservableCollections()
        {
            ocScripts = new ObservableCollection<Scripts>();
            ocSources = new ObservableCollection<Sources>();
            ocMetricsResults = new ObservableCollection<MetricResults>();
        }

        public static ObservableCollections Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ObservableCollections();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The setter swaps in a new collection without raising any change notice, so existing
        /// bindings keep the old one.
        /// </summary>
        public ObservableCollection<Sources> ocSources
        {
            get
            {
                return _ocSources;
            }
            set
            {
                _ocSources = value;
            }
        }

        public ObservableCollection<Scripts> ocScripts
        {
            get
            {
                return _ocScripts;
            }
            set
            {
                _ocScripts = value;
            }
        }

        public ObservableCollection<MetricResults> ocMetricsResults
        {
            get
            {
                return _ocMetricsResults;
            }
            set
            {
                _ocMetricsResults = value;
            }
        }

        /// <summary>
        /// Counts the items the given list view shows, not ocSources; an empty view gives false and
        /// a null view throws.
        /// </summary>
        public bool HasSources(ListView lv)
        {
            return lv.Items.Count > 0;
        }
    }
}
