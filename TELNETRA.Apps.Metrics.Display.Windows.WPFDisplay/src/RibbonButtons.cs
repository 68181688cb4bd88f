/*
 * Holds, as public fields, a label TextBlock and an Image for each button of the metrics add-in's
 * ribbon, paired by name as Lbl and Image. Views copy only a pair's Text and Source when they
 * build a button, as SourceViewer does for its closed Results button. Because no image ships, each
 * Image is constructed bare and its Source stays null.
 */
using System.Windows.Controls;

namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
    /// <summary>
    /// The one source of the add-in's ribbon labels and images. No images ship, so every image
    /// source is empty.
    /// </summary>
    public class RibbonButtons
    {
        /// <summary>
        /// Built once, on first access, by the static initializer, and every view shares this one
        /// instance and its elements. TextBlock and Image are WPF objects tied to the thread that
        /// creates them, so the first access must happen on the UI thread.
        /// </summary>
        public static RibbonButtons Instance { get; } = new RibbonButtons();

        /// <summary>
        /// Views copy Text when they build a button, so changing a label here affects only buttons
        /// built afterwards.
        /// </summary>
        public TextBlock btnShowDockLbl = new TextBlock { Text = "Show Docks" };
        public Image btnShowDockImage = new Image();
        public TextBlock btnOpenSourceLbl = new TextBlock { Text = "Add Source" };
        public Image btnOpenSourceImage = new Image();
        public TextBlock btnOpenDirLbl = new TextBlock { Text = "Add Directory" };
        public Image btnOpenDirImage = new Image();
        public TextBlock btnCalcMetricsLbl = new TextBlock { Text = "Calc Metrics" };
        public Image btnCalcMetricsImage = new Image();
        public TextBlock btnAllowErrorsLbl = new TextBlock { Text = "Allow Errors" };
        public Image btnAllowErrorsImage = new Image();
        public TextBlock btnNoAllowErrorsLbl = new TextBlock { Text = "Do Not Allow Errors" };
        public Image btnNoAllowErrorsImage = new Image();
        public TextBlock btnClosedLbl = new TextBlock { Text = "Source Files" };
        public Image btnClosedImage = new Image();
        public TextBlock btnImportScriptLbl = new TextBlock { Text = "Import Script" };
        public Image btnImportScriptImage = new Image();
        public TextBlock btnAllScriptsLbl = new TextBlock { Text = "Check All" };
        public Image btnAllScriptsImage = new Image();
        public TextBlock btnNoScriptsLbl = new TextBlock { Text = "Uncheck All" };
        public Image btnNoScriptsImage = new Image();
        public TextBlock btnScriptUILbl = new TextBlock { Text = "Metrics Viewer" };
        public Image btnScriptUIImage = new Image();
        public TextBlock btnClosedEditorLbl = new TextBlock { Text = "Editor View" };
        public Image btnClosedEditorImage = new Image();
        public TextBlock btnClosedGVLbl = new TextBlock { Text = "Graph View" };
        public Image btnClosedGVImage = new Image();
        public TextBlock btnClosedTVLbl = new TextBlock { Text = "Trends View" };
        public Image btnClosedTVImage = new Image();
        public TextBlock btnClosedResultsLbl = new TextBlock { Text = "Results" };
        public Image btnClosedResultsImage = new Image();
        public TextBlock btnSaveExcelLbl = new TextBlock { Text = "Save to Excel" };
        public Image btnSaveExcelImage = new Image();
        public TextBlock btnImportExcelLbl = new TextBlock { Text = "Import Excel" };
        public Image btnImportExcelImage = new Image();
        public TextBlock btnSaveXmlLbl = new TextBlock { Text = "Save XML" };
        public Image btnSaveXmlImage = new Image();
        public TextBlock btnImportXmlLbl = new TextBlock { Text = "Import XML" };
        public Image btnImportXmlImage = new Image();
    }
}
