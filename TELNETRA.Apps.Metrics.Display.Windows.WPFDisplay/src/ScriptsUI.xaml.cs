/*
 * Shows IronPython metric scripts as a sortable list bound to the shared ocScripts collection, and
 * adds ribbon buttons that import scripts and tick or untick all of them. When a project loads,
 * ScriptsView_Load clears the shared collections and refills ocScripts from every .ipy file under
 * Resources\Scripts beside the entry assembly. It then marks as runnable the scripts whose file
 * name appears in the project's ActivatedMetrics. Imports, deletions and the check-all toggles all
 * edit that same collection, and selecting a row raises ScriptSelected and asks for the editor
 * dock. Clicking a column header sorts the list through its default collection view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.IO;
using Microsoft.Win32;
using System.Security.Principal;
using System.ComponentModel;          //<--For using 'Sort'
using System.Reflection;
using TELNETRA.ZENDELIA.API;
using TELNETRA.ZENDELIA.Model;
using TELNETRA.Display.Windows.WPFModel;

namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
    /// <summary>
    /// Interaction logic for ScriptsUI.xaml
    /// </summary>
    public partial class ScriptsUI : TELNETRAUserControl
    {
        /// <summary>
        /// Shared singleton collections; ocScripts is both the list's data and the target of every
        /// add, remove and RunScript change in this class.
        /// </summary>
        ObservableCollections mObservableCollections;
        private RibbonButtons mRibbonButtons = TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay.RibbonButtons.Instance;
        private RegisteredUC mRegisteredUC = RegisteredUC.Instance;
        /// <summary>
        /// Set from the sender of each ProjectLoad and null until the first load.
        /// </summary>
        private ProjectInfo mProjectInfo;


        public ScriptsUI()
        {
            this.AddTab = true;
            InitializeComponent();

            mObservableCollections = ObservableCollections.Instance;

            this.Name = "ScriptsView";
            this.CleanName = "Metrics Viewer";
            this.LeftSide = false;
            this.ClosedRibbonButton = SetClosedRibbonButton();
            this.RibbonButtons = SetGenericRibbonButtons(this.RibbonButtons);
            // Each project load rebuilds the script list from disk, so the list is replaced rather
            // than merged.
            ProjectLoad += new RoutedEventHandler(ScriptsView_Load);

            lvMetrics.DataContext = mObservableCollections.ocScripts;
        }

        /// <summary>
        /// Appends three buttons to the passed list, or to a new list when it is null, and returns
        /// that list. The check-all and uncheck-all buttons point at each other through
        /// associatedGenericButton, so either handler can swap which one is collapsed. Check-all
        /// starts uncollapsed and uncheck-all starts collapsed.
        /// </summary>
        private List<GenericRibbonButtons> SetGenericRibbonButtons(List<GenericRibbonButtons> alreadyDefined)
        {

            List<GenericRibbonButtons> returnList = alreadyDefined;

            if (alreadyDefined == null)
                returnList = new List<GenericRibbonButtons>();

            GenericRibbonButtons importScript = new GenericRibbonButtons();
            importScript.Text = mRibbonButtons.btnImportScriptLbl.Text;
            importScript.Image = mRibbonButtons.btnImportScriptImage.Source;
            importScript.Name = "btnImportSource";
            


            importScript.ButtonPress += new ButtonPressHandler(ImportScriptPressed);
            returnList.Add(importScript);

            GenericRibbonButtons checkAllScripts = new GenericRibbonButtons();
            checkAllScripts.Text = mRibbonButtons.btnAllScriptsLbl.Text;
            checkAllScripts.Image = mRibbonButtons.btnAllScriptsImage.Source;
            checkAllScripts.ButtonPress += new ButtonPressHandler(CheckAllScripts);
            checkAllScripts.Name = "btnCheckAll";
            checkAllScripts.setCollapsed(false);

            GenericRibbonButtons uncheckAllScripts = new GenericRibbonButtons();
            uncheckAllScripts.Text = mRibbonButtons.btnNoScriptsLbl.Text;
            uncheckAllScripts.Image = mRibbonButtons.btnNoScriptsImage.Source;
            uncheckAllScripts.ButtonPress += new ButtonPressHandler(UncheckAllScripts);
            uncheckAllScripts.Name = "btnUncheckAll";
            uncheckAllScripts.setCollapsed(true);
            uncheckAllScripts.associatedGenericButton = checkAllScripts;

            returnList.Add(uncheckAllScripts);
            checkAllScripts.associatedGenericButton = uncheckAllScripts;
            returnList.Add(checkAllScripts);

            return returnList;
        }

        private void ScriptsView_Load(object sender, RoutedEventArgs e)
        {



            mProjectInfo = sender as ProjectInfo;

            mObservableCollections.ocMetricsResults.Clear();
            mObservableCollections.ocScripts.Clear();

            // Strips the executable's file name from its full path to leave its folder with a
            // trailing separator, e.g. C:\App\Tool.exe becomes C:\App\ and then C:\App\Resources.
            string appLoc = Assembly.GetEntryAssembly().Location;
            appLoc = appLoc.Replace(Path.GetFileName(appLoc),"");
            appLoc += "Resources";

            // The search is recursive, so scripts in subfolders of Scripts are listed too.
            string[] filePaths = Directory.GetFiles(appLoc + @"\Scripts", "*.ipy",
                                                 SearchOption.AllDirectories);





            addScriptsToList(filePaths);


            // Matching uses the bare file name, because addScriptsToList stores fi.Name in Script.
            // A match sets RunScript true and stops the loop, and each non-matching entry checked
            // before it sets false. With ActivatedMetrics {a.ipy, b.ipy}, b.ipy is set false and
            // then true, while c.ipy ends false. An empty ActivatedMetrics leaves RunScript as
            // constructed.
            foreach (Scripts script in mObservableCollections.ocScripts)
            {


                foreach (string path in mProjectInfo.ActivatedMetrics)
                {
                    if (script.Script == path)
                    {
                        script.RunScript = true;
                        break;
                    }

                    script.RunScript = false;
                }



            }
        }

        /// <summary>
        /// Adds one entry per path with placeholder author and publisher and no RunScript value.
        /// FileLocation is rebuilt as the directory, a backslash and the name, which is the
        /// full-path form DoesNotExist compares against on import.
        /// </summary>
        private void addScriptsToList(string[] filePaths)
        {
        
            foreach (string path in filePaths)
            {

                FileInfo fi = new FileInfo(path);

                mObservableCollections.ocScripts.Add(new Scripts()
                {
                    Script = fi.Name,
                    Author = "Unknown",
                    Publisher = "Unknown",

                    FileLocation = fi.Directory + @"\" + fi.Name

                });


            }
        }

        /// <summary>
        /// The pressed button is collapsed and its partner uncollapsed, which swaps the toggle.
        /// Clearing and restoring the DataContext around the loop makes the list rebind, so it
        /// shows the new RunScript values.
        /// </summary>
        private void CheckAllScripts(object sender, RoutedEventArgs e)
        {
            GenericRibbonButtons but = sender as GenericRibbonButtons;

            but.setCollapsed(true);
            but.associatedGenericButton.setCollapsed(false);

            lvMetrics.DataContext = null;


            foreach (Scripts script in mObservableCollections.ocScripts)
            {
                script.RunScript = true;
            }


            lvMetrics.DataContext = mObservableCollections.ocScripts;
        }

        /// <summary>
        /// Mirror of CheckAllScripts that clears RunScript on every script.
        /// </summary>
        private void UncheckAllScripts(object sender, RoutedEventArgs e)
        {
            GenericRibbonButtons but = sender as GenericRibbonButtons;

            but.setCollapsed(true);
            but.associatedGenericButton.setCollapsed(false);

            lvMetrics.DataContext = null;

            foreach (Scripts script in mObservableCollections.ocScripts)
            {
                script.RunScript = false;
            }

            lvMetrics.DataContext = mObservableCollections.ocScripts;
        }

        private ClosedRibbonButton SetClosedRibbonButton()
        {
            ClosedRibbonButton returnButton = new ClosedRibbonButton();
            returnButton.Text = mRibbonButtons.btnScriptUILbl.Text;
            returnButton.Image = mRibbonButtons.btnScriptUIImage.Source;
            returnButton.Name = "btnScriptsUIClosed";
            returnButton.ButtonPress += new ButtonPressHandler(CloseButtonPressed);
            return returnButton;
        }

        private void CloseButtonPressed(object sender, RoutedEventArgs e)
        {

        }

        //Handles the delete key being pressed
        private void lvMetrics_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Reuses the delete handler, which ignores its event args, so null is passed.
                deleteMetric_Click(sender, null);
            }
        }

        //Removes the selected metrics
        private void deleteMetric_Click(object sender, RoutedEventArgs e)
        {
            
            // Each removal from ocScripts also drops the item from SelectedItems, and i-- undoes
            // the increment. As a result, index 0 is read on every pass until SelectedItems.Count
            // reaches zero.
            for (int i = 0; i < lvMetrics.SelectedItems.Count; i++)
            {
                    mObservableCollections.ocScripts.Remove(lvMetrics.SelectedItems[i] as Scripts);
                    i--;
            }


        }

        /// <summary>
        /// The wait cursor is shown only when a ScriptSelected handler is attached and will run.
        /// The editor dock is requested whenever ShowDock is set, whether or not ScriptSelected
        /// fired.
        /// </summary>
        private void lvMetrics_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            Events events = Events.Instance;

            if (events.ScriptSelected != null)
            {
                if (mRegisteredUC.DisplayWaitCursor != null)
                {
                    mRegisteredUC.DisplayWaitCursor();
                }
                events.ScriptSelected(sender, e);
            }

            if (mRegisteredUC.ShowDock != null)
            {
                mRegisteredUC.ShowDock("EditorView", this);
            }
        }

        /// <summary>
        /// Sort state kept between header clicks. lv is captured from each click so Sort can reach
        /// the list's ItemsSource, which means Sort depends on this handler having set it first.
        /// </summary>
        ListView lv = null;
        GridViewColumnHeader _lastHeaderClicked = null;
        ListSortDirection _lastDirection = ListSortDirection.Ascending;
        /// <summary>
        /// A newly clicked column starts ascending, and a repeat click on the same column flips
        /// direction. For example, clicking Script gives ascending and clicking it again gives
        /// descending. Clicking Author then gives ascending and removes Script's arrow.
        /// </summary>
        void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            lv = e.Source as ListView;


            if (headerClicked != null)
            {
                // The padding header fills the space past the last column and has no column to
                // sort.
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

                        // The header text is used as the sort property path, so it must match a
                        // property name on Scripts.
                        string header = headerClicked.Column.Header as string;
                        Sort(header, direction);


                        if (direction == ListSortDirection.Ascending)
                        {
                            headerClicked.Column.HeaderTemplate =
                              Resources["HeaderTemplateArrowUp"] as DataTemplate;
                        }
                        else
                        {
                            headerClicked.Column.HeaderTemplate =
                              Resources["HeaderTemplateArrowDown"] as DataTemplate;
                        }


                        // Only the current sort column keeps an arrow template.
                        if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                        {
                            _lastHeaderClicked.Column.HeaderTemplate = null;
                        }


                        _lastHeaderClicked = headerClicked;
                        _lastDirection = direction;
                    
                }
            }
        }


        /// <summary>
        /// Replaces any earlier sort description, so only one column orders the view at a time. The
        /// ordering lives in the default collection view, and ocScripts itself is not reordered.
        /// </summary>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(lv.ItemsSource);
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

#region Menu Buttons

        // Returns if the file has been included once already. 
        private bool DoesNotExist(string filename)
        {
            // Compares full paths by exact string equality against the displayed items, and
            // returns true when no entry has this FileLocation.
            foreach (Scripts script in this.lvMetrics.Items)
            {
                if (script.FileLocation == filename)
                {
                    return false;
                }
            }

            return true;
        }

        //Processes data for each IronPython script (.ipy) being loaded into the ScriptsView List View
        private void ImportScriptPressed(object sender, RoutedEventArgs e)
        {
            // Several files may be chosen at once. FileName is cleared first, so a non-empty value
            // afterwards means a file was picked, regardless of what ShowDialog returned.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "IronPython Script (*.ipy)|*.ipy";
            dlg.FileName = "";

            dlg.Multiselect = true;

            dlg.ShowDialog();
            if (dlg.FileName.Length > 0)
            {
                try
                {
                    //Process each file in the filename array
                    foreach (string fileName in dlg.FileNames)
                    {
                        // A duplicate is reported as an error and skipped, and the remaining
                        // chosen files are still processed.
                        if (!DoesNotExist(fileName))
                        {
                            //if file already imported report it.
                            Output output = new Output();
                            output.TypeEnum = OutputType.Error;
                            output.Position = 0;
                            output.LineNumber = 0;
                            output.File = output.FilePath = fileName;
                            output.Message = "The file has already been added.";
                            // ReportErrors is optional; with no handler attached, the duplicate is
                            // skipped without a report.
                            if (mRegisteredUC.ReportErrors != null)
                            {
                                mRegisteredUC.ReportErrors(output);
                            }

                            //this file has already been imported, no need to go further
                            //with this file.
                            continue;
                        }


                        //Extract the scripts name from the dlg.Filename path
                        string path = System.IO.Path.GetFileName(fileName);

                    // Imported scripts record the current Windows account name as author and
                    // publisher and start unticked.
                    mObservableCollections.ocScripts.Add
                     (new Scripts()
                     {
                         Author = WindowsIdentity.GetCurrent().Name,
                         Publisher = WindowsIdentity.GetCurrent().Name,
                         FileLocation = fileName,
                         RunScript = false,
                         Script = path,
                     });

                    }//End Foreach

                }
                //catch is activated if failure to open the selected file
                catch (Exception)
                {
                    // Any exception ends the loop. Files added before it stay in the list, and the
                    // report carries no file name.
                    Output output = new Output();
                    output.TypeEnum = OutputType.Error;
                    output.Position = 0;
                    output.LineNumber = 0;
                    output.Message = "Error Opening File.";
                    if (mRegisteredUC.ReportErrors != null)
                    {
                        mRegisteredUC.ReportErrors(output);
                    }
                }
            }
        }

        #endregion


    }
}
