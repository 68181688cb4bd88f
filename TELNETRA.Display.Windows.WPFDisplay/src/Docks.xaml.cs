/*
 * Hosts the application's AvalonDock layout: a dock for each registered user control, plus an
 * output list of errors and messages. The constructor subscribes to the RegisteredUC and Events
 * singletons and turns their callbacks into dock placement, cursor changes, status updates and new
 * rows in the output list. The layout is saved as a DockPositions XML tree in
 * Settings\recent.telnetra beside the entry assembly, and LoadDockPositions rebuilds Top's panes
 * from that file. Once a layout has been loaded, mFromSaved makes AddControl put new docks into
 * the restored panes and hide them, so placement depends on whether loading happened first.
 * Callbacks that may arrive on another thread are re-invoked on the dispatcher captured at
 * construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using AvalonDock;
using TELNETRA.ZENDELIA.API.Messaging;
using TELNETRA.Display.Windows.WPFModel;
using TELNETRA.ZENDELIA.Model;
using System.Reflection;

namespace TELNETRA.Display.Windows.WPFDisplay
{
    public partial class Docks : UserControl
    {
        /// <summary>
        /// Messaging singleton; its ParserError events become output rows and its PushStatus events
        /// become progress reports.
        /// </summary>
        private Events mMessagingEvents;
        /// <summary>
        /// Rows shown by lvOutput through its DataContext; ReportErrors appends to it and the two
        /// context-menu handlers remove from it.
        /// </summary>
        private ObservableCollection<Output> mOutput;
        /// <summary>
        /// Registry singleton; each control added to its UserControls collection after construction
        /// gets a dock through AddControl.
        /// </summary>
        public RegisteredUC registeredUc;

        // Create your own delegate and event
        public event DockClosedEventHandler DockClosed;
        /// <summary>
        /// Raised with an object[] { progress, state } as the sender, not with this control.
        /// </summary>
        public event UpdateStatusHandler UpdateStatus;
        public event ChangeRibbonHandler ChangeRibbon;
        public event OutputSelectionChangedHandler OutputSelectionChanged;
        public event OutputStateChangedHandler OutputStateChanged;
        public event ColumnHeaderClickedHandler ColumnHeaderClicked;
        /// <summary>
        /// Raised from AddControl for every control that is not ButtonsOnly, after its dock has
        /// been found or created.
        /// </summary>
        public event AddRibbonTabHandler AddRibbonTab;
        /// <summary>
        /// Raised only when the registry reports a modification of true.
        /// </summary>
        public event RoutedEventHandler Modified;

        /// <summary>
        /// Dispatcher of the constructing thread; handlers compare it with
        /// Dispatcher.CurrentDispatcher to decide whether they must re-invoke themselves on this
        /// control's Dispatcher.
        /// </summary>
        private Dispatcher mMyDispatcher;
        /// <summary>
        /// Set to true by LoadDockPositions once a layout file exists; nothing in this class sets
        /// it back, and AddControl reads it to choose where new docks go.
        /// </summary>
        private bool mFromSaved=false;
        /// <summary>
        /// Must be set before a progress of exactly 100 is reported, because ReportProgress then
        /// reads ProjInfo.ProjectFullPath.
        /// </summary>
        private ProjectInfo projInfo;

        public ProjectInfo ProjInfo
        {
            get { return projInfo; }
            set { projInfo = value; }
        }
        private bool outputAdded = false;

        /// <summary>
        /// Subscribes to every registry and messaging event first, then binds the output list and
        /// captures the dispatcher.
        /// </summary>
        public Docks()
        {
            InitializeComponent();
            registeredUc = RegisteredUC.Instance;
            mMessagingEvents = Events.Instance;
            // Only Add actions after this subscription produce docks; controls already in the
            // collection at this point are not handed to AddControl here.
            registeredUc.UserControls.CollectionChanged += new NotifyCollectionChangedEventHandler(registeredUc_CollectionChanged);
            registeredUc.PythonErrors += new PythonErrorHandler(registeredUc_PythonErrors);
            registeredUc.ReportErrors += new ReportErrorsHandler(registeredUc_ReportErrors);
            registeredUc.ReportProgress += new ReportProgressHandler(registeredUc_ReportProgress);
            registeredUc.ModifiedProject += new ModifiedProjectHandler(registeredUc_ModifiedProject);
            registeredUc.RequestData += new RequestDataHandler(registeredUc_RequestData);
            // ShowDock is wired straight to SelectDock, so the registry supplies the control name
            // and optional caller.
            registeredUc.ShowDock += SelectDock;
            registeredUc.DisplayWaitCursor += new DisplayWaitCursorHandler(registeredUc_DisplayWaitCursor);
            registeredUc.DisplayDefaultCursor += new DisplayDefaultCursorHandler(registeredUc_DisplayDefaultCursor);

            mMessagingEvents.ParserError += mAPI_ParserErrorFromApi;
            mMessagingEvents.PushStatus += mAPI_PushStatus;
            
            
            mOutput = new ObservableCollection<Output>();
            lvOutput.DataContext = mOutput;
            mMyDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Rebuilds Top from the saved file; without the file it returns early and changes nothing,
        /// leaving mFromSaved false.
        /// </summary>
        public void LoadDockPositions()
        {
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the load from fetching external DTDs or entities named in the
            // file.
            doc.XmlResolver = null;

            String filepath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            filepath += "\\Settings\\recent.telnetra";
            if (File.Exists(filepath))
            {
                doc.Load(filepath);
            }
            else
            {
                return;
            }
            // Set as soon as the file loads, even if it turns out to hold no DockPositions
            // element.
            mFromSaved = true;
            // XmlNodeList's indexer returns null when the list is empty, so a file without
            // DockPositions reaches the null check rather than throwing.
            XmlNode rootNode = doc.GetElementsByTagName("DockPositions")[0];
            if (rootNode != null)
            {
                // Existing panes are cleared only when a layout is about to replace them.
                Top.Children.Clear();
                // The top of this stack is the object new elements attach to; an empty stack means
                // they go straight into Top.
                Stack<Object> currentParent = new Stack<Object>();
                IterateNodeChildren(doc, currentParent, rootNode);
            }
        }

        /// <summary>
        /// Recursively walks the children of node and creates a ResizingPanel,
        /// CustomDockableContent or DockablePane for each element of that name, attaching it to the
        /// object on top of currentParent, or to Top when the stack is empty; elements with any
        /// other name are skipped along with their whole subtree.
        /// </summary>
        public void IterateNodeChildren(XmlDocument doc, Stack<Object> currentParent, XmlNode node)
        {
            if (node.HasChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Name == "ResizingPanel")
                    {
                        ResizingPanel rsp = new ResizingPanel();
                        if (currentParent != null && currentParent.Count > 0)
                        {
                            // Under a content element the new panel replaces that content's
                            // Content, and the Content attribute, if present, becomes the panel's
                            // Name.
                            if (currentParent.Peek() is CustomDockableContent)
                            {
                                CustomDockableContent temp = currentParent.Peek() as CustomDockableContent;
                                if (childNode.Attributes["Content"] != null)
                                {
                                    rsp.Name = childNode.Attributes["Content"].Value;
                                }

                                temp.Content = rsp;
                            }
                            else if (currentParent.Peek() is ResizingPanel)
                            {
                                ResizingPanel temp = currentParent.Peek() as ResizingPanel;
                                temp.Children.Add(rsp);
                            }
                            else if (currentParent.Peek() is DockablePane)
                            {
                                DockablePane temp = currentParent.Peek() as DockablePane;
                                temp.Items.Add(rsp);
                            } 
                        }
                        else
                        {
                            Top.Children.Add(rsp);
                        }
                            
                        XmlAttribute tempAtt;
                        tempAtt = null;

                        if ((tempAtt = childNode.Attributes["Orientation"]) != null)
                        {
                            // Enum.Parse called through the Orientation type; a value that names
                            // no Orientation member throws.
                            rsp.Orientation = (Orientation)(Orientation.Parse(typeof(Orientation),tempAtt.Value));
                        }
                        
                        // A Name attribute overrides any name taken from Content above.
                        if ((tempAtt = childNode.Attributes["Name"]) != null)
                        {
                            rsp.Name = tempAtt.Value;
                        }

                        // Push and pop bracket the recursion so this panel's child elements attach
                        // to it and later siblings attach to the previous parent again.
                        currentParent.Push(rsp);
                        IterateNodeChildren(doc, currentParent, childNode);
                        currentParent.Pop();
                    }
                    else if (childNode.Name == "DockableContent")
                    {
                        
                        CustomDockableContent cdc = new CustomDockableContent();
                        // Starts with a restricted style; the State switch below may replace it.
                        cdc.DockableStyle =  DockableStyle.All & ~DockableStyle.AutoHide & ~DockableStyle.FloatingOnly & ~DockableStyle.Document;
                        // The Content attribute becomes the Title under any of the three parent
                        // types, but not when the dock is added directly to Top.
                        if (currentParent != null && currentParent.Count > 0)
                        {
                            if (currentParent.Peek() is CustomDockableContent)
                            {
                                CustomDockableContent temp = currentParent.Peek() as CustomDockableContent;
                                if (childNode.Attributes["Content"] != null)
                                {
                                    cdc.Title = childNode.Attributes["Content"].Value;
                                }

                                temp.Content = cdc;
                            }
                            else if (currentParent.Peek() is ResizingPanel)
                            {
                                ResizingPanel temp = currentParent.Peek() as ResizingPanel;
                                if (childNode.Attributes["Content"] != null)
                                {
                                    cdc.Title = childNode.Attributes["Content"].Value;
                                }

                                temp.Children.Add(cdc);
                            }
                            else if (currentParent.Peek() is DockablePane)
                            {
                                DockablePane temp = currentParent.Peek() as DockablePane;
                                if (childNode.Attributes["Content"] != null)
                                {
                                    cdc.Title = childNode.Attributes["Content"].Value;
                                }

                                temp.Items.Add(cdc);
                            }
                        }
                        else
                        {
                            Top.Children.Add(cdc);
                        }
                        // The State attribute must be present and must name a DockableContentState
                        // member; otherwise this line throws.
                        switch (((DockableContentState)DockableContentState.Parse(typeof(DockableContentState), childNode.Attributes["State"].Value)))
                        {
                            // Floating is removed from the style before the dock is toggled into
                            // auto-hide.
                            case DockableContentState.AutoHidden:
                                cdc.DockableStyle = DockableStyle.All & ~DockableStyle.Floating;
                                cdc.ToggleAutoHide();
                                break;

                            case DockableContentState.Docked:
                                cdc.DockableStyle = DockableStyle.All;
                                break;

                            // FloatingOnly and None keep the restricted style set at creation.
                            case DockableContentState.FloatingOnly:
                                break;

                            // Document and Floating each set a matching style before they change
                            // how the dock is shown.
                            case DockableContentState.Document:
                                cdc.DockableStyle = DockableStyle.Document;
                                cdc.ShowAsDocument();
                                break;

                            case DockableContentState.Floating:
                                cdc.DockableStyle = DockableStyle.Window;
                                cdc.ShowAsFloatingWindow(true);
                                break;

                            case DockableContentState.Hidden:
                                cdc.DockableStyle = DockableStyle.All & ~DockableStyle.Floating;
                                cdc.Hide();
                                break;

                            case DockableContentState.None:
                                break;
                        }

                        XmlAttribute tempAtt;
                        tempAtt = null;
                        // A missing Width or Height leaves 0. Save writes these with ToString, and
                        // double.Parse reads them back in the same current culture.
                        double width = 0;
                        double height = 0;

                        if ((tempAtt = childNode.Attributes["Width"]) != null)
                        {
                            width = double.Parse(tempAtt.Value);
                        }

                        if ((tempAtt = childNode.Attributes["Height"]) != null)
                        {
                            height = double.Parse(tempAtt.Value);
                        }
                        // The dock whose Content is "Output" receives the lvOutput list and
                        // dcOutput_StateChanged, so its state changes do not re-save the layout;
                        // other docks stay empty until AddControl matches their Title to a
                        // control's CleanName.
                        if ((tempAtt = childNode.Attributes["Content"]) != null && tempAtt.Value == "Output")
                        {
                            cdc.Content = lvOutput;
                            cdc.Name = tempAtt.Value;
                            cdc.StateChanged += new RoutedEventHandler(dcOutput_StateChanged);
                        }

                        
                        // The saved size is applied as the floating window size, whatever the
                        // dock's current state is.
                        cdc.FloatingWindowSize = new Size(width, height);

                        // The content itself is not pushed, so nested elements attach to the
                        // enclosing panel or pane, not to this dock.
                        IterateNodeChildren(doc, currentParent, childNode);
                    }
                    else if (childNode.Name == "DockablePane")
                    {
                        // Panes attach like panels, except that under a content element the
                        // Content attribute becomes the pane's Name.
                        DockablePane dp = new DockablePane();
                        if (currentParent != null && currentParent.Count > 0)
                        {
                            if (currentParent.Peek() is CustomDockableContent)
                            {
                                CustomDockableContent temp = currentParent.Peek() as CustomDockableContent;
                                if (childNode.Attributes["Content"] != null)
                                {
                                    dp.Name = childNode.Attributes["Content"].Value;
                                }

                                temp.Content = dp;
                            }
                            else if (currentParent.Peek() is ResizingPanel)
                            {
                                ResizingPanel temp = currentParent.Peek() as ResizingPanel;
                                temp.Children.Add(dp);
                            }
                            else if (currentParent.Peek() is DockablePane)
                            {
                                DockablePane temp = currentParent.Peek() as DockablePane;
                                temp.Items.Add(dp);
                            }
                        }
                        else
                        {
                            Top.Children.Add(dp);
                        }

                        XmlAttribute tempAtt;
                        tempAtt = null;

                        if ((tempAtt = childNode.Attributes["Name"]) != null)
                        {
                            dp.Name = tempAtt.Value;
                        }

                        // Pushed so that DockableContent children below it are added to this
                        // pane's Items.
                        currentParent.Push(dp);
                        IterateNodeChildren(doc, currentParent, childNode);
                        currentParent.Pop();
                    }

                }
            }
        }

        public void RegisterDocks()
        {
        }

        /// <summary>
        /// Writes the layout only when the dock manager holds at least one content and Top has at
        /// least one child of the three handled types; other children are ignored.
        /// </summary>
        public void SaveDockPositions()
        {
            bool itemToBeLoaded = false;
            if (dockManager.DockableContents.Count > 0)
            {
                XmlDocument doc = new XmlDocument();
                XmlNode rootnode = doc.CreateNode(XmlNodeType.Element, "DockPositions", null);
                // Chain object passed through the recursive writers; at the top level, cpn.Node
                // holds the element that a content's ResizingPanel is written under.
                CurrentParentNode cpn = new CurrentParentNode();
                foreach (var item in Top.Children)
                {
                    if (item is CustomDockableContent)
                    {
                        itemToBeLoaded = true;
                        CustomDockableContent tempCDC = item as CustomDockableContent;

                        XmlNode node = doc.CreateNode(XmlNodeType.Element, "DockableContent", null);

                        XmlAttribute nodeAttributeState = doc.CreateAttribute("State");
                        nodeAttributeState.Value = tempCDC.State.ToString();
                        node.Attributes.Append(nodeAttributeState);

                        XmlAttribute nodeAttributeWidth = doc.CreateAttribute("Width");
                        // Top-level docks save their Width and Height properties, whereas docks
                        // inside panes save FloatingWindowSize.
                        nodeAttributeWidth.Value = tempCDC.Width.ToString();
                        node.Attributes.Append(nodeAttributeWidth);

                        XmlAttribute nodeAttributeHeight = doc.CreateAttribute("Height");
                        nodeAttributeHeight.Value = tempCDC.Height.ToString();
                        node.Attributes.Append(nodeAttributeHeight);

                        rootnode.AppendChild(node);
                        // Links a new chain entry back to cpn and records the enclosing node (the
                        // root on first use), then makes this dock's element current.
                        cpn.PreviousNode = new CurrentParentNode { PreviousNode = cpn, Node = cpn.Node == null ? rootnode : cpn.Node };
                        cpn.Node = node;

                        // Only a ResizingPanel inside a top-level dock is written; any other
                        // content of that dock is not saved.
                        if (tempCDC.Content is ResizingPanel)
                        {
                            IterateResizingPanelChildren(tempCDC.Content as ResizingPanel, doc, cpn.Node, cpn);
                        }
                    }
                    else if (item is ResizingPanel)
                    {
                        itemToBeLoaded = true;
                        ResizingPanel tempRP = item as ResizingPanel;

                        // Panels and panes at the top level are written straight under the root
                        // element.
                        IterateResizingPanelChildren(tempRP, doc, rootnode, cpn);
                    }
                    else if (item is DockablePane)
                    {
                        itemToBeLoaded = true;
                        DockablePane tempDP = item as DockablePane;
                        IterateDockablePaneChildren(tempDP, doc, rootnode, cpn);
                    }
                    
                }
                if (itemToBeLoaded)
                {
                    String filepath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    String filepathFolder = filepath + "\\Settings";
                    filepath += "\\Settings\\recent.telnetra";
                    if (!Directory.Exists(filepathFolder))
                    {
                        Directory.CreateDirectory(filepathFolder);
                    }
                    // Any previous file is removed so the saved layout fully replaces it.
                    if(File.Exists(filepath))
                    {
                        File.Delete(filepath);
                    }
                    
                    FileStream fs = File.Create(filepath);
                    // The root is attached to the document only now, after the whole tree has been
                    // built under it.
                    doc.AppendChild(rootnode);
                    if (!Directory.Exists(Directory.GetDirectoryRoot(filepath)))
                    {
                        Directory.CreateDirectory(Directory.GetDirectoryRoot(filepath));
                    }
                    doc.Save(fs);
                    fs.Close();
                    fs = null;
                }
            }
        }

        /// <summary>
        /// Writes a ResizingPanel element with Orientation, Name (empty when null) and IsDocked
        /// under parentNode, then recurses into child panes and panels; other child types are
        /// skipped. The loader reads back only Orientation and Name.
        /// </summary>
        private void IterateResizingPanelChildren(ResizingPanel rp, XmlDocument doc, XmlNode parentNode, CurrentParentNode cpn)
        {
            XmlNode node = doc.CreateNode(XmlNodeType.Element, "ResizingPanel", null);
            // Elements in this method are appended to parentNode and node; cpn is updated
            // alongside but is not used here to decide where an element goes.
            cpn.PreviousNode = new CurrentParentNode { PreviousNode = cpn, Node = cpn.Node == null ? parentNode : cpn.Node };
            cpn.Node = node;

            XmlAttribute nodeAttributeOrientation = doc.CreateAttribute("Orientation");
            nodeAttributeOrientation.Value = rp.Orientation.ToString();
            node.Attributes.Append(nodeAttributeOrientation);

            XmlAttribute nodeAttributeName = doc.CreateAttribute("Name");
            nodeAttributeName.Value = rp.Name == null ? "" : rp.Name;
            node.Attributes.Append(nodeAttributeName);

            XmlAttribute nodeAttributeIsDocked = doc.CreateAttribute("IsDocked");
            nodeAttributeIsDocked.Value = rp.IsDocked.ToString();
            node.Attributes.Append(nodeAttributeIsDocked);

            parentNode.AppendChild(node);
            foreach (UIElement childResizingPanel in rp.Children)
            {
                if (childResizingPanel is DockablePane)
                {
                    IterateDockablePaneChildren(childResizingPanel as DockablePane, doc, node, cpn);
                    // After each child returns, the current node is restored from the chain entry
                    // that the child recorded.
                    cpn.Node = cpn.PreviousNode.Node;
                }
                else if (childResizingPanel is ResizingPanel)
                {
                    IterateResizingPanelChildren(childResizingPanel as ResizingPanel, doc, node, cpn);
                    cpn.Node = cpn.PreviousNode.Node;
                }
            }
        }

        /// <summary>
        /// Writes a DockablePane element and then a DockableContent element for every content in
        /// the dock manager whose parent is a pane with this pane's non-empty name. Two panes
        /// sharing a name both list the same docks, and unnamed panes list none.
        /// </summary>
        private void IterateDockablePaneChildren(DockablePane dp, XmlDocument doc, XmlNode parentNode, CurrentParentNode cpn)
        {
            XmlNode node = doc.CreateNode(XmlNodeType.Element, "DockablePane", null);
            cpn.PreviousNode = new CurrentParentNode { PreviousNode = cpn, Node = cpn.Node == null ? parentNode : cpn.Node };
            cpn.Node = node;

            XmlAttribute nodeAttributeName = doc.CreateAttribute("Name");
            nodeAttributeName.Value = dp.Name == null ? "" : dp.Name;
            node.Attributes.Append(nodeAttributeName);

            parentNode.AppendChild(node);

            // Every entry in DockableContents is cast to CustomDockableContent by the foreach, so
            // any other content type throws here.
            foreach (CustomDockableContent childDockableContent in dockManager.DockableContents)
            {
                if (dp.Name.Length > 0 && childDockableContent.Parent is DockablePane && (childDockableContent.Parent as DockablePane).Name == dp.Name)
                {
                    // The Output dock also records a Title attribute, and its Content is fixed to
                    // "Output" so the loader reattaches lvOutput to it.
                    if ((childDockableContent as CustomDockableContent).Title == "Output" && outputAdded == false)
                    {
                        XmlNode nodeDC = doc.CreateNode(XmlNodeType.Element, "DockableContent", null);

                        XmlAttribute nodeAttributeState = doc.CreateAttribute("State");
                        nodeAttributeState.Value = childDockableContent.State.ToString();
                        nodeDC.Attributes.Append(nodeAttributeState);

                        XmlAttribute nodeAttributeContent = doc.CreateAttribute("Content");
                        nodeAttributeContent.Value = "Output";
                        nodeDC.Attributes.Append(nodeAttributeContent);

                        XmlAttribute nodeAttributeTitle = doc.CreateAttribute("Title");
                        nodeAttributeTitle.Value = childDockableContent.Title;
                        nodeDC.Attributes.Append(nodeAttributeTitle);

                        XmlAttribute nodeAttributeWidth = doc.CreateAttribute("Width");
                        // FloatingWindowSize is saved, which the loader puts back through
                        // FloatingWindowSize.
                        nodeAttributeWidth.Value = childDockableContent.FloatingWindowSize.Width.ToString();
                        nodeDC.Attributes.Append(nodeAttributeWidth);

                        XmlAttribute nodeAttributeHeight = doc.CreateAttribute("Height");
                        nodeAttributeHeight.Value = childDockableContent.FloatingWindowSize.Height.ToString();
                        nodeDC.Attributes.Append(nodeAttributeHeight);

                        node.AppendChild(nodeDC);
                    }
                    else
                    {
                        XmlNode nodeDC = doc.CreateNode(XmlNodeType.Element, "DockableContent", null);

                        XmlAttribute nodeAttributeState = doc.CreateAttribute("State");
                        nodeAttributeState.Value = childDockableContent.State.ToString();
                        nodeDC.Attributes.Append(nodeAttributeState);

                        XmlAttribute nodeAttributeContent = doc.CreateAttribute("Content");
                        // Content holds the Title, which AddControl later matches against a
                        // control's CleanName to reuse this dock.
                        nodeAttributeContent.Value = (childDockableContent as CustomDockableContent).Title;
                        nodeDC.Attributes.Append(nodeAttributeContent);

                        XmlAttribute nodeAttributeWidth = doc.CreateAttribute("Width");
                        nodeAttributeWidth.Value = childDockableContent.FloatingWindowSize.Width.ToString();
                        nodeDC.Attributes.Append(nodeAttributeWidth);

                        XmlAttribute nodeAttributeHeight = doc.CreateAttribute("Height");
                        nodeAttributeHeight.Value = childDockableContent.FloatingWindowSize.Height.ToString();
                        nodeDC.Attributes.Append(nodeAttributeHeight);

                        node.AppendChild(nodeDC);
                    }
                }
            }
        }

        /// <summary>
        /// Exchanges items between the caller and every other registered control named
        /// NameToRecieve. Nothing happens when the caller's ItemsToPass is null or the target has
        /// no RequestData handler, and several controls with that name each get the full exchange.
        /// </summary>
        public void registeredUc_RequestData(TELNETRAUserControl caller, string NameToRecieve)
        {
            foreach (TELNETRAUserControl uc in registeredUc.UserControls)
            {
                if (uc != caller && uc.Name == NameToRecieve && caller.ItemsToPass != null)
                {
                    if (uc.RequestData != null)
                    {
                        // The target is asked to handle the request first, so its ItemsToPass is
                        // current when read. Then the caller, if it listens, receives the target's
                        // items. Last, the target receives the caller's items, if it listens.
                        uc.RequestData(caller, NameToRecieve);
                        if (caller.RecievedData != null)
                        {
                            caller.ItemsRecieved = uc.ItemsToPass;
                            caller.RecievedData(uc);
                        }

                        uc.ItemsRecieved = caller.ItemsToPass;
                        if (uc.RecievedData != null) uc.RecievedData(caller);
                    }
                }
            }
        }

        /// <summary>
        /// Puts newUCName's control into the dock that shows oldUCName's control. When a dock shows
        /// the old control, both names must be registered, or the null control throws below.
        /// </summary>
        public void registeredUc_SwapDisplay(string oldUCName, string newUCName)
        {
            TELNETRAUserControl oldUC = null;
            TELNETRAUserControl newUC = null;
            foreach (TELNETRAUserControl uc in registeredUc.UserControls)
            {
                if (uc.Name == oldUCName)
                {
                    oldUC = uc;
                }
                else if (uc.Name == newUCName)
                {
                    newUC = uc;
                }
                else if (oldUC != null && newUC != null)
                {
                    break;
                }
            }

            foreach (CustomDockableContent cdc in dockManager.DockableContents)
            {
                if (cdc.Content is TELNETRAUserControl)
                {
                    TELNETRAUserControl tempUC = cdc.Content as TELNETRAUserControl;
                    if (tempUC.Name == oldUCName)
                    {
                        // The new control inherits the old control's ribbon buttons only when it
                        // has none of its own.
                        if (newUC.RibbonButtons == null)
                        {
                            newUC.RibbonButtons = oldUC.RibbonButtons;
                        }

                        // The old control's events are released before the new control's are
                        // resynced and it takes over the dock.
                        oldUC.ReleaseEvents();
                        newUC.ResyncEvents();
                        cdc.Content = newUC;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the cursor without marshalling, so this event must be raised on the UI thread.
        /// </summary>
        private void registeredUc_DisplayWaitCursor()
        {
            this.Cursor = Cursors.Wait;
        }

        private void registeredUc_DisplayDefaultCursor()
        {
            if (Dispatcher.CurrentDispatcher != mMyDispatcher)
            {
                // Re-invokes itself synchronously on the UI dispatcher, where the comparison then
                // fails and the else branch runs.
                this.Dispatcher.Invoke(new Action(registeredUc_DisplayDefaultCursor));
            }
            else
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        private void registeredUc_ModifiedProject(bool modified)
        {
            // A report of false is ignored; Modified never signals that changes were cleared.
            if (modified)
            {
                if (Modified != null)
                {
                    Modified(this, new RoutedEventArgs());
                }
            }
        }

        private void registeredUc_ReportProgress(double process, string state)
        {
            ReportProgress(process, state);
        }

        private void registeredUc_ReportErrors(Output output)
        {
            // Registry error reports and Python errors both end up as rows in the same output
            // list.
            ReportErrors(output);
        }

        private void registeredUc_PythonErrors(Output output)
        {
            ReportErrors(output);
        }

        private void registeredUc_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Each add hands the last control in the list to AddControl. AddControl reuses an
            // existing dock whose Title equals CleanName.
            if (e.Action == NotifyCollectionChangedAction.Add && registeredUc.UserControls.Count > 0)
            {
                AddControl(registeredUc.UserControls[registeredUc.UserControls.Count - 1]);
            }
        }

        /// <summary>
        /// The StatusUpdate arrives as the sender; any other sender gives null and throws on the
        /// next line.
        /// </summary>
        void mAPI_PushStatus(object sender, EventArgs e)
        {
            StatusUpdate temp = sender as StatusUpdate;
            ReportProgress(temp.Progress, temp.StatusName);
        }

        /// <summary>
        /// Marshals to the UI thread, then reports progress. Only an exact value of 100 resets the
        /// cursor and calls Complete on every registered control with the project path, before
        /// UpdateStatus; for example 99.5 reaches only UpdateStatus.
        /// </summary>
        private void ReportProgress(double progress, String state)
        {
            
            if (Dispatcher.CurrentDispatcher != mMyDispatcher)
            {
                this.Dispatcher.Invoke(new Action<double, String>(ReportProgress),
                                       progress,
                                       state);
            }
            else
            {
                if (progress == 100)
                {
                    this.Cursor = Cursors.Arrow;
                    foreach (TELNETRAUserControl uc in registeredUc.UserControls)
                    {
                        if (uc.Complete != null)
                        {
                            // Complete handlers run in registry order and before the status event,
                            // so they see the finished state first.
                            uc.Complete(ProjInfo.ProjectFullPath, new RoutedEventArgs());
                        }
                    }

                    if (UpdateStatus != null)
                    {
                        UpdateStatus(new object[] { progress, state }, new EventArgs());
                    }
                }
                else
                {
                    if (UpdateStatus != null)
                    {
                        UpdateStatus(new object[] { progress, state }, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// Copies the parser error into a new Output and fills File from the path, so "C:\src\a.py"
        /// gives "a.py". TypeEnum is not copied, so the icon chosen in ReportErrors depends on a
        /// new Output's default type.
        /// </summary>
        private void mAPI_ParserErrorFromApi(object sender, EventArgs e)
        {
            Output temp = sender as Output;
            Output filledOutput = new Output();
            filledOutput.FilePath = temp.FilePath;
            filledOutput.File = Path.GetFileName(temp.FilePath);
            filledOutput.Message = temp.Message;
            filledOutput.LineNumber = temp.LineNumber;
            filledOutput.ColumnNumber = temp.ColumnNumber;
            filledOutput.Position = temp.Position;
            
            ReportErrors(filledOutput);
        }

        /// <summary>
        /// Marshals to the UI thread, gives Error and Message rows a system icon (other types get
        /// none) and appends the row.
        /// </summary>
        private void ReportErrors(Output output)
        {
            if (Dispatcher.CurrentDispatcher != mMyDispatcher)
            {
                this.Dispatcher.Invoke(new Action<Output>(ReportErrors),
                                       output);
            }
            else
            {
                // The list view is detached while the row is changed and added, then rebound to
                // the same collection.
                lvOutput.DataContext = null;
                if (output.TypeEnum == OutputType.Error)
                {
                    output.Image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                else if (output.TypeEnum == OutputType.Message)
                {
                    output.Image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Information.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }

                mOutput.Add(output);
                lvOutput.DataContext = mOutput;
            }
        }



        /// <summary>
        /// Empties only the TopLeft and TopRight panes, removing from the end; docks in any other
        /// pane stay.
        /// </summary>
        public void ClearControls()
        {
            while (TopLeft.Items.Count > 0)
            {
                TopLeft.Items.RemoveAt(TopLeft.Items.Count-1);
            }

            while (TopRight.Items.Count > 0)
            {
                TopRight.Items.RemoveAt(TopRight.Items.Count-1);
            }
        }

        /// <summary>
        /// Gives a control that is not ButtonsOnly a dock, then raises AddRibbonTab; ButtonsOnly
        /// controls get neither. An existing dock whose Title equals CleanName, such as one
        /// restored from the file, is reused first; otherwise a new dock is created and placed.
        /// </summary>
        public void AddControl(TELNETRAUserControl uc)
        {
            if (uc.ButtonsOnly == false)
            {
                bool previouslyLoaded = false;
                foreach (CustomDockableContent cdc in dockManager.DockableContents)
                {
                    if (cdc.Title == uc.CleanName)
                    {
                        cdc.Name = uc.Name + "dc";
                        cdc.StateChanged += new RoutedEventHandler(dc_StateChanged);
                        cdc.Content = uc;
                        previouslyLoaded = true;
                        // Reuse reapplies the saved state only for states other than FloatingOnly
                        // and Document, which are left as they are.
                        if (cdc.State != DockableContentState.FloatingOnly && cdc.State != DockableContentState.Document)
                        {
                            // Show changes the state, so the original is captured first and
                            // reapplied afterwards.
                            DockableContentState origState = cdc.State;
                            cdc.Show();
                            switch (origState)
                            {
                                case DockableContentState.AutoHidden:
                                    cdc.DockableStyle = DockableStyle.All & ~DockableStyle.Floating;
                                    cdc.ToggleAutoHide();
                                    break;

                                case DockableContentState.Docked:
                                    cdc.DockableStyle = DockableStyle.All;
                                    break;

                                case DockableContentState.Floating:
                                    cdc.DockableStyle = DockableStyle.Window;
                                    cdc.ShowAsFloatingWindow(true);
                                    break;

                                case DockableContentState.Hidden:
                                    cdc.DockableStyle = DockableStyle.All & ~DockableStyle.Floating;
                                    cdc.Hide();
                                    break;

                                case DockableContentState.None:
                                    break;
                            }
                        }

                        break;
                    }
                }
                if (!previouslyLoaded)
                {
                    CustomDockableContent cdc = new CustomDockableContent();
                    cdc.DockableStyle = DockableStyle.All & ~DockableStyle.AutoHide & ~DockableStyle.FloatingOnly & ~DockableStyle.Document;
                    cdc.Name = uc.Name + "dc";
                    cdc.Title = uc.CleanName;
                    cdc.StateChanged += new RoutedEventHandler(dc_StateChanged);
                    cdc.Content = uc;
                    // With a restored layout the new dock joins the pane of the first dock showing
                    // a control on the same side. Failing that, it goes to a TopLeft or TopRight
                    // pane found in Top or one level down in a ResizingPanel.
                    if (mFromSaved)
                    {
                        bool placed = false;

                        foreach (CustomDockableContent cdcCol in dockManager.DockableContents)
                        {
                            if (cdcCol.Content != null && cdcCol.Parent != null)
                            {
                                TELNETRAUserControl tempTelnetraUc = cdcCol.Content as TELNETRAUserControl;
                                if (tempTelnetraUc != null)
                                {
                                    if (tempTelnetraUc.LeftSide == uc.LeftSide && cdcCol.Parent is DockablePane)
                                    {
                                        DockablePane pane = cdcCol.Parent as DockablePane;
                                        placed = true;
                                        pane.Items.Add(cdc);
                                        break;
                                    }
                                }
                            }
                        }
                        if (!placed)
                        {
                            foreach (var item in Top.Children)
                            {
                                if (item is DockablePane)
                                {
                                    DockablePane tempDP = item as DockablePane;
                                    // TopLeft takes only left-side controls, but TopRight is
                                    // chosen whenever it is met first, so a left-side control may
                                    // land there when TopRight comes before TopLeft.
                                    if (tempDP.Name == "TopLeft" && uc.LeftSide)
                                    {
                                        tempDP.Items.Add(cdc);
                                        break;
                                    }
                                    else if (tempDP.Name == "TopRight")
                                    {
                                        tempDP.Items.Add(cdc);
                                        break;
                                    }
                                }
                                else if (item is ResizingPanel)
                                {
                                    ResizingPanel tempRP = item as ResizingPanel;
                                    foreach (UIElement child in tempRP.Children)
                                    {
                                        if (child is DockablePane)
                                        {
                                            DockablePane tempDP = child as DockablePane;
                                            if (tempDP.Name == "TopLeft" && uc.LeftSide)
                                            {
                                                tempDP.Items.Add(cdc);
                                                // This break leaves only the loop over the panel's
                                                // children; the scan of Top's children continues.
                                                break;
                                            }
                                            else if (tempDP.Name == "TopRight")
                                            {
                                                tempDP.Items.Add(cdc);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Docks created under a restored layout start hidden, even when no pane
                        // was found; SelectDock shows them again.
                        cdc.Hide();
                    }
                    else
                    {
                        // Without a restored layout the control's LeftSide alone picks the pane.
                        if (uc.LeftSide)
                        {
                            TopLeft.Items.Add(cdc);
                        }
                        else
                        {
                            TopRight.Items.Add(cdc);
                        }
                    }
                }

                if (AddRibbonTab != null)
                {
                    AddRibbonTab(uc, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Re-saves the whole layout on every state change of a control's dock, then raises
        /// DockClosed only if that dock is now Hidden.
        /// </summary>
        public void dc_StateChanged(object sender, RoutedEventArgs e)
        {
            CustomDockableContent src = e.OriginalSource as CustomDockableContent;
            SaveDockPositions();
            if (DockClosed != null && src.State == DockableContentState.Hidden)
            {
                DockClosed(sender, e);
            }
        }
        
        private void lvOutput_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (OutputSelectionChanged != null)
            {
                OutputSelectionChanged(sender,e);
            }
        }

        /// <summary>
        /// Same as dc_StateChanged, but without saving the layout.
        /// </summary>
        public void dcOutput_StateChanged(object sender, RoutedEventArgs e)
        {
            CustomDockableContent src = e.OriginalSource as CustomDockableContent;

            if (DockClosed != null && src.State == DockableContentState.Hidden)
            {
                DockClosed(sender, e);
            }
        }
        
        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            if (ColumnHeaderClicked != null)
            {
                ColumnHeaderClicked(sender,e);
            }
        }

        /// <summary>
        /// Dock names are the control name plus "dc", so the last two characters are cut before
        /// comparing; for example "Editordc" gives "Editor". Names shorter than two characters
        /// throw in Substring.
        /// </summary>
        public void SelectDock(String ucName, TELNETRAUserControl caller = null)
        {
            // Pane that holds the caller's own dock, if the caller was given and found.
            DockablePane focusedDPUC = null;
            if (caller != null)
            {
                foreach (CustomDockableContent wpfDock in dockManager.DockableContents)
                {
                    if (!String.IsNullOrEmpty(wpfDock.Name))
                    {
                        String name = wpfDock.Name.Substring(0, (wpfDock.Name.Length - 2));  //removes the 'dc' suffix added in AddControl
                        if (caller.Name == name)
                        {
                            focusedDPUC = wpfDock.Parent as DockablePane;
                            break;
                        }
                    }
                }
            }
            
            foreach (CustomDockableContent wpfDock in dockManager.DockableContents)
            {
                if (!String.IsNullOrEmpty(wpfDock.Name))
                {
                    String DocumentName = wpfDock.Name.Substring(0, (wpfDock.Name.Length - 2));
                    if (ucName == DocumentName)
                    {
                        // A closed dock is shown again before it is focused.
                        if (wpfDock.State == DockableContentState.Hidden)
                        {
                            wpfDock.Show();
                        }
                        // Focus is skipped when the target shares a pane with the caller's dock;
                        // it is still shown if it was hidden.
                        if (focusedDPUC == null || !focusedDPUC.Items.Contains(wpfDock))
                        {
                            wpfDock.Focus();
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes only the single selected row; does nothing when no row is selected.
        /// </summary>
        private void miClearSel_Click_1(object sender, RoutedEventArgs e)
        {
            if (lvOutput.SelectedItem != null)
            {
                mOutput.Remove(lvOutput.SelectedItem as Output);
            }
        }

        private void miClearAll_Click_1(object sender, RoutedEventArgs e)
        {
            mOutput.Clear();
        }

        /// <summary>
        /// Chain entry used while saving: Node is the current XML element and PreviousNode links to
        /// the entry that was current before it.
        /// </summary>
        private class CurrentParentNode
        {
            private XmlNode node;
            private CurrentParentNode previousNode;

            public XmlNode Node
            {
                get { return node; }
                set { node = value; }
            }

            public CurrentParentNode PreviousNode
            {
                get { return previousNode; }
                set { previousNode = value; }
            }
        }
    }
}
