/*
 * Shows the metric results of a run in a list view and links a chosen result to the trend and
 * graph views. The constructor names the control and builds its closed ribbon button from the
 * shared labels. It also subscribes ShowResults to the shared Events; ShowResults fills the shared
 * results collection from the controller's stored custom metrics when that collection is empty.
 * Selecting a row hands the result to the trend handler, asks a fresh SelectMethod to show the
 * method the result was calculated on, and docks the Graph View.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TELNETRA.Display.Windows.WPFModel;
using TELNETRA.ZENDELIA.Model;
using Control = TELNETRA.ZENDELIA.API.Control;

namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
    /// <summary>
    /// The results of a run. Selecting a result adds it to its trend and opens the complexity
    /// graph of the method it was calculated on.
    /// </summary>
    public partial class SourceViewer : TELNETRAUserControl
    {
        private ObservableCollections mObservableCollections = ObservableCollections.Instance;
        /// <summary>
        /// Fully qualified because the RibbonButtons member inherited from the base control would
        /// otherwise hide the type. Instance is the add-in's one shared set of labels.
        /// </summary>
        private RibbonButtons mRibbonButtons = TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay.RibbonButtons.Instance;
        private Control mApiController = Control.Instance();
        private Events mEvents = Events.Instance;

        public SourceViewer()
        {
            InitializeComponent();
            this.Name = "SourceViewer";
            this.CleanName = "Results";
            this.LeftSide = false;

            ClosedRibbonButton closeButton = new ClosedRibbonButton();
            closeButton.Text = mRibbonButtons.btnClosedResultsLbl.Text;
            closeButton.Image = mRibbonButtons.btnClosedResultsImage.Source;
            closeButton.Name = "btnResultsClosed";
            closeButton.ButtonPress += new ButtonPressHandler(CloseButtonPressed);
            this.ClosedRibbonButton = closeButton;

            mEvents.ShowResults += new ShowResultsHandler(ShowResults);
        }

        private void CloseButtonPressed(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>Lists the run's results, filled from the stored metrics when nothing else has.</summary>
        private void ShowResults()
        {
            // Filled only while empty: if anything has already put rows in the shared collection,
            // the stored metrics are not added and the existing rows are reused. With two metrics
            // of three results each, the first call adds six rows, each named by its metric's key.
            if (mObservableCollections.ocMetricsResults.Count == 0)
            {
                foreach (KeyValuePair<string, SortedList<string, Control.Results>> metric in mApiController.CustomMetrics)
                {
                    foreach (Control.Results result in metric.Value.Values)
                    {
                        mObservableCollections.ocMetricsResults.Add(new MetricResults { MetricsName = metric.Key, CalculatedOn = result.CalculatedOn, Value = result.Value, Source = result.Source });
                    }
                }
            }
            lvResults.DataContext = mObservableCollections.ocMetricsResults;
        }

        private void lvResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            MetricResults result = lvResults.SelectedItem as MetricResults;
            // A cleared selection raises this event too, with no selected item.
            if (result == null)
            {
                return;
            }
            if (mEvents.SetMetricResultToTrend != null)
            {
                mEvents.SetMetricResultToTrend(result);
            }
            // One SelectMethod answers each request: it subscribes itself to ShowGraph, so the
            // windows of earlier requests are let go first.
            mEvents.ShowGraph = null;
            SelectMethod selectMethod = new SelectMethod();
            mEvents.ShowGraph(result.CalculatedOn, e);
            if (selectMethod.CanShow)
            {
                selectMethod.Show();
            }
            if (RegisteredUC.Instance.ShowDock != null)
            {
                RegisteredUC.Instance.ShowDock("GraphView", this);
            }
        }
    }
}
