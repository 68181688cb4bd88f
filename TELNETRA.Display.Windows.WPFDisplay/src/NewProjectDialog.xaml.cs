/*
 * Asks for a project name, rejects empty names or ones with characters not allowed in file names,
 * and makes sure a Projects folder exists beside the entry assembly. On confirmation it deletes
 * any same-named .telnetra file there, then exposes the name through ProjectName and closes.
 * Closing is blocked unless one of the two button handlers sets mForceClose first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace TELNETRA.Display.Windows.WPFDisplay
{
    /// <summary>
    /// Interaction logic for NewProjectDialog.xaml
    /// </summary>
    public partial class NewProjectDialog : Window
    {
        private const string TELNETRA_EXT = ".telnetra";
        /// <summary>
        /// Stays null if the dialog closes through Button_Click_1, since only a confirmed name sets
        /// it.
        /// </summary>
        String mProjectName = null;
        public String ProjectName
        {
            get { return mProjectName; }
        }
        /// <summary>
        /// Window_Closing cancels every close while this is false, so title-bar or Alt+F4 closes
        /// are ignored.
        /// </summary>
        bool mForceClose = false;
        public NewProjectDialog()
        {
            InitializeComponent();
            tbProjName.Focus();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A pasted name is not filtered as typed input is, so it is checked here as well.
            if (tbProjName.Text.Length == 0 || tbProjName.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
            {
                MessageBox.Show("Please enter a valid name for the project.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            else
            {
                String path = Assembly.GetEntryAssembly().Location;
                // Leaves the folder with its trailing separator, e.g. "C:\App\telnetra.exe" becomes
                // "C:\App\", so "Projects\" appends directly.
                path = path.Replace(System.IO.Path.GetFileName(path), "");
                path += "Projects\\";
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // For the name "demo" this gives "C:\App\Projects\demo.telnetra".
                path = path + tbProjName.Text + TELNETRA_EXT;
                if (File.Exists(path))
                {
                    if (MessageBox.Show("The file with the name '" + tbProjName.Text + "' already exists.\r\nDo wish to overwrite?", "File Already Exists!",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                    {
                        return;
                    }
                    // The old file is only removed here; the dialog does not write a new one.
                    File.Delete(path);
                }
                mProjectName = tbProjName.Text;
                mForceClose = true;
                Close();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!mForceClose)
            {
                e.Cancel = true;
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Closes without setting mProjectName, so ProjectName remains null.
            mForceClose = true;
            Close();
        }

        private void tbProjName_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter runs the same validation and overwrite prompt as the confirm button.
                Button_Click(this, e);
            }
        }

        private void tbProjName_PreviewTextInput_1(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled drops a typed character that is invalid in file names.
            e.Handled = (e.Text.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1);
        }
    }
}
