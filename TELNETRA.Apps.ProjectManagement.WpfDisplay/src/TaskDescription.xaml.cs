/*
 * A dialog for editing one task's description. The constructor shows the task's current text; the
 * OK handler writes the edited text back to that task, signals the shared project-modified
 * callback, raises ClosingDescription and closes the window.
 */
using TELNETRA.ZENDELIA.Model.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TELNETRA.Apps.ProjectManagement.WpfDisplay
{
    public partial class TaskDescription : Window
    {
        private TELNETRA.ZENDELIA.Model.Management.Task mTask;

        /// <summary>
        /// Raised only from the OK handler, after the description is saved and the project is
        /// flagged as modified; the button's event args are passed on.
        /// </summary>
        public event RoutedEventHandler ClosingDescription;

        public TaskDescription(TELNETRA.ZENDELIA.Model.Management.Task task)
        {
            InitializeComponent();
            mTask = task;
            tbTaskDescription.Text = mTask.Description;
        }

        private void btnDescriptionOk_Click(object sender, RoutedEventArgs e)
        {
            mTask.Description = tbTaskDescription.Text;
            CommonEvents commonEvents = CommonEvents.Instance;
            // Each callback is checked for null, since calling a delegate with no subscribers
            // would throw.
            if (commonEvents.ModifiedProject != null)
                commonEvents.ModifiedProject();
            if (ClosingDescription != null)
                ClosingDescription(this, e);
            Close();
        }

        private void tbTaskDescription_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            // Both keys insert at the caret, in place of any selection, and the caret follows the
            // insert. The key is handled here, so Tab keeps the focus and Enter breaks once.
            if (e.Key == Key.Return)
            {
                tbTaskDescription.SelectedText = "\r\n";
            }
            else if (e.Key == Key.Tab)
            {
                tbTaskDescription.SelectedText = "    ";
            }
            else
            {
                return;
            }
            // Setting SelectedText leaves the inserted text selected, so the caret goes to its
            // end: a Tab at index 10 gives start 10, length 4, caret 14.
            tbTaskDescription.CaretIndex = tbTaskDescription.SelectionStart + tbTaskDescription.SelectionLength;
            e.Handled = true;
        }
    }
}
