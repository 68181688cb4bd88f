/*
 * Shows metric results as column charts over time, one tab per trend in tcTrends, and saves and
 * loads those trends as XML and Excel workbooks. Points arrive three ways: MetricToTrend adds one
 * result from the shared Events object, Completed adds a point for every result plus a per-metric
 * average, and project load or import rebuilds tabs from Trend elements. Each tab holds a Grid
 * whose Chart has a first ColumnSeries with its ChartData as DataContext, and the readers and
 * writers here reach the data through that path. Trends are written as Trend elements with a name
 * attribute, a Dates child and a Value child whose entries pair up by position, and
 * AddTrendFromXml reads the same layout back. mDefaultProjXml holds the project file path set on
 * load or save, and the XML export refuses to run until it is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

using TELNETRA.Display.Windows.WPFModel;
using TELNETRA.Apps.Metrics.DisplayModel;
using TELNETRA.ZENDELIA.Model;
using TELNETRA.ZENDELIA.API;
using TELNETRA.Apps.Metrics;

using System.Windows.Controls.DataVisualization.Charting;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;
using Control = TELNETRA.ZENDELIA.API.Control;
using Excel = Microsoft.Office.Interop.Excel;

namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
    /// <summary>
    /// Interaction logic for TrendsView.xaml
    /// </summary>
    public partial class TrendsView : TELNETRAUserControl
    {
        /// <summary>
        /// Path of the project file, taken from ProjectInfo on load and on save; empty until one of
        /// those runs, which SaveXmlPressed treats as no project.
        /// </summary>
        private string mDefaultProjXml = string.Empty;
        
        /// <summary>
        /// Supplies the ReportErrors delegate that ReportErrors forwards to.
        /// </summary>
        private RegisteredUC mRegisteredUC = RegisteredUC.Instance;
        private ObservableCollections mObservableCollections = ObservableCollections.Instance;
        private RibbonButtons mRibbonButtons = TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay.RibbonButtons.Instance;
        private Control mApiController = Control.Instance();
        private Events mEvents = Events.Instance;

        private List<TrendData> mTrendData;

        /// <summary>
        /// Sort state for the list's column headers: the last header clicked and its direction
        /// decide whether the next click on the same header flips the order.
        /// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;
        /// <summary>
        /// The ListView whose header was last clicked; Sort reads its ItemsSource, so the click
        /// handler must set it before Sort runs.
        /// </summary>
        ListView lv = null;

        public TrendsView()
        {
            InitializeComponent();
            base.AddTab = true; 

            this.ClosedRibbonButton = this.SetClosedRibbonButton ();
            this.RibbonButtons = this.SetGenericButtons();

            mTrendData = new List<TrendData>();

            this.CleanName = "Trends View";
            this.Name = "TrendsView";
            this.LeftSide = true;

            // The three base events drive the view: ProjectLoad reads trends from the project
            // file, Complete adds new points, and SaveFired writes them back into the project
            // file.
            base.Complete += new RoutedEventHandler(Completed);
            base.ProjectLoad += new RoutedEventHandler(TrendsView_Loaded);
            base.SaveFired += new RoutedEventHandler(SaveProject);

            // Single results pushed through the shared Events object land in MetricToTrend, one
            // point each.
            mEvents.SetMetricResultToTrend += new SetMetricResultToTrendHandler(MetricToTrend);
        }

        /// <summary>
        /// Adds one result as a point to the tab with the matching key, or opens a new tab with
        /// that single point. Every matching tab gets the point; only the first Chart in the tab's
        /// Grid is touched, and its first series must be a ColumnSeries carrying ChartData. Values
        /// are rounded to two decimals, so 3.14159 becomes 3.14.
        /// </summary>
        private void MetricToTrend(MetricResults mRes)
        {
            bool bFound = false;
            foreach (UIElement u in tcTrends.Items)
            {
                if (u is TabItem)
                {
                    TabItem ti = u as TabItem;
                    string branch = CleanTabName(mRes.CalculatedOn);
                    // A tab's name is "td" plus the cleaned metric name and CalculatedOn, all
                    // upper-cased. Example: metric "loc" on "src/a.cs" gives "tdLOCSRCACS".
                    // UpdateExistingTrends and tab creation must build the same key, or a result
                    // opens a second tab for the same trend.
                    if (ti.Name == "td" + CleanTabName(mRes.MetricsName + branch).ToUpper())
                    {
                        Grid gr = ti.Content as Grid;
                        foreach (UIElement grU in gr.Children)
                        {
                            if (grU is Chart)
                            {
                                Chart ch = grU as Chart;
                                ColumnSeries cs = (ColumnSeries)ch.Series[0];
                                ChartData cd = cs.DataContext as ChartData;
                                float f1 = Convert.ToSingle(Math.Round(mRes.Value, 2));
                                cd.Add(new KeyValuePair<DateTime, float>(DateTime.Now, f1));
                                break;
                            }
                        }
                        bFound = true;
                    }
                }
            }

            // A new tab gets the same name, header, series paths and ChartData wiring as tabs
            // built elsewhere, so later updates and saves find the data through
            // Series[0].DataContext.
            if (!bFound)
            {
                TabItem tTabItem = new TabItem();
                string branch = CleanTabName(mRes.CalculatedOn);
                tTabItem.Name = "td" + CleanTabName(mRes.MetricsName + branch).ToUpper();
                tTabItem.Header = (mRes.MetricsName + " " + mRes.CalculatedOn).ToUpper();

                Grid tmpGrid = new Grid();

                Chart c = new Chart();

                ColumnSeries s = new ColumnSeries();
                // "Value" and "Key" bind to the KeyValuePair members, so the float is plotted
                // against the DateTime.
                s.DependentValuePath = "Value";
                s.IndependentValuePath = "Key";
                s.Title = (mRes.MetricsName + " " + mRes.CalculatedOn).ToUpper();
                ChartData cd = new ChartData();
                cd.Add(new KeyValuePair<DateTime, float>(DateTime.Now, (float)Math.Round(mRes.Value, 2)));

                s.DataContext = cd;
                s.ItemsSource = cd.ValueList;
                c.Series.Add(s);

                tmpGrid.Children.Add(c);
                tTabItem.Content = tmpGrid;

                tcTrends.Items.Add(tTabItem);
            }
        }

        /// <summary>
        /// Sender is expected to be ProjectInfo; any other sender leaves projectInfo null and
        /// reading the path throws.
        /// </summary>
        private void SaveProject(object sender, RoutedEventArgs e)
        {
            ProjectInfo projectInfo = sender as ProjectInfo;
            SaveDefaultXml(projectInfo.ProjectFullPath);
        }

        /// <summary>
        /// Builds points for a finished run. When the shared results collection is empty, it is
        /// first filled from the API's CustomMetrics, whose outer key is the metric name and whose
        /// inner entries each give one result. Results are then grouped by metric name into running
        /// sums and counts, average points are added, and the per-result tabs are updated.
        /// </summary>
        private void Completed(object sender, RoutedEventArgs e)
        {
            if (mObservableCollections.ocMetricsResults.Count == 0)
            {
                SortedList<string, SortedList<string, Control.Results>> CustomRes = mApiController.CustomMetrics;
                foreach (string key in CustomRes.Keys)
                {
                    SortedList<string, Control.Results> sl = CustomRes[key];
                    foreach (string key2 in sl.Keys)
                    {
                        MetricResults m = new MetricResults();
                        m.MetricsName = key;
                        m.CalculatedOn = sl[key2].CalculatedOn;
                        m.Value = sl[key2].Value;
                        m.Highlighted = false;
                        m.Source = sl[key2].Source;

                        mObservableCollections.ocMetricsResults.Add(m);
                    }
                }
            }

            if (mObservableCollections.ocMetricsResults.Count > 0)
            {
                // Setup averages
                List<AverageData> aData = new List<AverageData>();
                string avgMetName = string.Empty;

                // Example: results 2, 4 and 9 for "loc" end as one AverageData with ValToAvg 15
                // and AvgSize 3, which AddAvgTrends turns into 5.00. An entry is only added when
                // none matches, so each metric name appears once in aData.
                foreach(MetricResults mr in mObservableCollections.ocMetricsResults)
                {
                    bool bFound = false;
                    for (int ii = 0; ii < aData.Count; ii++)
                    {
                        if (aData[ii].MetricName == mr.MetricsName)
                        {
                            aData[ii].AvgSize += 1;
                            aData[ii].ValToAvg += mr.Value;
                            bFound = true;
                        }
                    }

                    if (!bFound)
                    {
                        AverageData ad = new AverageData();
                        ad.MetricName = mr.MetricsName;
                        ad.MetricResult = mr;
                        ad.ValToAvg = mr.Value;
                        ad.AvgSize = 1;
                        aData.Add(ad);
                    }
                }

                // Averages go first, then per-result points; both read the same results
                // collection.
                AddAvgTrends(aData);

                UpdateExistingTrends();

                string tmpStr = sender as string;
            }
        }

        /// <summary>
        /// Works in two passes. The first adds a point to every tab whose name matches a result, so
        /// a tab matched by several results gets several points in one call, and it records each
        /// updated tab's name. The second opens a tab for each result not yet updated whose Source
        /// equals the Path of a source marked AttachedToTrend; results from other sources get no
        /// new tab.
        /// </summary>
        private void UpdateExistingTrends()
        {
            List<string> doneTs = new List<string>();
            foreach (UIElement u in tcTrends.Items)
            {
                if (u is TabItem)
                {
                    TabItem ti = u as TabItem;
                    foreach (MetricResults mr in mObservableCollections.ocMetricsResults)
                    {
                        string branch = CleanTabName(mr.CalculatedOn);
                        // The match ignores case because tabs read back from XML take their names
                        // from the cleaned, already upper-cased series title. Upper-casing here
                        // only covers the cleaned metric name, so the branch may differ in case.
                        if (ti.Name.Equals("td" + CleanTabName(mr.MetricsName).ToUpper() + branch, StringComparison.CurrentCultureIgnoreCase))
                        {
                            Grid gr = ti.Content as Grid;
                            foreach (UIElement grU in gr.Children)
                            {
                                if (grU is Chart)
                                {
                                    Chart ch = grU as Chart;
                                    ColumnSeries cs = (ColumnSeries)ch.Series[0];
                                    ChartData cd = cs.DataContext as ChartData;
                                    float f1 = Convert.ToSingle(Math.Round(mr.Value, 2));
                                    cd.Add(new KeyValuePair<DateTime, float>(DateTime.Now, f1));
                                    doneTs.Add(ti.Name);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            foreach (MetricResults mr in mObservableCollections.ocMetricsResults)
            {
                string branch = CleanTabName(mr.CalculatedOn);
                foreach (Sources ss in mObservableCollections.ocSources)
                {
                    if (doneTs.Contains("td" + CleanTabName(mr.MetricsName + branch).ToUpper()) == false)
                    {
                        if (ss.AttachedToTrend && mr.Source == ss.Path)
                        {
                            TabItem tTabItem = new TabItem();
                            tTabItem.Name = "td" + CleanTabName(mr.MetricsName + branch).ToUpper();
                            tTabItem.Header = (mr.MetricsName + " " + mr.CalculatedOn).ToUpper();

                            Grid tmpGrid = new Grid();

                            Chart c = new Chart();

                            ColumnSeries s = new ColumnSeries();
                            s.DependentValuePath = "Value";
                            s.IndependentValuePath = "Key";
                            s.Title = (mr.MetricsName + " " + mr.CalculatedOn).ToUpper();
                            ChartData cd = new ChartData();
                            cd.Add(new KeyValuePair<DateTime, float>(DateTime.Now, (float)Math.Round(mr.Value, 2)));

                            s.DataContext = cd;
                            s.ItemsSource = cd.ValueList;
                            c.Series.Add(s);

                            tmpGrid.Children.Add(c);
                            tTabItem.Content = tmpGrid;

                            tcTrends.Items.Add(tTabItem);
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// This writes the current chart data into the project file under TELNETRATrends, making that
        /// node under TELNETRAProject the first time. Nothing is written when the project file does
        /// not exist yet.
        /// </summary>
        private void SaveDefaultXml(string projPath)
        {
            // Keeping the path lets the Excel and XML exports suggest a file name and lets
            // SaveXmlPressed know a project exists.
            mDefaultProjXml = projPath;

            XmlDocument doc = new XmlDocument();
            // With no resolver, Load does not fetch external resources such as a DTD named in the
            // file.
            doc.XmlResolver = null;
            if (File.Exists(mDefaultProjXml))
            {
                doc.Load(mDefaultProjXml);

                // Only the first TELNETRATrends element is used when the file holds several.
                if (doc.GetElementsByTagName("TELNETRATrends") != null && doc.GetElementsByTagName("TELNETRATrends").Count > 0)
                {
                    AppendTrendToXml(doc, doc.GetElementsByTagName("TELNETRATrends")[0]);
                }
                else
                {
                    XmlNode tNode = doc.CreateNode(XmlNodeType.Element, "TELNETRATrends", null);
                    // This expects the project file to have an TELNETRAProject element; without one,
                    // indexing [0] fails.
                    doc.GetElementsByTagName("TELNETRAProject")[0].AppendChild(tNode);

                    AppendTrendToXml(doc, tNode);
                }

                doc.Save(mDefaultProjXml);
            }
        }


        /// <summary>
        /// Sends every chart tab to AppendDataToXml under its series title upper-cased, so "loc
        /// Average" is stored as "LOC AVERAGE". A tab named "tcTrends" is skipped. Each tab's
        /// Content must be a Grid, and the Chart's first series supplies both the title and the
        /// data.
        /// </summary>
        private void AppendTrendToXml(XmlDocument doc, XmlNode node)
        {
            foreach (UIElement u in tcTrends.Items)
            {
                if (u is TabItem)
                {
                    TabItem ti = u as TabItem;
                    if (ti.Name != "tcTrends")
                    {
                        Grid gr = ti.Content as Grid;
                        foreach (UIElement gU in gr.Children)
                        {
                            if (gU is Chart)
                            {
                                Chart ch = gU as Chart;
                                ColumnSeries cs = ch.Series[0] as ColumnSeries;
                                ChartData cd = cs.DataContext as ChartData;

                                string trendName = ((ColumnSeries)ch.Series[0]).Title.ToString().ToUpper();

                                AppendDataToXml(doc, node, trendName, cd);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This merges one chart's points into the TELNETRATrends node. A Trend whose name matches
        /// gets only the points whose date is not already stored; an unknown trend is written
        /// whole. Points are matched by time alone, so a saved value is never overwritten.
        /// </summary>
        private void AppendDataToXml(XmlDocument doc, XmlNode parentNode, string trendName, ChartData chartData)
        {
            // An empty node has no Trend to merge into, so the whole chart is written.
            if (parentNode.ChildNodes.Count == 0) // first node
            {
                AddTrendToXml(doc, parentNode, trendName, chartData);
            }
            else
            {
                bool bFound = false;
                for (int ii = 0; ii < parentNode.ChildNodes.Count; ii++)
                {
                    XmlNode childItem = parentNode.ChildNodes[ii];
                    // Each child is taken to be a Trend whose first attribute is its name; the
                    // match is exact and case-sensitive.
                    if (childItem.Attributes[0].Value == trendName)
                    {
                        bFound = true;
                        // tmpCount is the point's index in ValueList, which AddDateNode and
                        // AddValNode use to read the point back, so it must rise for every point,
                        // whether written or not.
                        int tmpCount = 0;
                        foreach (KeyValuePair<DateTime, float> kvp in chartData.ValueList)
                        {
                            bool bAdd = false;
                            for (int jj = 0; jj < childItem.ChildNodes[0].ChildNodes.Count; jj++)
                            {
                                XmlNode datesNode = childItem.ChildNodes[0].ChildNodes[jj];
                                // Dates are written with the default DateTime.ToString and read
                                // back with Convert.ToDateTime, both in the current culture. A
                                // file saved under one culture may fail to parse or compare under
                                // another. Values written this way drop sub-second precision, so
                                // they are compared with the point's time cut to whole seconds,
                                // and a new point in the same second counts as already saved.
                                DateTime dt = Convert.ToDateTime(datesNode.Attributes[0].Value);
                                // Example: a point at 10:15:30.750 loses its 7,500,000 ticks and
                                // compares as 10:15:30, matching a stored date written in that
                                // same second.
                                if (dt.CompareTo(kvp.Key.AddTicks(-(kvp.Key.Ticks % TimeSpan.TicksPerSecond))) == 0)
                                {
                                    bAdd = true;
                                    break;
                                }
                            }

                            if (!bAdd)
                            {
                                // The date goes to the Dates child and the value to the Value
                                // child in the same step, keeping the two lists paired by
                                // position.
                                AddDateNode(doc, childItem.ChildNodes[0], chartData, tmpCount);
                                AddValNode(doc, childItem.ChildNodes[1], chartData, tmpCount);
                            }

                            tmpCount++;
                        }
                    }
                }

                if (!bFound)
                {
                    AddTrendToXml(doc, parentNode, trendName, chartData);
                }
            }
        }

        /// <summary>
        /// Writes a Trend element named trendName with Dates and Value children in that order,
        /// since readers take ChildNodes[0] as dates and ChildNodes[1] as values; each point adds
        /// one date entry and one val entry.
        /// </summary>
        private void AddTrendToXml(XmlDocument doc, XmlNode parentNode, string trendName, ChartData data)
        {
            XmlNode trendNode = doc.CreateNode(XmlNodeType.Element, "Trend", null);
            XmlAttribute name = doc.CreateAttribute("name");
            name.Value = trendName;
            trendNode.Attributes.Append(name);
            parentNode.AppendChild(trendNode);

            XmlNode datesNode = doc.CreateNode(XmlNodeType.Element, "Dates", null);
            trendNode.AppendChild(datesNode);

            XmlNode valuesNode = doc.CreateNode(XmlNodeType.Element, "Value", null);
            trendNode.AppendChild(valuesNode);

            for (int ii = 0; ii < data.ValueList.Count; ii++)
            {
                AddDateNode(doc, datesNode, data, ii);

                AddValNode(doc, valuesNode, data, ii);
            }
        }

        private void AddDateNode(XmlDocument doc, XmlNode dateNode, ChartData data, int addIndex)
        {
            XmlNode dNode = doc.CreateNode(XmlNodeType.Element, "date", null);
            XmlAttribute dAtt = doc.CreateAttribute("value");
            // DateTime.ToString with no format uses the current culture's general pattern, which
            // carries whole seconds but no fraction.
            dAtt.Value = data.ValueList[addIndex].Key.ToString();
            dNode.Attributes.Append(dAtt);

            dateNode.AppendChild(dNode);
        }

        private void AddValNode(XmlDocument doc, XmlNode valNode, ChartData data, int addIndex)
        {
            XmlNode vNode = doc.CreateNode(XmlNodeType.Element, "val", null);
            XmlAttribute vAtt = doc.CreateAttribute("value");
            // The float is written in the current culture, so the decimal separator may be a
            // comma.
            vAtt.Value = data.ValueList[addIndex].Value.ToString();
            vNode.Attributes.Append(vAtt);

            valNode.AppendChild(vNode);
        }

        /// <summary>
        /// Adds one average point per metric. An existing average tab, keyed "td" plus the cleaned,
        /// upper-cased metric name with "Average", gets a new point; otherwise a tab opens with
        /// that point alone. The new series title keeps the metric name's case, while the tab
        /// header is upper-cased.
        /// </summary>
        private void AddAvgTrends(List<AverageData> avgData)
        {
            bool bFound = false;

            foreach (AverageData ad in avgData)
            {
                bFound = false;
                foreach (UIElement u in tcTrends.Items)
                {
                    if (u is TabItem)
                    {
                        TabItem ti = u as TabItem;
                        if (ti.Name == "td" + CleanTabName(ad.MetricResult.MetricsName + "Average").ToUpper())
                        {
                            Grid gr = ti.Content as Grid;
                            foreach (UIElement grU in gr.Children)
                            {
                                if (grU is Chart)
                                {
                                    Chart ch = grU as Chart;

                                    foreach (IAxis ax in ch.ActualAxes)
                                    {
                                        // The dependent axes of each of the chart's actual axes
                                        // are cleared before the new point goes in.
                                        ax.DependentAxes.Clear();
                                    }

                                    ColumnSeries cs = (ColumnSeries)ch.Series[0];
                                    ChartData cd = cs.DataContext as ChartData;
                                    // The average is sum over count rounded to two decimals, so a
                                    // sum of 10 over 3 results gives 3.33.
                                    float f1 = Convert.ToSingle(Math.Round(ad.ValToAvg / ad.AvgSize, 2));

                                    cd.Add(new KeyValuePair<DateTime, float>(DateTime.Now, f1));
                                    cd.Add(new KeyValuePair<DateTime, float>(DateTime.Now, 10000.00f)); // Hack
                                    cd.ValueList.RemoveAt(cd.ValueList.Count - 1);
                                    break;
                                }
                            }
                            bFound = true;
                        }
                    }
                }

                if (!bFound)
                {
                    TabItem tTabItem = new TabItem();
                    tTabItem.Name = "td" + CleanTabName(ad.MetricResult.MetricsName + "Average").ToUpper();
                    tTabItem.Header = (ad.MetricResult.MetricsName + " Average").ToUpper();

                    Grid tmpGrid = new Grid();

                    Chart c = new Chart();

                    ColumnSeries s = new ColumnSeries();
                    s.DependentValuePath = "Value";
                    s.IndependentValuePath = "Key";
                    s.Title = (ad.MetricResult.MetricsName + " Average");
                    ChartData cd = new ChartData();
                    cd.Add(new KeyValuePair<DateTime, float>(DateTime.Now, (float)Math.Round(ad.ValToAvg / ad.AvgSize, 2)));

                    s.DataContext = cd;
                    s.ItemsSource = cd.ValueList;
                    c.Series.Add(s);

                    tmpGrid.Children.Add(c);
                    tTabItem.Content = tmpGrid;

                    tcTrends.Items.Add(tTabItem);
                }
            }
        }

        /// <summary>
        /// The close button's text and image come from the shared ribbon resources.
        /// </summary>
        private ClosedRibbonButton SetClosedRibbonButton()
        {
            ClosedRibbonButton cButton = new ClosedRibbonButton();
            cButton.Text = mRibbonButtons.btnClosedTVLbl.Text;
            cButton.Image = mRibbonButtons.btnClosedTVImage.Source;
            cButton.Name = "btnTaskClosed";
            cButton.ButtonPress += new ButtonPressHandler(CloseButtonPressed);

            return cButton;
        }

        /// <summary>
        /// Builds the view's four ribbon buttons in order: save Excel, import Excel, save XML,
        /// import XML. Each takes its label and image from the shared ribbon resources and is bound
        /// to its handler here.
        /// </summary>
        private List<GenericRibbonButtons> SetGenericButtons()
        {
            List<GenericRibbonButtons> buttons = new List<GenericRibbonButtons>();

            GenericRibbonButtons saveExcel = new GenericRibbonButtons();
            saveExcel.Text = mRibbonButtons.btnSaveExcelLbl.Text;
            saveExcel.Image = mRibbonButtons.btnSaveExcelImage.Source;
            saveExcel.Name = "btnTrendsSaveExcel";
            saveExcel.ButtonPress += new ButtonPressHandler(SaveExcelPressed);

            buttons.Add(saveExcel);

            GenericRibbonButtons importExcel = new GenericRibbonButtons();
            importExcel.Text = mRibbonButtons.btnImportExcelLbl.Text;
            importExcel.Image = mRibbonButtons.btnImportExcelImage.Source;
            importExcel.Name = "btnTrendsImportExcel";
            importExcel.ButtonPress += new ButtonPressHandler(ImportExcelPressed);

            buttons.Add(importExcel);

            GenericRibbonButtons saveXml = new GenericRibbonButtons();
            saveXml.Text = mRibbonButtons.btnSaveXmlLbl.Text;
            saveXml.Image = mRibbonButtons.btnSaveXmlImage.Source;
            saveXml.Name = "btnTrendsSaveXML";
            saveXml.ButtonPress += new ButtonPressHandler(SaveXmlPressed);

            buttons.Add(saveXml);

            GenericRibbonButtons importXml = new GenericRibbonButtons();
            importXml.Text = mRibbonButtons.btnImportXmlLbl.Text;
            importXml.Image = mRibbonButtons.btnImportXmlImage.Source;
            importXml.Name = "btnTrendsImportXML";
            importXml.ButtonPress += new ButtonPressHandler(ImportXmlPressed);

            buttons.Add(importXml);


            return buttons;
        }

        private void CloseButtonPressed(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Releases a COM reference with Marshal.ReleaseComObject, and a failure is reported as an
        /// ERROR output instead of being thrown. A full garbage collection is forced whether or not
        /// the release succeeds; null input does nothing.
        /// </summary>
        private void releaseObject(object obj)
        {
            if (obj != null)
            {
                try
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                    obj = null;
                }
                catch (Exception ex)
                {
                    obj = null;
                    Output op = new Output();
                    op.TypeEnum = OutputType.ERROR;
                    op.Position = 0;
                    op.LineNumber = 0;
                    op.Message = "Exception Occured while releasing object " + ex.ToString();
                    ReportErrors(op);
                }
                finally
                {
                    GC.Collect();
                }
            }
        }

        /// <summary>
        /// Saves every trend tab to a workbook: a pair of columns per trend, its name over the
        /// dates and "Value" over the values.
        /// </summary>
        private void SaveExcelPressed(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            // The suggested name is the project file's name without extension plus "Trends.xlsx",
            // so "proj.telnetra" suggests "projTrends.xlsx"; with no project loaded it is just
            // "Trends.xlsx".
            sfd.FileName = System.IO.Path.GetFileNameWithoutExtension(mDefaultProjXml) + "Trends.xlsx";
            sfd.Filter = "Excel Files|*.xlsx";
            if (sfd.ShowDialog() != true)
            {
                return;
            }
            try
            {
                // The trends as Save XML would store them, one Trend per tab.
                XmlDocument doc = new XmlDocument();
                // Building the XML first reuses AppendTrendToXml, so the workbook holds the same
                // names and points as an XML export; this document is never saved.
                XmlNode trends = doc.AppendChild(doc.CreateNode(XmlNodeType.Element, "TELNETRATrends", null));
                AppendTrendToXml(doc, trends);

                Excel.Application excel = new Excel.Application();
                Excel.Workbook book = excel.Workbooks.Add();
                // Worksheets is indexed from 1 in Excel interop.
                Excel.Worksheet sheet = (Excel.Worksheet)book.Worksheets[1];
                int column = 1;
                foreach (XmlNode trend in trends.ChildNodes)
                {
                    // Row 1 holds the headers and data starts at row 2. Example: trends A and B
                    // fill columns 1–2 and 3–4.
                    sheet.Cells[1, column] = trend.Attributes["name"].Value;
                    sheet.Cells[1, column + 1] = "Value";
                    for (int row = 0; row < trend.ChildNodes[0].ChildNodes.Count; row++)
                    {
                        // Dates and values are parsed back from their stored text, so the cells
                        // get a DateTime and a float.
                        sheet.Cells[row + 2, column] = AddDateFromXml(trend.ChildNodes[0].ChildNodes[row]);
                        sheet.Cells[row + 2, column + 1] = AddValFromXml(trend.ChildNodes[1].ChildNodes[row]);
                    }
                    column += 2;
                }
                book.SaveAs(sfd.FileName);
                book.Close();
                excel.Quit();
            }
            catch (Exception ex)
            {
                // Any Excel or parse failure is reported with the file name instead of being
                // thrown.
                ReportExcelError(sfd.FileName, ex);
            }
        }

        /// <summary>
        /// Reads a workbook written by Save to Excel back into trend tabs, the way Import XML
        /// reads a trends file.
        /// </summary>
        private void ImportExcelPressed(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Excel Files|*.xlsx";
            if (ofd.ShowDialog() != true)
            {
                return;
            }
            try
            {
                Excel.Application excel = new Excel.Application();
                Excel.Workbook book = excel.Workbooks.Open(ofd.FileName);
                Excel.Worksheet sheet = (Excel.Worksheet)book.Worksheets[1];
                XmlDocument doc = new XmlDocument();
                // Column pairs are read left to right until a header cell in row 1 is empty, and
                // rows are read down until the date cell is empty, so a blank date ends that trend
                // even if later rows hold data.
                for (int column = 1; sheet.Cells[1, column].Value != null; column += 2)
                {
                    XmlElement trend = doc.CreateElement("Trend");
                    // The name must be the element's first and only attribute, since
                    // AddTrendFromXml reads Attributes[0].
                    trend.SetAttribute("name", Convert.ToString(sheet.Cells[1, column].Value));
                    // Dates is appended before Value, matching ChildNodes[0] and ChildNodes[1] in
                    // AddTrendFromXml.
                    XmlNode dates = trend.AppendChild(doc.CreateElement("Dates"));
                    XmlNode values = trend.AppendChild(doc.CreateElement("Value"));
                    for (int row = 2; sheet.Cells[row, column].Value != null; row++)
                    {
                        XmlElement date = doc.CreateElement("date");
                        // Cell values become text here and are parsed again by DateTime.Parse and
                        // float.Parse, both in the current culture.
                        date.SetAttribute("value", Convert.ToString(sheet.Cells[row, column].Value));
                        dates.AppendChild(date);
                        XmlElement val = doc.CreateElement("val");
                        val.SetAttribute("value", Convert.ToString(sheet.Cells[row, column + 1].Value));
                        values.AppendChild(val);
                    }
                    // The Trend element is never attached to doc; it only carries the layout
                    // AddTrendFromXml reads. Each imported trend opens a new tab, whether or not
                    // one with that name exists.
                    AddTrendFromXml(trend);
                }
                book.Close();
                excel.Quit();
            }
            catch (Exception ex)
            {
                ReportExcelError(ofd.FileName, ex);
            }
        }

        /// <summary>
        /// Sets both File and FilePath to the workbook path and reports only the exception's
        /// message.
        /// </summary>
        private void ReportExcelError(string fileName, Exception ex)
        {
            Output op = new Output();
            op.TypeEnum = OutputType.ERROR;
            op.Position = 0;
            op.LineNumber = 0;
            op.File = op.FilePath = fileName;
            op.Message = "Excel file error: " + ex.Message;
            ReportErrors(op);
        }

        /// <summary>
        /// Errors go to the registered delegate; when none is registered they are dropped.
        /// </summary>
        private void ReportErrors(Output output)
        {
            if (mRegisteredUC.ReportErrors != null)
            {
                mRegisteredUC.ReportErrors(output);
            }
        }

        private void SaveXmlPressed(object sender, RoutedEventArgs e)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // Export writes the trends as the charts hold them, in the layout Import XML reads.
            if (mDefaultProjXml.Length > 0)
            {
                XmlNode trends = doc.AppendChild(doc.CreateNode(XmlNodeType.Element, "TELNETRATrends", null));
                AppendTrendToXml(doc, trends);
            }
            else
            {
                // Without a project path nothing is exported, and a warning tells the user to save
                // the project first.
                Output op = new Output();
                op.TypeEnum = OutputType.WARN;
                op.Position = 0;
                op.LineNumber = 0;
                op.Message = "No Data to Save! Save the TELNETRA Project First from the drop-down button!";
                ReportErrors(op);
                return;
            }

            SaveFileDialog sfd = new SaveFileDialog();
            // The suggested name swaps the ".telnetra" extension for "Trends.xml", so "proj.telnetra"
            // becomes "projTrends.xml".
            sfd.FileName = System.IO.Path.GetFileName(mDefaultProjXml).Replace(".telnetra", "Trends.xml");
            sfd.Filter = "XML Files|*xml";

            bool? result = sfd.ShowDialog();
            if (result == true)
            {
                // Cancelling the dialog leaves the built document unsaved.
                doc.Save(sfd.FileName);
            }
        }

        /// <summary>
        /// Sender must be ProjectInfo. Each Trend under the first TELNETRATrends element becomes a
        /// new tab, added next to any tabs already present; a missing file or one without that
        /// element adds none.
        /// </summary>
        void TrendsView_Loaded(object sender, RoutedEventArgs e)
        {
            ProjectInfo projInfo = sender as ProjectInfo;
            mDefaultProjXml = projInfo.ProjectFullPath;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            if (File.Exists(mDefaultProjXml))
            {
                doc.Load(mDefaultProjXml);
                if (doc.GetElementsByTagName("TELNETRATrends") != null && doc.GetElementsByTagName("TELNETRATrends").Count > 0)
                {
                    foreach (XmlNode node in doc.GetElementsByTagName("TELNETRATrends")[0].ChildNodes)
                    {
                        AddTrendFromXml(node);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a tab from a Trend element. Its first attribute gives the tab name, header and
        /// series title, ChildNodes[0] holds the date entries and ChildNodes[1] the matching
        /// values. Dates and values pair by position: a value list shorter than the dates throws
        /// ArgumentOutOfRangeException, and extra values are ignored.
        /// </summary>
        private void AddTrendFromXml(XmlNode trendNode)
        {
            TabItem tTabItem = new TabItem();
            // The name is not upper-cased here, so it matches the keys the other builders make
            // only when the stored name already is upper-case, as AppendTrendToXml writes it.
            tTabItem.Name = "td" + CleanTabName(trendNode.Attributes[0].Value);
            tTabItem.Header = trendNode.Attributes[0].Value;

            Grid tmpGrid = new Grid();

            Chart c = new Chart();

            ColumnSeries s = new ColumnSeries();
            s.DependentValuePath = "Value";
            s.IndependentValuePath = "Key";
            s.Title = trendNode.Attributes[0].Value;
            ChartData cd = new ChartData();

            List<DateTime> dates = new List<DateTime>();
            List<float> vals = new List<float>();

            foreach (XmlNode dateNode in trendNode.ChildNodes[0].ChildNodes)
            {
                dates.Add(AddDateFromXml(dateNode));
            }

            foreach (XmlNode valNode in trendNode.ChildNodes[1].ChildNodes)
            {
                vals.Add(AddValFromXml(valNode));
            }

            for (int ii = 0; ii < dates.Count; ii++)
            {
                cd.Add(new KeyValuePair<DateTime, float>(dates[ii], (float)Math.Round(vals[ii], 2)));
            }

            s.DataContext = cd;
            s.ItemsSource = cd.ValueList;
            c.Series.Add(s);

            tmpGrid.Children.Add(c);
            tTabItem.Content = tmpGrid;

            tcTrends.Items.Add(tTabItem);
        }

        private DateTime AddDateFromXml(XmlNode dateNode)
        {
            // Parses in the current culture; text it cannot read throws FormatException.
            return DateTime.Parse(dateNode.Attributes[0].Value);
        }

        private float AddValFromXml(XmlNode valNode)
        {
            // Parses in the current culture, so a file written under a culture with a different
            // decimal separator may fail with FormatException or give another number.
            return float.Parse(valNode.Attributes[0].Value);
        }

        /// <summary>
        /// Reads trends the same way as project load, but from a chosen file; a chosen path that
        /// does not exist gives an error output instead.
        /// </summary>
        private void ImportXmlPressed(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.FileName = "";
            ofd.Filter = "XML Files|*xml";

            bool? result = ofd.ShowDialog();
            if (result == true)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                if (File.Exists(ofd.FileName))
                {
                    doc.Load(ofd.FileName);
                    if (doc.GetElementsByTagName("TELNETRATrends") != null && doc.GetElementsByTagName("TELNETRATrends").Count > 0)
                    {
                        foreach (XmlNode node in doc.GetElementsByTagName("TELNETRATrends")[0].ChildNodes)
                        {
                            AddTrendFromXml(node);
                        }
                    }
                }
                else
                {
                    Output op = new Output();
                    op.TypeEnum = OutputType.ERROR;
                    op.Position = 0;
                    op.LineNumber = 0;
                    op.File = op.FilePath = ofd.FileName;
                    op.Message = "Invalid XML file selected!";
                    ReportErrors(op);
                }
            }
        }

        private void lvMetricsResults_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Header clicks sort the list by the clicked column's header text, used as a property
        /// path, so a header must name a bound property. Padding headers, the filler past the last
        /// column, are ignored. Example: a first click on "Value" sorts ascending with an up arrow,
        /// a second flips to descending, and clicking another header starts it at ascending and
        /// clears the old header's arrow.
        /// </summary>
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

            lv = e.Source as ListView;

            if (headerClicked != null)
            {
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;
                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    // A header whose content is not a string gives null here.
                    var columnBinding = headerClicked.Column.Header as string;

                    Sort(columnBinding, direction);

                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }

                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }

                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            // The default view is shared by every control bound to the same source, so they all
            // see this sort.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(lv.ItemsSource);

            // Clearing first keeps a single sort key at a time.
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        private void LoadTrend(TrendData trendData)
        {
        }

        /// <summary>
        /// Keeps only ASCII letters and digits, so "src/a.cs" becomes "srcacs". The result goes
        /// into tab names, which WPF limits to identifier characters, and the "td" prefix makes
        /// them start with a letter. Null input throws from Regex.Replace.
        /// </summary>
        private string CleanTabName(string calcOn)
        {
            return Regex.Replace(calcOn, "[^a-zA-Z0-9]", string.Empty);
        }

        /// <summary>
        /// Running sum and count of one metric's values; MetricResult holds the first result seen,
        /// whose name the average tab uses.
        /// </summary>
        private class AverageData
        {
            public AverageData()
            {
                this.AvgSize = 0;
                this.ValToAvg = 0.0f;
                this.MetricName = "";
            }

            public int AvgSize { get; set; }
            public float ValToAvg { get; set; }
            public string MetricName { get; set; }
            public MetricResults MetricResult { get; set; }
        }
    }
}
