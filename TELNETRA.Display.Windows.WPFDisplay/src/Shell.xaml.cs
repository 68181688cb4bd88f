/*
 * Hosts the main ribbon window. It opens, saves and copies project files, loads add-in user
 * controls from DLLs into dock panes, and builds ribbon tabs, groups and buttons for those
 * controls. A project load goes through LoadProjInfo, which decrypts and validates the file,
 * creates or resets the Docks host, scans add-ins in LoadDocks and refreshes the recent-projects
 * list. It then calls each control's ProjectLoad, re-encrypts the file and calls AfterProjectLoad.
 * Docks raises events back into the window for ribbon tabs, closed docks, progress status and
 * modification, and ribbon clicks reach controls by matching button names. mProjInfo and the
 * RegisteredUC singleton are shared by the handlers, and mDocks stays null until the first project
 * loads.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TELNETRA.Display.Windows.WPFModel;
using System.Reflection;
using System.Collections.Generic;
using AvalonDock;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Diagnostics;
using System.Windows.Controls.Ribbon;
using System.Threading;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Media;
using TELNETRA.ZENDELIA.Model;
using System.Xml;

namespace TELNETRA.Display.Windows.WPFDisplay
{
	public partial class Shell : System.Windows.Controls.Ribbon.RibbonWindow
	{
		/// <summary>
		/// Used both to build new project paths and to split recent entries into name and directory
		/// text; spRecent_MouseDown re-appends it, so the displayed name must drop exactly this
		/// text.
		/// </summary>
		private const string TELNETRA_EXT = ".telnetra";

		#region Class Variables

		/// <summary>
		/// Null until the first project loads successfully; ViewOutput_Click and clsButton_Click
		/// dereference it, while Ribbon_SelectionChanged checks for null first.
		/// </summary>
		private Docks mDocks;
		private ProjectInfo mProjInfo;
		private ControlParser mControlParser = ControlParser.Instance();
		/// <summary>
		/// Replaced as a whole by GetRecentThread on a worker thread; the UI thread reads it only
		/// after joining that thread.
		/// </summary>
		private List<string> mRecentProjects;
		/// <summary>
		/// Assigned in GetRecentThread or LoadProjInfo; SaveAsProj_Click uses it without a null
		/// check and relies on one of those having run.
		/// </summary>
		private RecentProjects recent;
		private RegisteredUC registeredUc;
		/// <summary>
		/// Holds the markup title, so project titles are rebuilt from it instead of being appended
		/// to the current title.
		/// </summary>
		private string mDefaultTitle;
		public ClosePressedHandler ClosePressed;
		public GenericBtnPressedHandler GenericBtnPressed;
		private event RoutedEventHandler mRecent;
		private event RoutedEventHandler mBlog;
		private Thread mRecentThread;
		/// <summary>
		/// ModifiedProject compares the calling thread's dispatcher against this one to decide
		/// whether it must marshal.
		/// </summary>
		private System.Windows.Threading.Dispatcher mMyDispatcher;
		/// <summary>
		/// While true, the cursor becomes an arrow over the status panels and a wait cursor outside
		/// them; Docks_UpdateStatus clears it when a "Stopped" status reaches 100.
		/// </summary>
		private bool mCursorWait = false;
		private string dir = Directory.GetCurrentDirectory();

		#endregion Class Variables

		#region Constructor

		/// <summary>
		/// The title is read only after InitializeComponent so it holds the markup value, and the
		/// dispatcher captured here belongs to the thread that builds the window.
		/// </summary>
		public Shell()
		{
			mRecentProjects = new List<string>();
			InitializeComponent();
			mDefaultTitle = Title;
			mProjInfo = new ProjectInfo();
			registeredUc = RegisteredUC.Instance;
			mMyDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
		}

		#endregion Constructor

		#region Utilization Functions

		/// <summary>
		/// Runs on a worker thread. It builds a fresh RecentProjects, replacing the shared recent
		/// field, and its LoadRecent result becomes the list that ShowRecentProjs draws.
		/// </summary>
		private void GetRecentThread()
		{
			recent = new RecentProjects();
			mRecentProjects = recent.LoadRecent();
		}

		/// <summary>
		/// Builds two entries per path: a small one in spAux and a larger white-text one in
		/// spRecent. Both send clicks to spRecent_MouseDown, which reads child 0 as the name and
		/// child 1 as the directory, so that order must be kept. A null or empty list returns early
		/// and leaves the old entries in place.
		/// </summary>
		private void ShowRecentProjs(List<string> recent)
		{
			if (recent != null && recent.Count > 0)
			{
				this.spAux.Children.Clear();
				this.spRecent.Children.Clear();
				foreach (string filePath in recent)
				{
					StackPanel sp = new StackPanel();
					sp.Background = System.Windows.Media.Brushes.Transparent;
					sp.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
					sp.VerticalAlignment = System.Windows.VerticalAlignment.Top;
					StackPanel bigSp = new StackPanel();
					TextBlock tbFileName = new TextBlock();
					TextBlock tbDirName = new TextBlock();
					TextBlock tbBigFileName = new TextBlock();
					TextBlock tbBigDirName = new TextBlock();

					sp.MouseEnter += new System.Windows.Input.MouseEventHandler(spRecent_MouseEnter);
					sp.MouseLeave += new System.Windows.Input.MouseEventHandler(spRecent_MouseLeave);
					sp.MouseDown += new MouseButtonEventHandler(spRecent_MouseDown);
					bigSp.MouseEnter += new System.Windows.Input.MouseEventHandler(spBigRecent_MouseEnter);
					bigSp.MouseLeave += new System.Windows.Input.MouseEventHandler(spBigRecent_MouseLeave);
					bigSp.MouseDown += new MouseButtonEventHandler(spRecent_MouseDown);

					// Example: "C:\P\Alpha.telnetra" gives file "Alpha" and directory "C:\P\".
					tbFileName.Text = Path.GetFileName(filePath).Replace(TELNETRA_EXT, "");
					tbFileName.FontSize = 12;
					tbFileName.TextTrimming = TextTrimming.CharacterEllipsis;
					// Removing the name plus extension from the whole path leaves the directory
					// with its trailing separator, which spRecent_MouseDown concatenates back in
					// front of the name.
					tbDirName.Text = filePath.Replace(tbFileName.Text + TELNETRA_EXT, "");
					tbDirName.FontSize = 9;
					tbDirName.TextTrimming = TextTrimming.CharacterEllipsis;
					tbDirName.FontStyle = FontStyles.Italic;
					tbDirName.Margin = new Thickness(0, 0, 0, 4);

					tbBigFileName.Text = System.IO.Path.GetFileName(filePath).Replace(TELNETRA_EXT, "");
					tbBigFileName.FontSize = 16;
					tbBigFileName.Foreground = Brushes.White;
					tbBigFileName.TextTrimming = TextTrimming.CharacterEllipsis;
					// Uses the small entry's name, which matches tbBigFileName's text, so both
					// entries hold the same directory.
					tbBigDirName.Text = filePath.Replace(tbFileName.Text + TELNETRA_EXT, "");
					tbBigDirName.FontSize = 12;
					tbBigDirName.FontStyle = FontStyles.Italic;
					tbBigDirName.Foreground = Brushes.White;
					tbBigDirName.Margin = new Thickness(0, 0, 0, 10);
					tbBigDirName.TextTrimming = TextTrimming.CharacterEllipsis;

					sp.Children.Add(tbFileName);
					sp.Children.Add(tbDirName);
					bigSp.Children.Add(tbBigFileName);
					bigSp.Children.Add(tbBigDirName);
					spAux.Children.Add(sp);
					spRecent.Children.Add(bigSp);
				}
			}
		}

		/// <summary>
		/// Called only when the Docks host is first created; LoadProjInfo reuses that host for
		/// later projects, so subscribing again would run each handler twice.
		/// </summary>
		private void InitDocks()
		{
			mDocks.DockClosed += new DockClosedEventHandler(Docks_DockClosed);
			mDocks.UpdateStatus += new UpdateStatusHandler(Docks_UpdateStatus);
			mDocks.ChangeRibbon += new ChangeRibbonHandler(Docks_ChangeRibbon);
			mDocks.AddRibbonTab += new AddRibbonTabHandler(Docks_AddRibbonTab);
			mDocks.Modified += new RoutedEventHandler(mDocks_Modified);
		}

		private void mDocks_Modified(object sender, RoutedEventArgs e)
		{//modified doc, save needs an asterisk
			ModifiedProject();
		}

		/// <summary>
		/// Calls that arrive on a thread other than the captured one are re-run through Invoke on
		/// the window's dispatcher. The IsModified guard and the last-character check keep a single
		/// trailing asterisk however many modifications arrive, and SaveProj_Click trims it again.
		/// </summary>
		private void ModifiedProject()
		{
			if (System.Windows.Threading.Dispatcher.CurrentDispatcher != mMyDispatcher)
				this.Dispatcher.Invoke(new Action(() => ModifiedProject()));
			else
			{
				if (!mProjInfo.IsModified)
				{
					mProjInfo.IsModified = true;
					if (Title[Title.Length - 1] != '*')
						Title += "*";
				}
			}
		}

		/// <summary>
		/// Sender must be a TELNETRAUserControl. Tabs are named Name + "rt" and groups Name + "rg";
		/// Ribbon_SelectionChanged strips two characters to recover the control name, so the suffix
		/// length must stay at two.
		/// </summary>
		private void Docks_AddRibbonTab(object sender, EventArgs e)
		{
			TELNETRAUserControl thisUc = sender as TELNETRAUserControl;
			// AddTab controls own a whole tab. The others only attach a group to the tab of the
			// control named in AssociatedCSMSUC, so that tab must already exist. If no tab
			// matches, or the name is empty, the control gets no ribbon buttons.
			if (thisUc.AddTab)
			{
				//add ribbon tab
				System.Windows.Controls.Ribbon.RibbonTab rt = new System.Windows.Controls.Ribbon.RibbonTab();
				rt.Name = thisUc.Name + "rt";
				rt.Header = thisUc.CleanName;
				System.Windows.Controls.Ribbon.RibbonGroup rg = new System.Windows.Controls.Ribbon.RibbonGroup();
				rg.Name = thisUc.Name + "rg";
				rg.Header = thisUc.CleanName;

				foreach (GenericRibbonButtons grb in thisUc.RibbonButtons)
				{
					//create the RibbonButton
					System.Windows.Controls.Ribbon.RibbonButton rb = new System.Windows.Controls.Ribbon.RibbonButton();
					rb.Name = grb.Name;
					rb.LargeImageSource = grb.Image;
					rb.Label = grb.Text;
					rb.Click += new RoutedEventHandler(rb_Click);
					// Linking the generic button to its RibbonButton and subscribing to Collapse
					// lets the control hide or show it later through grb_Collapse; the starting
					// visibility is copied from IsCollapsed just below.
					grb.AssociatedRibbonButton = rb;
					grb.Collapse += new CollapseHandler(grb_Collapse);
					if (grb.IsCollapsed())
						rb.Visibility = Visibility.Collapsed;
					rg.Items.Add(rb);
				}
				rt.Items.Add(rg);
				Ribbon.Items.Add(rt);
			}
			else
			{
				if (!string.IsNullOrEmpty(thisUc.AssociatedCSMSUC))
					foreach (UIElement uie in Ribbon.Items)
					{
						if (uie is System.Windows.Controls.Ribbon.RibbonTab)
						{
							System.Windows.Controls.Ribbon.RibbonTab tempRt = uie as System.Windows.Controls.Ribbon.RibbonTab;
							if (tempRt.Name == thisUc.AssociatedCSMSUC + "rt")
							{
								//add ribbon tab
								System.Windows.Controls.Ribbon.RibbonGroup rg = new System.Windows.Controls.Ribbon.RibbonGroup();
								rg.Name = thisUc.Name + "rg";
								rg.Header = thisUc.CleanName;

								foreach (GenericRibbonButtons grb in thisUc.RibbonButtons)
								{
									//create the RibbonButton
									System.Windows.Controls.Ribbon.RibbonButton rb = new System.Windows.Controls.Ribbon.RibbonButton();
									rb.Name = grb.Name;
									rb.LargeImageSource = grb.Image;
									rb.Label = grb.Text;
									rb.Click += new RoutedEventHandler(rb_Click);
									grb.AssociatedRibbonButton = rb;
									grb.Collapse += new CollapseHandler(grb_Collapse);
									if (grb.IsCollapsed())
										rb.Visibility = Visibility.Collapsed;
									rg.Items.Add(rb);
								}
								tempRt.Items.Add(rg);
							}
						}
					}
			}
		}

		/// <summary>
		/// The second argument is the RibbonButton linked in Docks_AddRibbonTab, and its visibility
		/// follows IsCollapsed both ways.
		/// </summary>
		private void grb_Collapse(object sender, object ribbonButton)
		{
			GenericRibbonButtons grb = sender as GenericRibbonButtons;
			System.Windows.Controls.Ribbon.RibbonButton rb = ribbonButton as System.Windows.Controls.Ribbon.RibbonButton;
			if (grb.IsCollapsed())
				rb.Visibility = Visibility.Collapsed;
			else
				rb.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Buttons are matched by Name across every registered control, so equal names in two
		/// controls both receive the press. The search ends early only after a matching button with
		/// a handler and RouteEvent false has run. Example: if controls A and B both have "btnRun"
		/// and A's has RouteEvent false, only A's handler runs.
		/// </summary>
		void rb_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Controls.Ribbon.RibbonButton rb = e.OriginalSource as System.Windows.Controls.Ribbon.RibbonButton;
			foreach (TELNETRAUserControl user in registeredUc.UserControls)
			{
				if (user.RibbonButtons != null)
				{
					foreach (GenericRibbonButtons grb in user.RibbonButtons)
					{
						if (grb.Name == rb.Name)
						{
							if (grb.ButtonPress != null)
							{
								grb.ButtonPress(grb, e);							
								if (!grb.RouteEvent)
								{
									return;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// When a control's dock closes, a reopen button is added to the navigation tab in a group
		/// named Name + "ClsGroup". Later closes make that group visible again instead of adding a
		/// second one. The Output dock instead reveals OutputPaneClsGroup. e.OriginalSource must be
		/// a CustomDockableContent, or reading its Content throws.
		/// </summary>
		private void Docks_DockClosed(object sender, RoutedEventArgs e)
		{
			CustomDockableContent cdc = e.OriginalSource as CustomDockableContent;
			TELNETRAUserControl user = cdc.Content as TELNETRAUserControl;
			bool clsGroupExists = false;
			if (user != null)
			{
				foreach (UIElement uiElement in rtNavigation.Items)
				{
					if (uiElement is System.Windows.Controls.Ribbon.RibbonGroup)
					{
						System.Windows.Controls.Ribbon.RibbonGroup uiRg = uiElement as System.Windows.Controls.Ribbon.RibbonGroup;
						if (uiRg.Name == user.Name + "ClsGroup")
						{
							uiRg.Visibility = Visibility.Visible;
							clsGroupExists = true;
							break;
						}
					}
				}
				if (!clsGroupExists)
				{
					System.Windows.Controls.Ribbon.RibbonButton rb = new System.Windows.Controls.Ribbon.RibbonButton();
					rb.Name = user.ClosedRibbonButton.Name;
					rb.Click += new RoutedEventHandler(clsButton_Click);
					rb.LargeImageSource = user.ClosedRibbonButton.Image;
					rb.Label = user.ClosedRibbonButton.Text;
					System.Windows.Controls.Ribbon.RibbonGroup rg = new System.Windows.Controls.Ribbon.RibbonGroup();
					rg.Name = user.Name + "ClsGroup";
					rg.Items.Add(rb);
					rtNavigation.Items.Add(rg);
				}
			}
			if (cdc.Name == "Output")
			{//output window is special and is dynamically added and removed
				foreach (UIElement uiElement in rtNavigation.Items)
				{
					if (uiElement is System.Windows.Controls.Ribbon.RibbonGroup)
					{
						System.Windows.Controls.Ribbon.RibbonGroup uiRg = uiElement as System.Windows.Controls.Ribbon.RibbonGroup;
						if (uiRg.Name == "OutputPaneClsGroup")
							uiRg.Visibility = Visibility.Visible;
					}
				}
			}
		}

		/// <summary>
		/// Every registered control with a close-button handler receives the click, but only a dock
		/// whose control owns a closed button with the clicked name is shown again. The button's
		/// group is then collapsed, undoing what Docks_DockClosed made visible.
		/// </summary>
		private void clsButton_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Controls.Ribbon.RibbonButton rb = e.OriginalSource as System.Windows.Controls.Ribbon.RibbonButton;
			System.Windows.Controls.Ribbon.RibbonGroup parentRg = rb.Parent as System.Windows.Controls.Ribbon.RibbonGroup;
			foreach (TELNETRAUserControl user in registeredUc.UserControls)
			{
				if (user.ClosedRibbonButton != null)
				{
					if (user.ClosedRibbonButton.ButtonPress != null)
					{
						user.ClosedRibbonButton.ButtonPress(sender, e);
						foreach (DockableContent dc in mDocks.dockManager.DockableContents)
						{
							CustomDockableContent cdc = dc as CustomDockableContent;
							if (cdc.Content == user && rb.Name == user.ClosedRibbonButton.Name)
							{
								cdc.Show();
							}
						}
					}
				}
			}
			parentRg.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Sender must be a ZENDELIA RibbonTab; null throws here and any other type throws on the
		/// cast.
		/// </summary>
		private void Docks_ChangeRibbon(object sender, EventArgs e)
		{
			if (sender == null)
				throw new Exception("Change Ribbon not called Correctly");
			TELNETRA.ZENDELIA.Model.RibbonTab selectedRT = (TELNETRA.ZENDELIA.Model.RibbonTab)sender;
		}

		/// <summary>
		/// sender is an object array holding a boxed double percentage and a message string; the
		/// unbox needs an exact double, so a boxed int throws. Example: {45.0, "Parsing"} shows
		/// "Parsing..." with the bar at 45 and the stop button visible, and {100.0, "Stopped"}
		/// hides all three and restores the arrow cursor.
		/// </summary>
		private void Docks_UpdateStatus(object sender, EventArgs e)
		{
			if (sender == null)
				throw new Exception("Update Status not called correctly");
			object[] updateObject = sender as object[];
			double val = (double)updateObject[0];
			string message = updateObject[1] as string;
			this.tblockStatus.Text = message + "...";
			// reset the control generics
			this.tblockStatus.Visibility = Visibility.Visible;
			this.progressBar.Visibility = Visibility.Visible;
			this.btnStop.Visibility = Visibility.Visible;
			this.progressBar.Value = val;//update status
			if (this.progressBar.Value == 100)
			{
				//clear out the status bar
				this.tblockStatus.Visibility = Visibility.Hidden;
				this.progressBar.Visibility = Visibility.Hidden;
				this.btnStop.Visibility = Visibility.Hidden;

				if (message == "Stopped")
				{
					this.Cursor = Cursors.Arrow;
					mCursorWait = false;
				}
			}
		}

		/// <summary>
		/// Opens help through the shell. A Win32Exception goes straight to the message box, while
		/// any other failure first tries a named browser executable before showing the same
		/// message.
		/// </summary>
		private void toolBarHelp_Click(object sender, RoutedEventArgs e)
		{
			String URL = "http://www.telrora.com/index.php?page=help";
			try
			{
				System.Diagnostics.Process.Start(new ProcessStartInfo(URL) { UseShellExecute = true });
			}
			catch (Exception ex)
			{
				// The string comparison matches only that exact type name, not derived exception
				// types.
				if (ex.GetType().ToString() != "System.ComponentModel.Win32Exception")
				{
					try
					{
						ProcessStartInfo psi = new ProcessStartInfo("IExplore.exe", URL);
						System.Diagnostics.Process.Start(psi);
					}
					catch
					{
						MessageBox.Show("\tCannot Open Default Browser.\r\nPlease visit telrora.com and select the Help tab to view help.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
				else
					MessageBox.Show("\tCannot Open Default Browser.\r\nPlease visit telrora.com and select the Help tab to view help.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void toolBarAbout_Click(object sender, RoutedEventArgs e)
		{
			About ab = new About();
			ab.ShowDialog();
		}

		/// <summary>
		/// Yes saves before closing, Cancel keeps the window open and No closes without saving; in
		/// each case the shared ControlParser's Stopped flag is set.
		/// </summary>
		private void RibbonWindow_Closing(object sender, CancelEventArgs e)
		{
			if (mProjInfo.IsModified)
			{
				MessageBoxResult result = MessageBox.Show("The project has been modified since last saved.\r\nDo you wish to save the file?", "Unsaved Changes", MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
				if (result == MessageBoxResult.Yes)
				{
					SaveProj_Click(sender, new RoutedEventArgs());
				}
				else if (result == MessageBoxResult.Cancel)
				{
					e.Cancel = true;
				}
			}
			mControlParser.Stopped = true;
		}

		/// <summary>
		/// Sets the same ControlParser flag that RibbonWindow_Closing sets.
		/// </summary>
		private void btnStop_Click(object sender, RoutedEventArgs e)
		{
			mControlParser.Stopped = true;
		}

		private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
		{
			if (mCursorWait)
				this.Cursor = Cursors.Arrow;
		}

		private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
		{
			if (mCursorWait)
				this.Cursor = Cursors.Wait;
		}

		/// <summary>
		/// Scans every DLL under the Addons folder beside the entry assembly, including subfolders,
		/// and creates each type that implements AddIn. The resulting controls are registered
		/// between BeginInit and EndInit on the Docks host. Docks are then added until every
		/// control that is not buttons-only has one, visible contents are shown, and the Output
		/// reopen group appears when Output is not open.
		/// </summary>
		private void LoadDocks()
		{
			mDocks.BeginInit();
			List<TELNETRAUserControl> loaded = new List<TELNETRAUserControl>();
			string myDir = Assembly.GetEntryAssembly().Location;
			myDir = myDir.Replace(Path.GetFileName(myDir), "");
			myDir += @"\Addons";//passed in from shell
			string[] dlls = Directory.GetFiles(myDir, "*.dll", SearchOption.AllDirectories);

			foreach (string dll in dlls)
			{
				// Removing the handler before adding it keeps exactly one subscription, even
				// though this runs once per DLL.
				AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= CurrentDomain_ReflectionOnlyAssemblyResolve;
				AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(CurrentDomain_ReflectionOnlyAssemblyResolve);
				Assembly addin = Assembly.LoadFile(Path.GetFullPath(dll));
				foreach (Type type in addin.GetTypes())
				{
					Type[] inter = type.GetInterfaces();
					if (inter.Contains(typeof(AddIn)))
					{//I can't seem to iterate through the interfaces, but .Contains seems to work
						// Construction failures and types that are not TELNETRAUserControl end in the
						// empty catch, so one failing add-in does not stop the rest.
						try
						{
							TELNETRAUserControl user = Activator.CreateInstance(type) as TELNETRAUserControl;
							user.Owner = this;//used to communicate back to shell, if necessary
							loaded.Add(user);
						}
						catch { }
					}
				}
			}
			// Controls that make their own ribbon tab are registered first, so that a control
			// joining another's tab (AssociatedCSMSUC) finds it when its dock is added.
			foreach (TELNETRAUserControl user in loaded.OrderBy(c => !c.AddTab))
			{
				registeredUc.UserControls.Add(user);
				// Lets a control ask the Docks host to swap what it displays.
				user.SwapDisplay += new SwapDisplays(mDocks.registeredUc_SwapDisplay);
			}
			mDocks.EndInit();
			// Each pass adds at most one missing dock; buttons-only controls never get a dock, so
			// they are not counted.
			int i = registeredUc.UserControls.Count(c => !c.ButtonsOnly);
			// Each pass adds the first dockable control that has no content named Name + "dc",
			// then rescans from the start. Example: with 3 dockable controls, the loop stops once
			// there are 4 contents.
			while (mDocks.dockManager.DockableContents.Count - 1 < i)
			{//The number of dockable controls does not match the count of the controls
				foreach (TELNETRAUserControl c in registeredUc.UserControls)
				{
					if (c.ButtonsOnly)
					{//this is a buttons only control and should not be in the docks
					}
					else
					{
						bool found = false;
						foreach (CustomDockableContent cdc in mDocks.dockManager.DockableContents)
						{
							if (cdc.Name == c.Name + "dc")
							{
								found = true;
								break;
							}
						}
						if (!found)
						{
							mDocks.AddControl(c);
							break;
						}
					}
				}
			}
			//show dockable contents
			bool outputOpen = false;
			foreach (CustomDockableContent dc in mDocks.dockManager.DockableContents)
			{
				// Non-hidden contents are shown and laid out; Output counts as open only when it
				// is not hidden.
				if (dc.State != DockableContentState.Hidden)
				{
					dc.Show();
				}
				if (dc.Name == "Output" && dc.State != DockableContentState.Hidden)
				{
					outputOpen = true;
				}
				dc.UpdateLayout();
			}
			if (!outputOpen)
			{
				//The OutputPane visibility is collapsed onLoad
				this.OutputPaneClsGroup.Visibility = Visibility.Visible;
			}
			// Grows the window by one pixel in each direction every time a project loads.
			this.Width += 1;
			this.Height += 1;
		}

		/// <summary>
		/// Resolves dependencies requested in the reflection-only context by loading them by name.
		/// </summary>
		private Assembly CurrentDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
		{
			return Assembly.ReflectionOnlyLoad(args.Name);
		}

		/// <summary>
		/// The new project path sits in a Projects folder beside the executable and may not exist
		/// yet; LoadProjInfo decrypts only when the file is present.
		/// </summary>
		private void NewProj_Click(object sender, RoutedEventArgs e)
		{
			NewProjectDialog ned = new NewProjectDialog();
			ned.Owner = this;
			ned.ShowDialog();
			if (ned.ProjectName != null && ned.ProjectName.Length > 0)
			{
				string findControls = Assembly.GetEntryAssembly().Location;
				findControls = findControls.Replace(Path.GetFileName(findControls), "");
				// Example: "C:\App\" + "Projects\" + "Alpha" + ".telnetra".
				findControls = findControls + @"Projects\" + ned.ProjectName + TELNETRA_EXT;
				LoadProjInfo(findControls);
			}
		}

		/// <summary>
		/// The dialog's ProjectName is passed on as a full file path.
		/// </summary>
		private void ExistingProj_Click(object sender, RoutedEventArgs e)
		{
			ExistingProjectDialog eid = new ExistingProjectDialog();
			eid.Owner = this;
			eid.ShowDialog();
			if (eid.ProjectName != null && eid.ProjectName.Length > 0)
			{
				LoadProjInfo(eid.ProjectName);
			}
		}

		/// <summary>
		/// Reopening the path that is already open does nothing. Otherwise unsaved changes are
		/// offered for saving, IsModified is cleared whatever the answer, and the file is decrypted
		/// if present and validated by LoadProjectInfo. The Docks host is created on the first
		/// success and reset on later ones, and the recent list is refreshed. Controls get
		/// ProjectLoad while the file is still decrypted and AfterProjectLoad after EncryptFile.
		/// </summary>
		private void LoadProjInfo(string path)
		{
			blogs.Visibility = Visibility.Hidden;
			if (mProjInfo.ProjectFullPath != path)
			{
				if (mProjInfo.IsModified)
				{
					if (MessageBox.Show("The project has been modified since last saved.\r\nDo you wish to save the file?", "Unsaved Changes", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
					{
						SaveProj_Click(this, new RoutedEventArgs());
					}
					mProjInfo.IsModified = false;
				}
				mProjInfo.ProjectName = Path.GetFileName(path);
				mProjInfo.ProjectFullPath = path;
				if (File.Exists(mProjInfo.ProjectFullPath))
				{
					mProjInfo.DecryptFile(mProjInfo.ProjectFullPath);
				}
				if (!mProjInfo.LoadProjectInfo(mProjInfo.ProjectFullPath))
					MessageBox.Show("Invalid File Selected or File is Corrupt.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				else
				{

					if (mDocks == null)
					{
						// Content resolves here to a named panel with Children, not the window's
						// Content property; its existing children are replaced by the Docks host
						// spanning two columns.
						Content.SetValue(Grid.ColumnSpanProperty, 2);
						Content.Children.Clear();
						mDocks = new Docks();
						mDocks.ProjInfo = mProjInfo;
						Content.Children.Add(mDocks);
						mDocks.LoadDockPositions();//loads the left position, right position, etc.
						InitDocks();
						LoadDocks();
					}
					else
					{
						mDocks.ProjInfo = mProjInfo;
						// Registrations and non-navigation tabs are cleared before LoadDocks, so
						// controls and their ribbon tabs are created again without duplicates.
						mDocks.ClearControls();
						registeredUc.Reset();
						registeredUc.UserControls.Clear();
						ClearRibbonTabs();
						mDocks.LoadDockPositions();//loads the left position, right position, etc.
						LoadDocks();
					}
					if (recent == null)
					{
						recent = new RecentProjects();
						recent.LoadRecent();
					}
					recent.InsertUpdateRecent(path);//update recent list
					// The worker thread is joined straight away, so the UI thread waits for the
					// recent list, and ppRecent is open only for that span.
					mRecentThread = new Thread(new ThreadStart(GetRecentThread));
					this.ppRecent.IsOpen = true;
					mRecentThread.Start();
					mRecentThread.Join();
					this.ppRecent.IsOpen = false;
					ShowRecentProjs(mRecentProjects);
					Title = mDefaultTitle + " - Project: " + mProjInfo.ProjectName;
					foreach (TELNETRAUserControl user in registeredUc.UserControls)
					{
						if (user.ProjectLoad != null)
							user.ProjectLoad(mProjInfo, new RoutedEventArgs());
					}
					mProjInfo.EncryptFile(mProjInfo.ProjectFullPath);
					foreach (TELNETRAUserControl user in registeredUc.UserControls)
					{
						if (user.AfterProjectLoad != null)
						{
							user.AfterProjectLoad(mProjInfo, new RoutedEventArgs());
						}
					}
				}
			}
		}

		/// <summary>
		/// Only the tab named rtNavigation survives, and items that are not tabs are left alone.
		/// Removing an item shifts later items down, so i is decremented to check the same index
		/// again. Example: with [rtNavigation, A, B], removing A at index 1 moves B to index 1,
		/// which the next pass checks.
		/// </summary>
		private void ClearRibbonTabs()
		{
			for (int i = 0; i < Ribbon.Items.Count; i++)
			{
				if (Ribbon.Items[i] is System.Windows.Controls.Ribbon.RibbonTab)
				{
					System.Windows.Controls.Ribbon.RibbonTab rt = Ribbon.Items[i] as System.Windows.Controls.Ribbon.RibbonTab;
					if (rt.Name != "rtNavigation")//keep this one
					{
						Ribbon.Items.Remove(rt);
						i--;
					}
				}
			}
		}

		private void spRecent_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			StackPanel sp = sender as StackPanel;
			sp.Background = Brushes.LightGray;
		}

		private void spRecent_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			StackPanel sp = sender as StackPanel;
			sp.Background = Brushes.Transparent;
		}

		/// <summary>
		/// The larger entries use blue hover colours, and leaving sets SteelBlue rather than the
		/// background the entry started with.
		/// </summary>
		private void spBigRecent_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			StackPanel sp = sender as StackPanel;
			sp.Background = Brushes.CornflowerBlue;
		}

		private void spBigRecent_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			StackPanel sp = sender as StackPanel;
			sp.Background = Brushes.SteelBlue;
		}

		/// <summary>
		/// Serves both the small and the large entries, since each holds the name as child 0 and
		/// the directory as child 1.
		/// </summary>
		private void spRecent_MouseDown(object sender, MouseButtonEventArgs e)
		{
			StackPanel sp = sender as StackPanel;
			TextBlock tbFile = sp.Children[0] as TextBlock;
			TextBlock tbDir = sp.Children[1] as TextBlock;
			// Example: "C:\P\" + "Alpha" + ".telnetra" rebuilds the path shown in the entry.
			LoadProjInfo(tbDir.Text + tbFile.Text + TELNETRA_EXT);
		}

		private void SaveProj_Click(object sender, RoutedEventArgs e)
		{
			// Each control writes its state into the decrypted file through SaveFired before
			// ProjectInfo.Save runs. With no project open there is nothing to save.
			if (!File.Exists(mProjInfo.ProjectFullPath))
				return;
			mProjInfo.DecryptFile(mProjInfo.ProjectFullPath);
			foreach (TELNETRAUserControl user in registeredUc.UserControls)
			{
				if (user.SaveFired != null)
				{
					user.SaveFired(mProjInfo, e);
				}
			}
			XmlDocument proj = new XmlDocument();
			proj.XmlResolver = null;
			proj.Load(mProjInfo.ProjectFullPath);
			mProjInfo.IsModified = false;
			// TrimEnd removes every trailing asterisk, and IsModified is cleared before
			// ProjectInfo.Save writes the file.
			Title = Title.TrimEnd('*');
			mProjInfo.Save();
		}

		/// <summary>
		/// An empty file name from a cancelled dialog, or no open project, skips everything. Otherwise the current file
		/// is copied over the target, the project switches to the copy, and the save goes into it.
		/// </summary>
		private void SaveAsProj_Click(object sender, RoutedEventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "TELNETRA Files (.telnetra)|*.telnetra|All Files (*.*)|*.*";
			sfd.FileName = "";
			sfd.ShowDialog();
			if (sfd.FileName.Length > 0 && File.Exists(mProjInfo.ProjectFullPath))
			{
				// The recent list gets the new path and is reloaded before the copy, then reloaded
				// again after the controls have saved.
				recent.InsertUpdateRecent(sfd.FileName);
				mRecentThread = new Thread(new ThreadStart(GetRecentThread));
				this.ppRecent.IsOpen = true;
				mRecentThread.Start();
				mRecentThread.Join();
				this.ppRecent.IsOpen = false;
				ShowRecentProjs(mRecentProjects);
				// Saving onto the open file is an ordinary save: nothing is deleted or copied.
				if (!string.Equals(Path.GetFullPath(sfd.FileName), Path.GetFullPath(mProjInfo.ProjectFullPath), StringComparison.OrdinalIgnoreCase))
				{
					if (File.Exists(sfd.FileName))
					{
						File.Delete(sfd.FileName);
					}
					// The copy is taken from the file as it is on disk, so the original keeps its
					// last saved contents and only the copy receives the controls' SaveFired
					// writes.
					File.Copy(mProjInfo.ProjectFullPath, sfd.FileName);
				}
				mProjInfo.ProjectName = Path.GetFileName(sfd.FileName);
				mProjInfo.ProjectFullPath = sfd.FileName;
				mProjInfo.DecryptFile(mProjInfo.ProjectFullPath);
				foreach (TELNETRAUserControl user in registeredUc.UserControls)
				{
					if (user.SaveFired != null)
					{
						user.SaveFired(mProjInfo, e);
					}
				}
				mProjInfo.IsModified = false;
				Title = mDefaultTitle + " - Project: " + mProjInfo.ProjectName;
				mRecentThread = new Thread(new ThreadStart(GetRecentThread));
				this.ppRecent.IsOpen = true;
				mRecentThread.Start();
				mRecentThread.Join();
				this.ppRecent.IsOpen = false;
				ShowRecentProjs(mRecentProjects);
				mProjInfo.Save();
			}
		}

		#endregion Utilization Functions

		/// <summary>
		/// Tab names are a control Name plus "rt", so dropping the last two characters gives the
		/// control name passed to SelectDock. Example: "Chartrt" gives "Chart", and the navigation
		/// tab "rtNavigation" gives "rtNavigati". The foreach casts every ribbon item to RibbonTab,
		/// so every item must be a tab.
		/// </summary>
		private void Ribbon_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			System.Windows.Controls.Ribbon.Ribbon rb = sender as System.Windows.Controls.Ribbon.Ribbon;
			foreach (System.Windows.Controls.Ribbon.RibbonTab rt in rb.Items)
			{
				if (rt.IsSelected)
				{
					string userCtl = rt.Name.Substring(0, rt.Name.Length - 2);
					if (mDocks != null)
					{//Not first Run
						mDocks.SelectDock(userCtl, null);
					}
				}
			}
		}

		/// <summary>
		/// Either Ctrl key together with S saves, and the KeyEventArgs is passed on as the
		/// RoutedEventArgs handed to SaveFired.
		/// </summary>
		private void RibbonWindow_PreviewKeyDown_1(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.S && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				SaveProj_Click(sender, e);
			}
		}

		/// <summary>
		/// A start file set in the application properties is opened first, and any load exception
		/// is shown as a message. The recent list is loaded in every case, which also sets the
		/// recent field that SaveAsProj_Click uses.
		/// </summary>
		private void RibbonWindow_Loaded_1(object sender, RoutedEventArgs e)
		{
			if (System.Windows.Application.Current.Properties["StartFile"] != null)
			{
				string filename = System.Windows.Application.Current.Properties["StartFile"].ToString();
				try
				{
					LoadProjInfo(filename);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
				}
			}
			mRecentThread = new Thread(new ThreadStart(GetRecentThread));
			this.ppRecent.IsOpen = true;
			mRecentThread.Start();
			mRecentThread.Join();
			this.ppRecent.IsOpen = false;
			ShowRecentProjs(mRecentProjects);
		}

		/// <summary>
		/// Needs a loaded project, because mDocks is dereferenced. An existing Output content that
		/// is docked becomes a floating window before it is shown. If none exists, the old pane
		/// with OutputPane's name is removed from Top, and a new pane holding a fresh Output
		/// content that wraps lvOutput is added. Either way the group holding btnShowOutput is then
		/// collapsed.
		/// </summary>
		private void ViewOutput_Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Controls.Ribbon.RibbonGroup rg = this.btnShowOutput.Parent as System.Windows.Controls.Ribbon.RibbonGroup;
			bool outputExists = false;
			foreach (DockableContent dc in mDocks.dockManager.DockableContents)
			{
				CustomDockableContent cdc = dc as CustomDockableContent;
				if (cdc.Name == "Output")
				{
					outputExists = true;
					if (cdc.State == DockableContentState.Docked)
					{
						cdc.DockableStyle = DockableStyle.Dockable;
						cdc.ShowAsDocument();
						cdc.ShowAsFloatingWindow(mDocks.dockManager, true);
					}
					cdc.Show();
					break;
				}
			}
			if (!outputExists)
			{//added dynamically
				foreach (UIElement uie in mDocks.Top.Children)
				{//Try to find this 
					if (uie is DockablePane)
					{
						DockablePane dp = uie as DockablePane;
						if (dp.Name == mDocks.OutputPane.Name)
						{
							mDocks.Top.Children.Remove(dp);
							break;
						}
					}
				}
				CustomDockableContent cdc = new CustomDockableContent();
				cdc.DockableStyle = DockableStyle.DockableToBorders;
				cdc.Name = "Output";
				cdc.Title = "Output";
				cdc.Content = mDocks.lvOutput;
				cdc.StateChanged += new RoutedEventHandler(mDocks.dcOutput_StateChanged);//can't remove this
				mDocks.OutputPane.Items.Clear();
				mDocks.OutputPane = new DockablePane();
				mDocks.OutputPane.Name = "OutputPane";
				mDocks.OutputPane.Items.Add(cdc);
				mDocks.Top.Children.Add(mDocks.OutputPane);
				cdc.Show();
			}
			rg.Visibility = Visibility.Collapsed;
		}
	}
}
