using ICSharpCode.AvalonEdit.CodeCompletion;

namespace TELNETRA.Apps.Metrics.Display.Windows.WPFDisplay
{
    /// <summary>A member name the script editor offers after a dot.</summary>
    public class MyCompletionData : ICompletionData
    {
        public MyCompletionData(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }
}
