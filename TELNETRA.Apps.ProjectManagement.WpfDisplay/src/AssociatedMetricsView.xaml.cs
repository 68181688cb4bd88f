/*
 * Shows a window that edits a list of associated source paths next to the sources offered by
 * Events.SourcesFromMetrics. The constructor raises RequestRetreiveData, flags the associated
 * sources that have metric results, and then binds lvAssociatedSource to the passed collection and
 * lvMetricsSource to SourcesFromMetrics. Paths come in from a file dialog or from the metrics
 * list, and an exact duplicate path is skipped. mSendUpdate records that something was added, so
 * closing the window raises PushChangesToMetrics again.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using TELNETRA.ZENDELIA.Model;
using TELNETRA.ZENDELIA.Model.Management;
using Microsoft.Win32;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    /// <summary>
    /// Interaction logic for AssociatedMetricsView.xaml
    /// </summary>
    public partial class AssociatedMetricsView
    {
        #region Global Members

        private Events mEvents = Events.Instance;
        #endregion

        /// <summary>
        /// The caller's collection, edited in place, so the caller sees each add and remove.
        /// </summary>
        private ObservableCollection<AssociatedSource> mAssociatedSource;
        private ObservableCollection<MetricResults> mMetricsResults; 
        /// <summary>
        /// Set by any add, from either the file dialog or the metrics list; deletions do not set
        /// it.
        /// </summary>
        private bool mSendUpdate;

        #region Constructors

        /// <summary>
        /// Displays the Associated Metrics View Window this is the standard constructor
        /// </summary>
        public AssociatedMetricsView(ObservableCollection<AssociatedSource> associatedSource, ObservableCollection<MetricResults> metricResults)
        {
            mAssociatedSource = associatedSource;
            mMetricsResults = metricResults;
            InitializeComponent();
            // Each Events hook is raised only when a handler is attached. This request comes
            // before HasMetrics is set and before the lists are bound.
            if (mEvents.RequestRetreiveData != null)
            {
                mEvents.RequestRetreiveData();                
            }
            SetHasMetrics();
            lvAssociatedSource.DataContext = mAssociatedSource;
            lvMetricsSource.DataContext = mEvents.SourcesFromMetrics;
        }
        #endregion

        private void SetHasMetrics()
        {
            // For each result, the first associated source whose Path equals the result's Source
            // is flagged. Flags are only ever set, never cleared. With results for a.cs and
            // associated paths a.cs and b.cs, only a.cs gets HasMetrics.
            foreach(MetricResults m in mMetricsResults)
            {
                foreach(AssociatedSource a in mAssociatedSource)
                {
                    if(m.Source == a.Path)
                    {
                        a.HasMetrics = true;
                        break;
                    }    
                }
            }
        }

        #region ListView Events
        private void miDelAssociatedSource_Click(object sender, RoutedEventArgs e)
        {
            if(lvAssociatedSource.SelectedItems.Count > 0)
            {
                for(int i = 0; i < lvAssociatedSource.SelectedItems.Count; i++)
                {
                    mAssociatedSource.Remove(lvAssociatedSource.SelectedItems[i] as AssociatedSource);
                    // Decrementing i keeps the index at 0, so each pass removes whatever is now
                    // first in the selection. This relies on a removed item also dropping out of
                    // SelectedItems.
                    i--;
                }
            }
        }
        private void miViewTrend_Click(object sender, RoutedEventArgs e)
        {
            if(lvAssociatedSource.SelectedItem != null)
            {
                AssociatedSource item = lvAssociatedSource.SelectedItem as AssociatedSource;
                // Sources without metrics are ignored. When a handler exists, the window is
                // minimized before the trend view is requested.
                if (item.HasMetrics)
                {
                    if (mEvents.ViewMetricTrends != null)
                    {
                        WindowState = WindowState.Minimized;
                        mEvents.ViewMetricTrends(item);
                    }
                }
            }
        }

        #endregion
        #region Behavoior Logic

        private void btnAddAssociatedSource_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();
            open.Filter = "All Files (*.*)|*.*";
            // FileName is cleared first, so a cancelled dialog leaves it empty and the loop is
            // skipped; the ShowDialog result is not checked.
            open.FileName = "";
            open.Multiselect = true;
            open.ShowDialog();
            if (open.FileName.Length > 0)
            {
                try
                {
                    foreach(string s in open.FileNames)
                    {
                        bool addSource = true;
                        foreach (AssociatedSource aSource in mAssociatedSource)
                        {
                            if (aSource.Path == s)
                            {
                                addSource = false;
                                break;
                            }
                        }
                        if (addSource)
                        {
                           mSendUpdate = true;
                           mAssociatedSource.Add(new AssociatedSource() {Path = s});
                           // Raised once per added file here, and raised again on close because
                           // mSendUpdate is now set.
                           if (mEvents.PushChangesToMetrics != null)
                           {
                               mEvents.PushChangesToMetrics();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    var output = new Output();
                    output.TypeEnum = OutputType.ERROR;
                    output.Position = 0;
                    output.LineNumber = 0;
                    output.Message = "Error Opening File";
                    if (mEvents.PushErrors != null)
                    {
                        mEvents.PushErrors(output);
                    }
                }
                   
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if(mSendUpdate)
            {
                if (mEvents.PushChangesToMetrics != null)
                {
                    mEvents.PushChangesToMetrics();
                }
            }
            
            Close();
        }

        private void miMoveToAssociated_Click(object sender, RoutedEventArgs e)
        {
            MoveFromMetricsToAssociated();
        }

        private void btnMoveToAssociated_Click(object sender, RoutedEventArgs e)
        {
            MoveFromMetricsToAssociated();
        }

        /// <summary>
        /// Shared by the menu item and the button. Unlike the file dialog path, this raises no
        /// event per item; metrics hear of the change only through mSendUpdate when the window
        /// closes.
        /// </summary>
        private void MoveFromMetricsToAssociated()
        {
            if (lvMetricsSource.SelectedItems.Count > 0)
            {
                for (int i = 0; i < lvMetricsSource.SelectedItems.Count; i++)
                {
                    var item = lvMetricsSource.SelectedItems[i] as Sources;
                    bool addIt = true;
                    foreach (AssociatedSource aSource in mAssociatedSource)
                    {
                        if (aSource.Path == item.Path)
                        {
                            addIt = false;
                            break;
                        }
                    }
                    if (addIt)
                    {
                        mSendUpdate = true;
                        mAssociatedSource.Add(new AssociatedSource() {Path = item.Path});
                    }
                }
            }
        }

        private void lvMetricsSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The move button is enabled only while at least one metrics source is selected.
            if (lvMetricsSource.SelectedItems.Count > 0)
            {
                btnMoveToAssociated.IsEnabled = true;
            }
            else
            {
                btnMoveToAssociated.IsEnabled = false;
            }
        }

        #endregion
    }
}
