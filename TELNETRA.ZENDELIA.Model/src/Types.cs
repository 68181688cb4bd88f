namespace TELNETRA.ZENDELIA.Model
{
    /// <summary>
    /// The one parser state of the program; Stopped is set on the UI thread and read by the
    /// parsing threads.
    /// </summary>
    public sealed class ControlParser
    {
        private static readonly ControlParser mInstance = new ControlParser();
        private volatile bool mStopped;

        private ControlParser() { }

        public static ControlParser Instance()
        {
            return mInstance;
        }

        public bool Stopped
        {
            get { return mStopped; }
            set { mStopped = value; }
        }
    }

    public enum OutputType { Error = 0, ERROR = Error, Message, Info, WARN, Generic, GENERICERROR, Script, TFS }

    /// <summary>A line of the Output pane.</summary>
    public class Output
    {
        public string FilePath { get; set; }
        public string File { get; set; }
        public string Message { get; set; }
        public int LineNumber { get; set; }
        public int ColumnNumber { get; set; }
        public int Position { get; set; }
        public OutputType TypeEnum { get; set; }
        /// <summary>The icon shown beside the message (an image source).</summary>
        public object Image { get; set; }
    }

    /// <summary>A ribbon tab as the API names it; the sender of the Shell's ChangeRibbon.</summary>
    public class RibbonTab { }

    public class StatusUpdate
    {
        public string StatusName { get; set; }
        public double Progress { get; set; }
    }

    public enum ParsingResults { Success = 0, Sucessful = Success, FileNotFound, UnDefinedError }

    public enum SourceType { CSharp, VB }

    public class MetricResults
    {
        public string MetricsName { get; set; }
        public string CalculatedOn { get; set; }
        public float Value { get; set; }
        public string Source { get; set; }
        public bool Highlighted { get; set; }
    }

    /// <summary>A source file of the project.</summary>
    public class Sources
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Type { get; set; }
        public bool Parsed { get; set; }
        public bool AttachedToTrend { get; set; }
    }
}
