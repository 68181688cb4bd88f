using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using Microsoft.Win32;

using TELNETRA.ZENDELIA.API;
using TELNETRA.ZENDELIA.Model;
using TELNETRA.ZENDELIA.Model.Management;
using TELNETRA.Display.Windows.WPFModel;

namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
	/// <summary>
	/// Interaction logic for MetricsView.xaml
	/// </summary>
    public partial class MetricsView : TELNETRA.Display.Windows.WPFModel.TELNETRAUserControl
    {
        private RegisteredUC mRegisteredUC = RegisteredUC.Instance;
        private RibbonButtons mRibbonButtons = TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay.RibbonButtons.Instance;
        private ControlParser mControlParser = ControlParser.Instance();
        private Operations mOperations = new Operations();
		private ProjectInfo mProjectInfo;

        private TELNETRA.ZENDELIA.API.Control mApiController = TELNETRA.ZENDELIA.API.Control.Instance();
        private ObservableCollections mObservableCollections;
        private const string CS_EXTENSION = ".cs";
        private const string VB_EXTENSION = ".vb";
        private const string VBA_EXTENSION = ".vba";

		/// <summary>
		/// The following fields allow for column headers that when clicked sort
		/// the items of a list view.
		/// </summary>
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;
        private ListView lv = null;

        /// <summary>
        /// Sets up the display that shows all the loaded source files for a project and
        /// also sets up the button in the ribbon options.
        /// </summary>
        public MetricsView()
        {
            InitializeComponent();

            CleanName = "Source Files";
            this.Name = "SourceFilesViewer";
            LeftSide = false;

            mOperations.PythonError += PythonError;
            mOperations.ReportErrors += ReportErrors;
            mOperations.ReportProgress += ReportProgress;

            mObservableCollections = ObservableCollections.Instance;

            AddTab = false;
            AssociatedCSMSUC = "ScriptsView";

            ClosedRibbonButton = SetClosedRibbonButton();
            RibbonButtons = SetGenericRibbonButtons(RibbonButtons);

            Events e = Events.Instance;
            e.ShowDocks += new ShowDocksHandler(ShowDocksRouted);

            // Errors are not allowed at first. This matches the ribbon state, where the "allow"
            // button starts shown and the "do not allow" button is hidden.
            mApiController.SetAllowErrors = false;

            // Handlers are chained onto any delegates already set on the base control, not put in
            // their place.
            ProjectLoad += new RoutedEventHandler(MetricsView_Load);
            SaveFired += new RoutedEventHandler(SaveProject);
            Complete += new RoutedEventHandler(Completed);
            RecievedData += new RecievedDataHandler(RecieveData);
            RequestData += new RequestDataHandler(RequestedData);
        }
        
        /// <summary>
        /// Sends data requested by other user controls.
        /// </summary>
        /// <param name="caller">The user control requesting data</param>
        /// <param name="NameToRecieve">The name of the user control requesting data</param>
        private void RequestedData(TELNETRAUserControl caller, string NameToRecieve)
        {
            // The list order is fixed: sources first, then metric results. Receivers that index
            // into ItemsToPass rely on this order.
            List<object> list = new List<object>();
            list.Add(mObservableCollections.ocSources);
            list.Add(mObservableCollections.ocMetricsResults);
            ItemsToPass = list;

            if (mRegisteredUC.RequestData != null)
            {
                // Data is passed on to the registry only when this control asked for it. A request
                // started by another control is answered only by setting ItemsToPass.
                if (caller == this)
                {
                    mRegisteredUC.RequestData(caller, NameToRecieve);
                }
            }             
        }
        
        /// <summary>
        /// Recieves data from the user control "TeamManagement".  This was originally created for displaying the metrics for a team project.
        /// </summary>
        /// <param name="from">The user control sending the data</param>
        private void RecieveData(TELNETRAUserControl from)
        {
            if (from.Name == "TeamManagement")
            {
                ObservableCollection<AssociatedSource> items = ItemsRecieved as ObservableCollection<AssociatedSource>;
                
                if (items != null)
                {
                    bool found;
                    foreach (AssociatedSource associatedSource in items)
                    {
                        found = true;
                        // The flag is reset on every pass, so only the last comparison decides,
                        // unless a match breaks out early. An empty ocSources leaves it true, and
                        // the path is added.
                        foreach (Sources source in mObservableCollections.ocSources)
                        {
                            if (source.Path == associatedSource.Path)
                            {
                                // An existing source with the same path is only marked as attached
                                // to a trend. It is never added a second time.
                                found = false;
                                source.AttachedToTrend = true;
                                break;
                            }
                            else
                            {
                                found = true;
                            }
                        }

                        if (found)
                        {
                            // Passing false for ignoreBadExt means a file from team management
                            // with an unknown extension is reported as an error, not skipped
                            // silently.
                            AddRowsToSource(associatedSource.Path, false, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when metrics are completed parsing to show the results
        /// </summary>
        /// <param name="sender">null</param>
        /// <param name="e">null</param>
        private void Completed(object sender, RoutedEventArgs e)
        {
            if (mRegisteredUC.ShowDock != null)
            {
                // Results are shown only when a ShowDock handler is registered. Without one,
                // ShowResults is never raised even if it has handlers.
                mRegisteredUC.ShowDock("SourceViewer", null);

                Events events = Events.Instance;
                if (events.ShowResults != null)
                {
                    events.ShowResults();
                }
            }
        }

        /// <summary>
        /// Called when a project is saved.
        /// </summary>
        /// <param name="sender">The ProjectInfo object</param>
        /// <param name="e">null</param>
        private void SaveProject(object sender, RoutedEventArgs e)
        {
			// The sender must be a ProjectInfo. Any other sender gives null here and throws on the
			// next line.
			ProjectInfo proj = sender as ProjectInfo;
            // Both lists are cleared and rebuilt, so the saved project shows exactly the current
            // sources and only the scripts marked to run.
            proj.ActivatedMetrics.Clear();
            proj.SourceFiles.Clear();
            foreach (Sources source in mObservableCollections.ocSources)
            {
                proj.SourceFiles.Add(source.Path);
            }

            foreach (Scripts script in mObservableCollections.ocScripts)
            {
                if (script.RunScript)
                {
                    proj.ActivatedMetrics.Add(script.Script);
                }
            }
        }

        /// <summary>
        /// Called when a project is loaded.
        /// </summary>
        /// <param name="sender">The ProjectInfo object</param>
        /// <param name="e">null</param>
        private void MetricsView_Load(object sender, RoutedEventArgs e)
        {
			mProjectInfo = sender as ProjectInfo;
			// Sources from the previous project are cleared first, so loading does not merge two
			// projects' files.
			mObservableCollections.ocSources.Clear();
			foreach (string str in mProjectInfo.SourceFiles)
			{
                AddRowsToSource(str, false);
			}

            // The binding is set after the adds. During the adds DoesNotExist still sees the old
            // list view items, which were just cleared.
            lvSources.DataContext = mObservableCollections.ocSources;
        }

        /// <summary>
        /// Used when the ANTLR output source cannot parse the given file.  This should be used when displaying the errors.
        /// </summary>
        /// <param name="output"></param>
        private void PythonError(Output output)
        {
            if (mRegisteredUC.PythonErrors != null)
            {
                mRegisteredUC.PythonErrors(output);
            }
        }

        /// <summary>
        /// Reports the progress of parsing and calculating metrics for the given sources.
        /// </summary>
        /// <param name="progress">The completed percent of the entire process</param>
        /// <param name="state">The status of the overall progress</param>
        private void ReportProgress(double progress, string state)
        {
            if (mRegisteredUC.ReportProgress != null)
            {
                mRegisteredUC.ReportProgress(progress, state);
            }
        }

        /// <summary>
        /// Reports an error to the registered error display.
        /// </summary>
        /// <param name="output">The error to report</param>
        private void ReportErrors(Output output)
        {
            if (mRegisteredUC.ReportErrors != null)
            {
                mRegisteredUC.ReportErrors(output);
            }
        }

        /// <summary>
        /// Creates the ribbon button that gets put in the ribbon options.
        /// </summary>
        /// <returns>The defined ribbon button</returns>
        private ClosedRibbonButton SetClosedRibbonButton()
        {
            ClosedRibbonButton btn = new ClosedRibbonButton();
            btn.Text = mRibbonButtons.btnClosedLbl.Text;
            btn.Image = mRibbonButtons.btnClosedImage.Source;
            btn.Name = "btnMetricsClosed";
            btn.ButtonPress += CloseButtonPressed;

            return btn;
        }

        /// <summary>
        /// Creates all the buttons used when this user controls are shown.
        /// </summary>
        /// <param name="alreadyDefined">Any buttons that were defined before</param>
        /// <returns>The list of defined ribbon buttons</returns>
        private List<GenericRibbonButtons> SetGenericRibbonButtons(List<GenericRibbonButtons> alreadyDefined)
        {
            // A non-null list passed in is changed in place and returned, not copied.
            List<GenericRibbonButtons> ribbonButtons = alreadyDefined;
            if (alreadyDefined == null)
            {
                ribbonButtons = new List<GenericRibbonButtons>();
            }

            GenericRibbonButtons btnShowDock = new GenericRibbonButtons();
            btnShowDock.Text = mRibbonButtons.btnShowDockLbl.Text;
            btnShowDock.Image = mRibbonButtons.btnShowDockImage.Source;
            btnShowDock.Name = "btnShowDock";
            btnShowDock.ButtonPress += OpenDocksPressed;
            ribbonButtons.Add(btnShowDock);

            GenericRibbonButtons btnAddSource = new GenericRibbonButtons();
            btnAddSource.Text = mRibbonButtons.btnOpenSourceLbl.Text;
            btnAddSource.Image = mRibbonButtons.btnOpenSourceImage.Source;
            btnAddSource.Name = "btnAddSource";
            btnAddSource.ButtonPress += AddSourcePressed;
            ribbonButtons.Add(btnAddSource);

            GenericRibbonButtons btnAddSourceFromDir = new GenericRibbonButtons();
            btnAddSourceFromDir.Text = mRibbonButtons.btnOpenDirLbl.Text;
            btnAddSourceFromDir.Image = mRibbonButtons.btnOpenDirImage.Source;
            btnAddSourceFromDir.Name = "btnDirAddSource";
            btnAddSourceFromDir.ButtonPress += AddSourceFromDirPressed;
            ribbonButtons.Add(btnAddSourceFromDir);

            GenericRibbonButtons btnCalcMetrics = new GenericRibbonButtons();
            btnCalcMetrics.Text = mRibbonButtons.btnCalcMetricsLbl.Text;
            btnCalcMetrics.Image = mRibbonButtons.btnCalcMetricsImage.Source;
            btnCalcMetrics.Name = "btnCalcMetrics";
            btnCalcMetrics.ButtonPress += CalcMetricsPressed;
            ribbonButtons.Add(btnCalcMetrics);

            GenericRibbonButtons btnAllowErrors = new GenericRibbonButtons();
            btnAllowErrors.Text = mRibbonButtons.btnAllowErrorsLbl.Text;
            btnAllowErrors.Image = mRibbonButtons.btnAllowErrorsImage.Source;
            btnAllowErrors.Name = "btnAllowErrors";
            // The "allow errors" button starts visible and its partner starts collapsed. Toggling
            // flips the pair.
            btnAllowErrors.setCollapsed(false);
            btnAllowErrors.ButtonPress += AllowErrors;

            GenericRibbonButtons btnDoNotAllowErrors = new GenericRibbonButtons();
            btnDoNotAllowErrors.Text = mRibbonButtons.btnNoAllowErrorsLbl.Text;
            btnDoNotAllowErrors.Image = mRibbonButtons.btnNoAllowErrorsImage.Source;
            btnDoNotAllowErrors.ButtonPress += DoNotAllowErrors;
            btnDoNotAllowErrors.Name = "btnDoNotAllowErrors";
            btnDoNotAllowErrors.setCollapsed(true);

            // The two error buttons point to each other, so each handler can hide itself and show
            // its partner. Only one of the pair is visible at a time.
            btnDoNotAllowErrors.associatedGenericButton = btnAllowErrors;
            ribbonButtons.Add(btnDoNotAllowErrors);

            btnAllowErrors.associatedGenericButton = btnDoNotAllowErrors;
            ribbonButtons.Add(btnAllowErrors);

            return ribbonButtons;
        }

        /// <summary>
        /// Shows every dock of this add-in through the registry.
        /// </summary>
        /// <param name="sender">ignored</param>
        /// <param name="e">ignored</param>
        private void ShowDocksRouted(object sender, RoutedEventArgs e)
        {
            foreach (TELNETRAUserControl uc in mRegisteredUC.UserControls)
            {
                if (uc.GetType().Assembly == GetType().Assembly && mRegisteredUC.ShowDock != null)
                {
                    mRegisteredUC.ShowDock(uc.Name, null);
                }
            }
        }

        /// <summary>
        /// Called when the "Show Docks" button is pressed.
        /// </summary>
        /// <param name="sender">The ribbon button that initiated the routed event</param>
        /// <param name="e">The routed event arguments</param>
        private void OpenDocksPressed(object sender, RoutedEventArgs e)
        {
            Events evt = Events.Instance;
            if (evt.ShowDocks != null)
            {
                evt.ShowDocks(sender, e);
            }
        }

        /// <summary>
        /// Called when the close (red x) button in the taskbar is pressed.
        /// </summary>
        /// <param name="sender">The ribbon button that initiated the routed event</param>
        /// <param name="e">null</param>
        private void CloseButtonPressed(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Called when the add button is pressed for adding a source file(s).  Opens an OpenFileDialog for selecting the files.
        /// </summary>
        /// <param name="sender">The ribbon button that initiated the routed event</param>
        /// <param name="e">null</param>
        private void AddSourcePressed(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "All Files (*.*)|*.*";
            dlg.FileName = "";
            dlg.Multiselect = true;
            dlg.ShowDialog();

            // FileName was cleared before the dialog, so a cancelled dialog leaves it empty and
            // this skips the add loop.
            if (dlg.FileName.Length > 0)
            {           
                // An exception partway through keeps the files added before it. Only the remaining
                // files of the selection are lost.
                try
                {   
                    foreach (string filename in dlg.FileNames)
                    {
                        AddRowsToSource(filename, false);
                    }
                } 
                catch (Exception)
                {
                    TELNETRA.ZENDELIA.Model.Output output 
                    = new TELNETRA.ZENDELIA.Model.Output();
                    output.TypeEnum = OutputType.ERROR;
                    output.Position = 0;
                    output.LineNumber = 0;
                    output.Message = "Error Opening File";
                    ReportErrors(output);
                }                
            }
        }

        /// <summary>
        /// Called when the add button is pressed for adding a directory of files.  Opens a FolderBrowserDialog for selecting the directory where
        /// the source files are located.
        /// </summary>
        /// <param name="sender">The ribbon button that initiated the routed event</param>
        /// <param name="e">null</param>
        private void AddSourceFromDirPressed(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog FBD = new System.Windows.Forms.FolderBrowserDialog();
            FBD.SelectedPath = "";
            FBD.ShowDialog();

            // If the dialog is cancelled, SelectedPath stays as it was set just above, so its
            // length is 0 and nothing is scanned.
            if (FBD.SelectedPath.Length > 0)
            {
                try
                {
                    // AllDirectories walks every subfolder. One unreadable subfolder throws before
                    // any file is added, so the whole folder pick adds nothing and only the
                    // generic error is shown.
                    string[] files = Directory.GetFiles(FBD.SelectedPath, "*.*", SearchOption.AllDirectories);
                    foreach (string filename in files)
                    {
                        AddRowsToSource(filename, true);
                    }
                }
                catch (Exception)
                {
                    TELNETRA.ZENDELIA.Model.Output output = new TELNETRA.ZENDELIA.Model.Output();
                    output.TypeEnum = OutputType.ERROR;
                    output.Position = 0;
                    output.LineNumber = 0;
                    output.Message = "Error Opening File";
                    ReportErrors(output);
                }
            }
        }

        /// <summary>
        /// Adds a file with its file path to the source list box to be parsed later
        /// </summary>
        /// <param name="filename">The name of the file to add</param>
        /// <param name="ignoreBadExt">Ignores any files added from a directory that doesn't have the correct extension.  Otherwise,
        /// it will add it and report the error</param>
        private void AddRowsToSource(string filename, bool ignoreBadExt, bool fromTrends = false)
        {
            // Duplicates are checked before the extension. A repeated file with an unknown
            // extension is reported as "already added", not as an unknown extension.
            if (DoesNotExist(filename))
            {
            TELNETRA.ZENDELIA.Model.Output output;
            string just_name = System.IO.Path.GetFileName(filename);

            string extension = System.IO.Path.GetExtension(filename);
            // The extension is matched case-insensitively. "Main.CS" is typed C#, and "Mod.VBA" or
            // "Mod.vb" are typed VB. A file with no extension gives an empty extension and falls
            // to the unknown branch.
            if (extension.ToLower() == CS_EXTENSION)
            {
                mObservableCollections.ocSources.Add(new Sources()
                {
                    Name = just_name,
                    Path = filename,
                    Type = "C#",
                    Parsed = false,
                    AttachedToTrend = fromTrends
                });
            }
            else if (extension.ToLower() == VB_EXTENSION || extension.ToLower() == VBA_EXTENSION)
            {
                mObservableCollections.ocSources.Add(new Sources() 
                { 
                    Name = just_name, 
                    Path = filename, 
                    Type = "VB", 
                    Parsed = false,
                    AttachedToTrend = fromTrends
                });
            }
            else
            {
                // Folder scans pass true here, so the many unrelated files in a folder tree are
                // dropped quietly. Single picks and loaded projects pass false and report each
                // rejected file.
                if (!ignoreBadExt)
                {
                    output 
                    = new TELNETRA.ZENDELIA.Model.Output();
                    output.TypeEnum = OutputType.ERROR;
                    output.Position = 0;
                    output.LineNumber = 0;
                    output.File = output.FilePath = filename;
                    output.Message
                    = "Unknown File Extention.";
                    ReportErrors(output);
                }
            }
            }
            else
            {
                TELNETRA.ZENDELIA.Model.Output output 
                    = new TELNETRA.ZENDELIA.Model.Output();
                    output.TypeEnum = OutputType.ERROR;
                    output.Position = 0;
                    output.LineNumber = 0;
                    output.File = output.FilePath = filename;
                    output.Message
                    = "The file has already been added.";
                    ReportErrors(output);
            }
        }

        /// <summary>
        /// Checks if a file has already been added so we don't readd it.
        /// </summary>
        /// <param name="filename">The file to check if it exists</param>
        /// <returns>false if it already exists</returns>
        private bool DoesNotExist(string filename)
        {
            // This reads lvSources.Items, not ocSources. It only sees the loaded files once the
            // list view is bound. MetricsView_Load binds the DataContext only after adding its
            // files, so duplicates inside one project's list pass this check.
            foreach (Sources source in lvSources.Items)
            {
                // Paths are compared with ordinal equality, so the same file written with other
                // casing or separators counts as new.
                if (source.Path == filename)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called when the calc metrics button is pressed.  Calls for all user given source files to be parsed and calculates metrics for them.
        /// </summary>
        /// <param name="sender">The ribbon button that initiated the routed event</param>
        /// <param name="e">null</param>
        private void CalcMetricsPressed(object sender, RoutedEventArgs e)
        {
            // With no sources, the run is refused and the wait cursor is never shown.
            if (mObservableCollections.HasSources(lvSources))
            {
                if (mRegisteredUC.DisplayWaitCursor != null)
                {
                    mRegisteredUC.DisplayWaitCursor();
                }
                // The stop flag is cleared before the run. A stop requested during an earlier run
                // would otherwise stop this one at once.
                mControlParser.Stopped = false;

                List<string> filenames = GetFileNames();
                // A fresh results collection is made for each run, so old results are not merged
                // with new ones. Anything holding the old instance keeps the stale results.
                mObservableCollections.ocMetricsResults = new ObservableCollection<MetricResults>();
                // The full script list is passed. RunScript is not filtered here, unlike in
                // SaveProject.
                mOperations.CalcMetrics(filenames, mObservableCollections.ocScripts.ToList());

                if (mRegisteredUC.ModifiedProject != null)
                {
                    mRegisteredUC.ModifiedProject(true);
                }
            }
            else
            {
                TELNETRA.ZENDELIA.Model.Output output = new TELNETRA.ZENDELIA.Model.Output();
                output.TypeEnum = OutputType.ERROR;
                output.Position = 0;
                output.LineNumber = 0;
                output.Message = "No Sources Added.  Add sources before attempting to parse.";
                ReportErrors(output);
            }
        }

        /// <summary>
        /// Called when the save to csv button is pressed.
        /// </summary>
        /// <param name="sender">The ribbon button that initiated the routed event</param>
        /// <param name="e">null</param>
        private void SaveCSVPressed(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Called when an item is selected from the metrics viewer.  Edits a the metrics list box display.
        /// </summary>
        /// <param name="sender">The Metrics List ListView</param>
        /// <param name="e">SelectionChanged</param>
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
        /// Called when the a key is pressed while focuse is on the Source Data ListView
        /// </summary>
        /// <param name="sender">The Source Data ListView</param>
        /// <param name="e">The Key Event pressed</param>
        private void lvSources_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // A null RoutedEventArgs is passed. deleteSource_Click never reads its arguments.
                deleteSource_Click(sender, null);
            }
        }

        /// <summary>
        /// Called when an item is selected from the metrics viewer.  Sets up the source viewer to display the selected sources script or scripts.
        /// </summary>
        /// <param name="sender">The Source ListView</param>
        /// <param name="e">SelectionChanged</param>
        private void lvSources_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Events events = Events.Instance;
            if (events.SourceSelected != null)
            {
                if (mRegisteredUC.DisplayWaitCursor != null)
                {
                    mRegisteredUC.DisplayWaitCursor();
                }

                // The editor dock is shown only when someone handles SourceSelected. With no
                // handler the selection has no effect.
                events.SourceSelected(sender, e);
                if (mRegisteredUC.ShowDock != null)
                {
                    mRegisteredUC.ShowDock("EditorView", this);
                }
            }
        }

        /// <summary>
        /// Called when the "Remove Source" menu option is selected.  Removes the selected items from the Source Data ListView.
        /// </summary>
        /// <param name="sender">The MenuItem " Remove Source"</param>
        /// <param name="e">ignored</param>
        private void deleteSource_Click(object sender, RoutedEventArgs e)
        {   
            // SelectedItems is read again on every pass because each Remove takes the item out of
            // the selection as well as out of ocSources.
            for (int i = 0; i < lvSources.SelectedItems.Count; i++)
            {
                mObservableCollections.ocSources.Remove(lvSources.SelectedItems[i] as TELNETRA.ZENDELIA.Model.Sources);
                // Removing an item shrinks SelectedItems and shifts the rest down, so the index
                // steps back to read slot 0 again. The loop ends only when the selection is empty.
                i--;
            }

            if (mRegisteredUC.DisplayDefaultCursor != null)
            {
                mRegisteredUC.DisplayDefaultCursor();
            }
        }
        
        /// <summary>
        /// Called when a column is clicked in the Source Data ListView.
        /// Sorts the columns.
        /// </summary>
        /// <param name="sender">The Source Data ListView</param>
        /// <param name="e">ignored</param>
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            // The ListView is stored so Sort can reach its ItemsSource. Sort must not run before a
            // header click has set this field.
            lv = e.Source as ListView;
            if (headerClicked != null)
            {
                // The padding header fills the space right of the last column and has no Column.
                // Clicking it must not sort.
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction;
                    // A new column always starts ascending. Clicking the same column again flips
                    // the direction.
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

                    // The header text is used as the sort property name. This works because each
                    // column header ("Name", "Type", "Path") matches the property bound in its
                    // column. Renaming a header without renaming the property breaks sorting.
                    string sortBy = headerClicked.Column.Header as string;
                    Sort(sortBy, direction);

                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }

                    // Remove arrow from previously sorted header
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
        /// Sorts the columns.
        /// </summary>
        /// <param name="sortBy"></param>
        /// <param name="direction"></param>
        private void Sort(string sortBy, ListSortDirection direction)
        {
            // The sort is applied to the default view shared by every control bound to the same
            // collection. Clearing first keeps the sort to one key, the last column clicked.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(lv.ItemsSource);

            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        /// <summary>
        /// Gets all the sources files user has input.
        /// </summary>
        /// <returns>List<string> of source names.</returns>
        private List<string> GetFileNames()
        {
            List<string> list = new List<string>();

            foreach (TELNETRA.ZENDELIA.Model.Sources source in mObservableCollections.ocSources)
            {
               list.Add(source.Path);
            }

            return list;
        }

        /// <summary>
        /// Sets the API allowed errors to true.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AllowErrors(object sender, RoutedEventArgs e)
        {
            GenericRibbonButtons btn = sender as GenericRibbonButtons;
            // The sender must be the ribbon button whose associatedGenericButton is set.
            // SetGenericRibbonButtons links each of the pair to the other.
            btn.setCollapsed(true);
            btn.associatedGenericButton.setCollapsed(false);
            mApiController.SetAllowErrors = true;
        }

        /// <summary>
        /// Sets the API allowed errors to false.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoNotAllowErrors(object sender, RoutedEventArgs e)
        {
            // This is the mirror of AllowErrors: the pressed button hides and its partner, the
            // "allow" button, is shown again.
            GenericRibbonButtons btn = sender as GenericRibbonButtons;
            btn.setCollapsed(true);
            btn.associatedGenericButton.setCollapsed(false);
            mApiController.SetAllowErrors = false;
        }
	}
}
