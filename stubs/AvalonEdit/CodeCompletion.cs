// Plain stand-in for AvalonEdit's code completion (see TextEditor.cs).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>An item the completion window offers; Text is what it inserts.</summary>
    public interface ICompletionData
    {
        string Text { get; }
    }

    public class CompletionList : ListBox
    {
        public CompletionList()
        {
            ItemsSource = CompletionData;
            DisplayMemberPath = "Text";
        }

        public IList<ICompletionData> CompletionData { get; } = new ObservableCollection<ICompletionData>();

        /// <summary>Asks the window to insert the selected item.</summary>
        public void RequestInsertion(EventArgs e)
        {
            InsertionRequested?.Invoke(this, e);
        }

        public event EventHandler InsertionRequested;
    }

    /// <summary>A small window beside the editor listing the completion items.</summary>
    public class CompletionWindow : Window
    {
        private readonly TextArea mTextArea;

        public CompletionWindow(TextArea textArea)
        {
            mTextArea = textArea;
            Owner = Window.GetWindow(textArea);
            WindowStyle = WindowStyle.ToolWindow;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowActivated = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            CompletionList = new CompletionList { MaxHeight = 200, MinWidth = 150 };
            CompletionList.InsertionRequested += delegate { Insert(); };
            CompletionList.MouseDoubleClick += delegate { Insert(); };
            Content = CompletionList;
        }

        public CompletionList CompletionList { get; }

        /// <summary>
        /// This inserts the selected item's Text at the caret, or the first item's Text when none
        /// is selected, and then closes the window, whereas AvalonEdit's window calls the item's
        /// Complete method with the segment from StartOffset to EndOffset.
        /// </summary>
        private void Insert()
        {
            ICompletionData item = (CompletionList.SelectedItem ?? (CompletionList.Items.Count > 0 ? CompletionList.Items[0] : null)) as ICompletionData;
            if (item != null)
            {
                int caret = mTextArea.CaretIndex;
                mTextArea.Text = mTextArea.Text.Insert(caret, item.Text);
                mTextArea.CaretIndex = caret + item.Text.Length;
            }
            Close();
        }
    }
}
