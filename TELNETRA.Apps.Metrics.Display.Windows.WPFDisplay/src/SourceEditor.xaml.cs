/*
 * Shows a script or source file in an AvalonEdit editor, offers member completion for .ipy
 * scripts, and saves edits. At construction it reflects over the referenced
 * TELNETRA.ZENDELIA.Model assembly and the API controller's type, mapping each public class's full
 * name to its public properties and methods. When a file is loaded, or Return is pressed on an
 * indented line, lines go through SetIntellisense. SetIntellisense records each assigned or loop
 * variable with the class it resolves to and that class's member names. Typing a dot then matches
 * names on the current line against those records and opens a completion window. Files arrive
 * through the ScriptSelected and SourceSelected events of the shared Events singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.IO;
using Microsoft.Win32;
using System.Windows.Input;
using TELNETRA.ZENDELIA.API;
using TELNETRA.Display.Windows.WPFModel;

using TELNETRA.ZENDELIA.Model;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;

namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
    public partial class SourceEditor : TELNETRAUserControl
    {
        /// <summary>
        /// Supplies the label text and image that SetClosedRibbonButton copies into the closed-view
        /// button.
        /// </summary>
        private RibbonButtons mRibbonButtons = TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay.RibbonButtons.Instance;
        private ObservableCollections mObservableCollections;
        /// <summary>
        /// Its runtime type is reflected in SetupClassInfo so that API members can also appear in
        /// completion lists.
        /// </summary>
        private TELNETRA.ZENDELIA.API.Control mApiController = TELNETRA.ZENDELIA.API.Control.Instance();
        /// <summary>
        /// Completion records built by SetIntellisense and searched by key in TextArea_TextEntered.
        /// Entries are only ever appended in this class, so records from earlier files and from
        /// repeated lines stay, and duplicate keys are allowed.
        /// </summary>
        private List<ListInfo> mIntellesense;
        /// <summary>
        /// Maps a type's full name, the form a record's Class holds, to its public properties;
        /// filled once by SetupClassInfo.
        /// </summary>
        private Dictionary<string,IEnumerable<PropertyInfo>> mPropertiesTypes;
        /// <summary>
        /// Uses the same keys as mPropertiesTypes, mapping each to public methods whose names do
        /// not begin with "get" or "set".
        /// </summary>
        private Dictionary<string, IEnumerable<MethodInfo>> mMethodTypes;
        /// <summary>
        /// Path of the last file WriteToRTB loaded; empty until then, and saveFileClick uses it to
        /// prefill the dialog.
        /// </summary>
        private string mCurrentFileName = "";
        /// <summary>
        /// The open completion window, or null when none is open; TextArea_TextEntering forwards
        /// keys to it only while it is set.
        /// </summary>
        private CompletionWindow completionWindow;
        /// <summary>
        /// Supplies the ReportErrors delegate used when a load fails.
        /// </summary>
        private RegisteredUC mRegisteredUC = RegisteredUC.Instance;
        public SourceEditor()
        {
            AddTab = false;
            CleanName = "Editor View";
            Name = "EditorView";
            LeftSide = true;
            
            // rtbSource and highlightingComboBox exist only after this call, so nothing that
            // touches them may move above it.
            InitializeComponent();
            ClosedRibbonButton = SetClosedRibbonButton();
            mObservableCollections = ObservableCollections.Instance;
            Events events = Events.Instance;
            // Selections in the script and source lists arrive through these two events and end in
            // WriteToRTB.
            events.ScriptSelected += new ScriptSelectedHandler(DisplayScript);
            events.SourceSelected += new SourceSelectedHandler(DisplaySource);

            //Setup the Intellesense
            mIntellesense = new List<ListInfo>();
            // TextEntered opens completion after a dot; TextEntering commits the selected entry
            // when a non-letter is typed.
            rtbSource.TextArea.TextEntered += new TextCompositionEventHandler(TextArea_TextEntered);
            rtbSource.TextArea.TextEntering += new TextCompositionEventHandler(TextArea_TextEntering);

            mPropertiesTypes = new Dictionary<string, IEnumerable<PropertyInfo>>();
            mMethodTypes = new Dictionary<string, IEnumerable<MethodInfo>>();
            // Needs both dictionaries created above, since it fills them with Add.
            SetupClassInfo();
        }
        /// <summary>
        /// Builds a ClosedRibbonButton named btnEditorClosed, with text and image copied from the
        /// ribbon's btnClosedEditorLbl and btnClosedEditorImage, and routes its press to
        /// CloseButtonPressed.
        /// </summary>
        private ClosedRibbonButton SetClosedRibbonButton()
        {

            ClosedRibbonButton closedRibbonButton = new ClosedRibbonButton();
            closedRibbonButton.Text = mRibbonButtons.btnClosedEditorLbl.Text;
            closedRibbonButton.Image = mRibbonButtons.btnClosedEditorImage.Source;
            closedRibbonButton.Name = "btnEditorClosed";
            closedRibbonButton.ButtonPress += new ButtonPressHandler(CloseButtonPressed);
            return closedRibbonButton;
        }
        /// <summary>
        /// Takes the first referenced assembly whose full name contains TELNETRA.ZENDELIA.Model and
        /// keys every public class in it by full name. The property filter is a deferred query, run
        /// again each time the entry is enumerated, while the method list is materialized. The
        /// StartsWith tests are case-sensitive, so get_Name and set_Name are dropped but GetName
        /// stays.
        /// </summary>
        private void SetupClassInfo()
        {
            Assembly mOurAssembly = null;
            AssemblyName[] mReferencedAssemblies = Assembly.GetExecutingAssembly().GetReferencedAssemblies();
            foreach (AssemblyName mAssemblyName in mReferencedAssemblies)
            {
                if (mAssemblyName.FullName.Contains("TELNETRA.ZENDELIA.Model"))
                {
                    mOurAssembly = Assembly.Load(mAssemblyName);
                    break;
                }
            }

            Type[] mGetTypes = mOurAssembly.GetTypes();
            foreach (Type mGetType in mGetTypes)
            {
                if (mGetType.IsClass == true && mGetType.IsPublic == true)
                {
                    mPropertiesTypes.Add(mGetType.FullName, mGetType.GetProperties().ToList().Where(s => s.PropertyType.IsPublic));
                    mMethodTypes.Add(mGetType.FullName, mGetType.GetMethods().ToList().Where(s => s.IsPublic == true && !s.Name.StartsWith("get") && !s.Name.StartsWith("set")).ToList());

                }
            }

            //Fill in API Methods
            Type mApiControllerType = mApiController.GetType();
            // SetIntellisense resolves members of a Control record only when this full name equals
            // TELNETRA.ZENDELIA.API.Control, the class it assigns for an Instance() call.
            if (mApiControllerType.IsClass == true && mApiControllerType.IsPublic == true)
            {
                mPropertiesTypes.Add(mApiControllerType.FullName, mApiControllerType.GetProperties().ToList().Where(s => s.PropertyType.IsPublic));
                mMethodTypes.Add(mApiControllerType.FullName, mApiControllerType.GetMethods().ToList().Where(s => s.IsPublic == true && !s.Name.StartsWith("get") && !s.Name.StartsWith("set")).ToList());
            }
        }
        private void CloseButtonPressed(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Takes the ListView from the event's OriginalSource. When HasSources accepts it, the
        /// selected item's FileLocation, if any, is loaded and scrolled to the top, with the wait
        /// cursor shown meanwhile. When HasSources rejects it, the editor is cleared. The catch
        /// rethrows unchanged.
        /// </summary>
        private void DisplayScript(object sender, RoutedEventArgs e)
        {
            try
            {
                ListView ls = e.OriginalSource as ListView;
                if (mObservableCollections.HasSources(ls) == true)
                {
                    Cursor = Cursors.Wait;
                    if (ls.SelectedItem != null)
                    {
                        WriteToRTB(((Scripts)ls.SelectedItem).FileLocation);
                        rtbSource.ScrollToHome();

                        RegisteredUC mRegisteredUC = RegisteredUC.Instance;
                        if (mRegisteredUC.DisplayDefaultCursor != null)
                        {
                            mRegisteredUC.DisplayDefaultCursor();
                        }
                    }
                    Cursor = Cursors.Arrow;
                }
                else
                {
                    rtbSource.Clear();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Loads a file into the editor and, for .ipy files, builds completion records from its
        /// text, then records the path and picks highlighting by extension. Any exception,
        /// including one from opening the StreamReader, becomes an error Output passed to
        /// ReportErrors when that delegate is set, so callers never see it.
        /// </summary>
        private void WriteToRTB(string filename)
        {
            try
            {
                StreamReader mReadFile = new StreamReader(filename);
                if (File.Exists(filename))
                {
                    rtbSource.Load(filename);
                    string mExtension = Path.GetExtension(filename);
                    // ToLower lets ".IPY" match as well.
                    if (mExtension.ToLower() == ".ipy")
                    {
                        // Lines are split on '\n' only, so CRLF text leaves a '\r' at the end of
                        // each line, which SeperateStartsWithWS and the Trim calls below account
                        // for.
                        string[] mLines = rtbSource.Text.Split('\n');
                        List<string> mReconstructed = mLines.ToList();
                        // Unindented lines are parsed first so that top-level assignments exist as
                        // records before indented lines look them up. For example, a top-level
                        // "ctl = ...Instance()" lets "    m = ctl.Get_Code_Model()" resolve ctl
                        // even when the block appears earlier in the file.
                        List<List<string>> mSeperatedLines = SeperateStartsWithWS(mReconstructed);
                        List<string> mNormal = mSeperatedLines[0];
                        foreach (string fLine in mNormal)
                        {
                            SetIntellisense(fLine.Trim(new Char[] { '\r' }));
                        }
                        List<string> mMethods = mSeperatedLines[1];
                        foreach (string fLine in mMethods)
                        {
                            SetIntellisense(fLine.Trim(new Char[] { '\r' }));
                        }
                    }

                    mCurrentFileName = filename;
                    // GetDefinitionByExtension gives null for an extension with no registered
                    // definition; SelectedIndex -1 then leaves the combo box with no selection.
                    rtbSource.SyntaxHighlighting = HighlightingManager.Instance.GetDefinitionByExtension(Path.GetExtension(filename));
                    if (rtbSource.SyntaxHighlighting != null)
                    {
                        highlightingComboBox.SelectedItem = rtbSource.SyntaxHighlighting;
                    }
                    else
                    {
                        highlightingComboBox.SelectedIndex = -1;
                    }

                }
                else
                {
                    rtbSource.AppendText("ERROR: File not found!");
                }
                  mReadFile.Close();

            }
            catch (Exception ex)
            {
                Output mOutput = new Output();
                mOutput.TypeEnum = OutputType.Error;
                // A load failure has no location in the text, so position and line are both 0.
                mOutput.Position = 0;
                mOutput.LineNumber = 0;
                mOutput.File = mOutput.FilePath = filename;
                mOutput.Message = ex.Message;
                if (mRegisteredUC.ReportErrors != null)
                {
                    mRegisteredUC.ReportErrors(mOutput);
                }
            }
        }
        /// <summary>
        /// Returns two lists: index 0 holds non-empty lines that begin with neither a space nor
        /// '\r', and index 1 holds lines that begin with a space. Empty lines and bare '\r' lines
        /// are dropped, and a tab-indented line counts as unindented. Example: "x = 1\r" goes to 0,
        /// "    y = x\r" to 1, and "\r" to neither.
        /// </summary>
        private List<List<string>> SeperateStartsWithWS(List<string> lines)
        {
            List<string> _normaLines = new List<string>();
            List<string> _methodLines = new List<string>();
            foreach (string line in lines)
            {
                if (line.Length > 0)
                {
                    if (line[0] == ' ')
                    {
                        _methodLines.Add(line);
                    }
                    else if (line[0] != '\r')
                    {
                        _normaLines.Add(line);
                    }
                }
            }

            return new List<List<string>>() { _normaLines, _methodLines };
        }
        /// <summary>
        /// Works like DisplayScript but loads the selected Sources item's Path. It makes no
        /// HasSources check, changes no cursor and clears nothing when no item is selected.
        /// </summary>
        private void DisplaySource(object sender, RoutedEventArgs e)
        {
            ListView ls = e.OriginalSource as ListView;
            if (ls.SelectedItem != null)
            {
                Sources mSource = ls.SelectedItem as Sources;
                WriteToRTB(mSource.Path);
                rtbSource.ScrollToHome();

                RegisteredUC mRegisteredUC = RegisteredUC.Instance;
                if (mRegisteredUC.DisplayDefaultCursor != null)
                {
                    mRegisteredUC.DisplayDefaultCursor();
                }
            }
        }
        /// <summary>
        /// Turns one line into a completion record: the key is the last token before "=" or "in",
        /// and the tokens after it decide the record's Class and ListOptions. A line is considered
        /// only when its first token has no "#" and some token is exactly "=" or "for". The record
        /// is kept only with a non-empty key and at least one option.
        /// </summary>
        private void SetIntellisense(string line)
        {
            // Example: "for m in items:" gives "for", "m", "in", "items" and a trailing empty
            // token, so the key ends as "m". An indented line starts with empty tokens, which the
            // key assignment simply overwrites.
            string[] mLineTokens = line.Split(new Char[] { ' ', ':' });
            if (mLineTokens[0].Contains("#") == false &&  ( mLineTokens.Contains("=") || mLineTokens.Contains("for")))
            {
                ListInfo mListInfo = new ListInfo();
                bool mSetClass = false;
                bool mInFlag = false;
                foreach (string token in mLineTokens)
                {
                    string[] strNoDot = token.Split(new Char[] { '.' });
                    // Deferred query over earlier records whose key equals the text before the
                    // first dot, such as "ctl" for "ctl.Get_Code_Model()"; a token with no dot is
                    // compared whole.
                    IEnumerable<ListInfo> possForKeys = mIntellesense.Where(c => c.Key.Equals(strNoDot[0]));
                    if (token == "=" || token == "in")
                    {
                        mSetClass = true;
                        if (token == "in")
                        {
                            mInFlag = true;
                        }
                    }
                    else if (mSetClass == true)
                    {
                        // This handles "ctl = TELNETRA.ZENDELIA.API.Control.Instance()". It gives key
                        // "ctl" two fixed options and the class name, which later lines use to
                        // resolve "ctl.Get_Code_Model()".
                        if (token.Contains("TELNETRA.ZENDELIA.API.Control.Instance()"))
                        {
                            mListInfo.ListOptions.Add("Get_Code_Model");
                            mListInfo.ListOptions.Add("Store_Results");
                            mListInfo.Class = "TELNETRA.ZENDELIA.API.Control";
                        }
                        else if (possForKeys.Count() > 0)
                        {
                            if (strNoDot.Count() > 0)
                            {
                                // When several records share the key, the earliest one added is
                                // used.
                                ListInfo mListInfoSet = possForKeys.ToList()[0];
                                if (mMethodTypes.Keys.Contains(mListInfoSet.Class))
                                {
                                    foreach (MethodInfo meth in mMethodTypes[mListInfoSet.Class])
                                    {
                                        // TrimEnd strips every trailing parenthesis, so
                                        // "Get_Code_Model()" is compared as "Get_Code_Model".
                                        string trimedString = strNoDot[strNoDot.Count() - 1];
                                        if (trimedString.Contains("()"))
                                        {
                                            trimedString = trimedString.TrimEnd('(', ')');
                                        }
                                        if (meth.Name == trimedString)
                                        {

                                            Type methodType = meth.ReturnType;
                                            // The first non-empty piece after index 0 is the first
                                            // generic argument:
                                            // "System.Collections.Generic.List`1[[A.B, C]]" splits
                                            // into "System.Collections.Generic.List`1", "", "A.B",
                                            // " C", ... so Class becomes "A.B". A non-generic name
                                            // gives one piece, and Class stays unset.
                                            string[] breakit = methodType.FullName.Split(new Char[] { '[', ']', ',' });
                                            for (int i = 1; i < breakit.Count(); i++)
                                            {
                                                if (breakit[i].Length > 0)
                                                {
                                                    mListInfo.Class = breakit[i];
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                                if (mPropertiesTypes.Keys.Contains(mListInfoSet.Class))
                                {
                                    foreach (PropertyInfo prop in mPropertiesTypes[mListInfoSet.Class])
                                    {
                                        // Property names are compared without removing
                                        // parentheses. When both a method and a property match,
                                        // the property's type wins because it is assigned last.
                                        if (prop.Name == strNoDot[strNoDot.Count() - 1])
                                        {
                                            Type propType = prop.PropertyType;
                                            string[] breakit = propType.FullName.Split(new Char[] { '[', ']', ',' });
                                            for (int i = 1; i < breakit.Count(); i++)
                                            {
                                                if (breakit[i].Length > 0)
                                                {
                                                    mListInfo.Class = breakit[i];
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                                // Members are read from both dictionaries; a class that
                                // SetupClassInfo did not key gives no entries.
                                if (mListInfo.Class != null  && mListInfo.Class.Length > 0)
                                {
                                    foreach (MethodInfo meth in mMethodTypes.GetValueOrDefault(mListInfo.Class, Enumerable.Empty<MethodInfo>()))
                                    {
                                        // Options accumulate over the tokens after "=", so a line
                                        // with several resolvable tokens merges their member
                                        // names.
                                        mListInfo.ListOptions.Add(meth.Name);
                                    }
                                    foreach (PropertyInfo prop in mPropertiesTypes.GetValueOrDefault(mListInfo.Class, Enumerable.Empty<PropertyInfo>()))
                                    {
                                        mListInfo.ListOptions.Add(prop.Name);
                                    }
                                }
                                else
                                {
                                    // For "for x in items:", no member of the items record's class
                                    // is named "items", so Class stays empty and x takes over that
                                    // record's class and options.
                                    if (mInFlag == true)
                                    {
                                        mListInfo.Class = mListInfoSet.Class;
                                        mListInfo.ListOptions = mListInfoSet.ListOptions;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Each token before "=" or "in" overwrites the key, so the last one is
                        // kept.
                        mListInfo.Key = token;
                    }
                }
                if (mListInfo.Key.Length > 0 && mListInfo.ListOptions.Count > 0)
                {
                    mIntellesense.Add(mListInfo);
                }
            }
        }
        /// <summary>
        /// Runs after a character is inserted, and only a dot triggers completion. The line is read
        /// with the dot already in place, so the name just before it is among the tokens matched.
        /// </summary>
        private void TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            if (e.Text == ".")
            {
                DocumentLine line = rtbSource.Document.GetLineByOffset(rtbSource.CaretOffset);
                string txt = rtbSource.Document.GetText(line);
                // Splitting on spaces and dots lets any name on the line open completion. Each
                // stored entry whose key matches a token opens a window in place of the one
                // before, so the last match on the line stays open.
                string[] tokens = txt.Split(new Char[] { ' ', '.' });
                foreach (string str in tokens)
                {
                    IEnumerable<ListInfo> possForKeys = mIntellesense.Where(i => i.Key == str);
                    foreach (ListInfo s in possForKeys)
                    {
                        if (completionWindow != null)
                        {
                            completionWindow.Close();
                        }
                        completionWindow = new CompletionWindow(rtbSource.TextArea);
                        IList<ICompletionData> data = completionWindow.CompletionList.CompletionData;
                        foreach (string value in s.ListOptions)
                        {
                            // Each option string becomes one entry, in the order the record holds
                            // them.
                            data.Add(new MyCompletionData(value));
                        }
                        completionWindow.Show();
                        // The handler clears the field, not this window's own reference, so once
                        // the window closes TextArea_TextEntering stops forwarding keys.
                        completionWindow.Closed += delegate
                        {
                            completionWindow = null;
                        };
                    }
                }
            }
        }
        /// <summary>
        /// Runs before the typed text is inserted, and acts only while a completion window is open;
        /// letters and digits pass through untouched. A dot typed with the window open first
        /// inserts the selection, then TextArea_TextEntered sees that dot and may open a window for
        /// the next member.
        /// </summary>
        private void TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Length > 0 && completionWindow != null)
            {
                if (!char.IsLetterOrDigit(e.Text[0]))
                {
                    // Whenever a non-letter is typed while the completion window is open,
                    // insert the currently selected element.
                    completionWindow.CompletionList.RequestInsertion(e);
                }
            }
        }
        /// <summary>
        /// Saves the editor text where the user chooses, starting from the loaded file's folder and
        /// name when there is one. For an .ipy file whose starting folder is not Resources\Scripts
        /// beside the entry assembly, the user is asked whether to store a copy there as well. A
        /// name already taken in that folder brings the dialog up again. The extension test is
        /// case-sensitive.
        /// </summary>
        private void saveFileClick(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            if (mCurrentFileName.Length > 0)
            {
                saveFileDialog.FileName = System.IO.Path.GetFileName(mCurrentFileName);
                saveFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(mCurrentFileName);
            }
            else
            {
                saveFileDialog.FileName = "";
            }
            bool? mDialogResult = saveFileDialog.ShowDialog();

            if (mDialogResult == true && saveFileDialog.FileName.Length > 0)
            {
                rtbSource.Save(saveFileDialog.FileName);
                // Built with a trailing backslash for the concatenation below; the comparison
                // trims it to the form GetDirectoryName returns.
                string mScriptPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Resources\\Scripts\\";
                // InitialDirectory holds the loaded file's folder, or stays empty when nothing was
                // loaded, so an unloaded buffer always prompts.
                if (System.IO.Path.GetExtension(saveFileDialog.FileName) == ".ipy" && saveFileDialog.InitialDirectory != mScriptPath.TrimEnd('\\'))
                {
                    MessageBoxResult result = MessageBox.Show("Do you wish to load this Script from hence forth?", "Static Save Option", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        // The name is the one just chosen in the dialog.
                        saveFileDialog.FileName = mScriptPath + Path.GetFileName(saveFileDialog.FileName);
                        if (File.Exists(saveFileDialog.FileName))
                        {
                            saveFileDialog.FileName = Path.GetFileName(saveFileDialog.FileName);
                            saveFileDialog.InitialDirectory = mScriptPath;
                            mDialogResult = saveFileDialog.ShowDialog();
                            if (mDialogResult == true && saveFileDialog.FileName.Length > 0)
                            {
                                rtbSource.Save(saveFileDialog.FileName);
                            }                          
                        }
                        else
                        {
                            rtbSource.Save(saveFileDialog.FileName);
                        }                       
                    }
                    // Runs on both Yes and No, with the path the dialog holds at this point: the
                    // first chosen path on No, or the scripts-folder path on Yes when the name was
                    // free.
                    RemoveReference(saveFileDialog.FileName);
                }
            }
        }
        /// <summary>
        /// Replaces the first script entry whose FileLocation equals the path with a new entry for
        /// the same path, naming the current Windows account as Author and Publisher. With no match
        /// nothing changes. The break is required because the collection has just been modified,
        /// and continuing the foreach would throw.
        /// </summary>
        private void RemoveReference(string filename)
        {
            foreach (Scripts mScripts in mObservableCollections.ocScripts)
            {
                if (mScripts.FileLocation == filename)
                {
                    mObservableCollections.ocScripts.Remove(mScripts);
                    mObservableCollections.ocScripts.Add(new Scripts { FileLocation = filename, Script = Path.GetFileName(filename), Author = System.Security.Principal.WindowsIdentity.GetCurrent().Name, Publisher = System.Security.Principal.WindowsIdentity.GetCurrent().Name });
                    break;
                }
            }
        }
        /// <summary>
        /// Runs before Return inserts the line break, so the caret's line is the one just finished.
        /// For an indented line, it reparses the block from its opening line down to this line,
        /// registering assignments typed inside it. Unindented lines are not parsed here.
        /// </summary>
        private void rtbSource_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DocumentLine line = rtbSource.Document.GetLineByOffset(rtbSource.CaretOffset);
                string txt = rtbSource.Document.GetText(line);
                if (txt.StartsWith(" "))
                {
                    // This walks up to the nearest line that is not indented, not empty and not a
                    // comment. That line opens the current block; with none above, the first line
                    // does.
                    DocumentLine tmpLine =  line.PreviousLine ?? line;
                    // With no line above, tmpLine is the current line itself and the walk stops at
                    // once, so only that line is parsed.
                    while (true)
                    {
                        string tmpTxt = rtbSource.Document.GetText(tmpLine);
                        if (tmpTxt.StartsWith(" ") == false && tmpTxt.Length > 0 && tmpTxt.StartsWith("#") == false || tmpLine.PreviousLine == null)
                        {
                            break;
                        }
                        tmpLine = tmpLine.PreviousLine;
                    }
                    // Each line from the block opener down to, but not including, the current line
                    // is parsed here, and the current line after the loop. Records repeat each
                    // time Return is pressed inside the block.
                    while (tmpLine != line)
                    {
                        SetIntellisense(rtbSource.Document.GetText(tmpLine));
                        tmpLine = tmpLine.NextLine;
                    }
                    SetIntellisense(rtbSource.Document.GetText(tmpLine));
                }
                
            }
        }

        private void HighlightingComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }

    }
}
