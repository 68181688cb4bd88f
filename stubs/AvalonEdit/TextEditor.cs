// Plain stand-in for the ICSharpCode.AvalonEdit text editor, which is not served here: only the
// members the program uses. The editor is a monospaced text box that loads, shows, edits and
// saves a file's text; highlighting definitions are named by extension but colour nothing; the
// completion window lists its items and inserts the chosen one at the caret.
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : ContentControl
    {
        public TextEditor()
        {
            TextArea = new TextArea();
            Document = new TextDocument(TextArea);
            Content = TextArea;
        }

        public TextArea TextArea { get; }
        public TextDocument Document { get; }
        public IHighlightingDefinition SyntaxHighlighting { get; set; }
        public string Text { get { return TextArea.Text; } set { TextArea.Text = value; } }
        public int CaretOffset { get { return TextArea.CaretIndex; } }

        public void Load(string fileName) { Text = File.ReadAllText(fileName); }
        public void Save(string fileName) { File.WriteAllText(fileName, Text); }
        public void ScrollToHome() { TextArea.ScrollToHome(); }
        public void Clear() { TextArea.Clear(); }
        public void AppendText(string text) { TextArea.AppendText(text); }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>The editing surface; TextEntering comes before a typed text goes in, TextEntered after.</summary>
    public class TextArea : TextBox
    {
        public TextArea()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            FontFamily = new FontFamily("Consolas, Courier New");
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        public event TextCompositionEventHandler TextEntering;
        public event TextCompositionEventHandler TextEntered;

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            TextEntering?.Invoke(this, e);
            base.OnPreviewTextInput(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            TextEntered?.Invoke(this, e);
        }
    }
}

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>One line of the text; the same object while the text is unchanged.</summary>
    public class DocumentLine
    {
        internal DocumentLine(int offset, int length) { Offset = offset; Length = length; }

        public int Offset { get; }
        public int Length { get; }
        public DocumentLine PreviousLine { get; internal set; }
        public DocumentLine NextLine { get; internal set; }
    }

    public class TextDocument
    {
        private readonly TextBox mText;
        private List<DocumentLine> mLines;

        internal TextDocument(TextBox text)
        {
            mText = text;
            // Each text change drops all the lines, and the next lookup rebuilds them, so
            // DocumentLine objects taken earlier go stale, whereas AvalonEdit updates its lines in
            // place.
            mText.TextChanged += delegate { mLines = null; };
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            List<DocumentLine> lines = Lines();
            foreach (DocumentLine line in lines)
                if (offset <= line.Offset + line.Length)
                    return line;
            // An offset past the end gives the last line and a negative offset gives the first
            // line, where AvalonEdit throws ArgumentOutOfRangeException.
            return lines[lines.Count - 1];
        }

        public string GetText(DocumentLine line)
        {
            return mText.Text.Substring(line.Offset, line.Length);
        }

        private List<DocumentLine> Lines()
        {
            if (mLines != null)
                return mLines;
            mLines = new List<DocumentLine>();
            string text = mText.Text;
            int start = 0;
            while (true)
            {
                // Only '\n' ends a line, and a '\r' just before it is left out of Length, so
                // "ab\r\ncd" gives lines (0, 2) and (4, 2); unlike in AvalonEdit, a lone '\r'
                // breaks no line.
                int end = text.IndexOf('\n', start);
                int length = (end < 0 ? text.Length : end) - start;
                if (length > 0 && text[start + length - 1] == '\r')
                    length--;
                DocumentLine line = new DocumentLine(start, length);
                if (mLines.Count > 0)
                {
                    line.PreviousLine = mLines[mLines.Count - 1];
                    line.PreviousLine.NextLine = line;
                }
                mLines.Add(line);
                if (end < 0)
                    return mLines;
                start = end + 1;
            }
        }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public class HighlightingManager
    {
        private class Definition : IHighlightingDefinition
        {
            public string Name { get; set; }
            public override string ToString() { return Name; }
        }

        private readonly Dictionary<string, IHighlightingDefinition> mByExtension = new Dictionary<string, IHighlightingDefinition>
        {
            { ".cs", new Definition { Name = "C#" } },
            { ".vb", new Definition { Name = "VB" } },
            { ".vba", new Definition { Name = "VB" } }
        };

        public static HighlightingManager Instance { get; } = new HighlightingManager();

        /// <summary>The definition for the file extension, or null when there is none.</summary>
        public IHighlightingDefinition GetDefinitionByExtension(string extension)
        {
            IHighlightingDefinition definition;
            return mByExtension.TryGetValue(extension.ToLowerInvariant(), out definition) ? definition : null;
        }
    }
}
