/*
 * Asks the user for an existing project file, typed in or picked through a file browser, and
 * exposes its path as ProjectName. The Closing handler cancels every close until forceClose is
 * set. So the window closes only through the accept button with a path that exists, or through the
 * other close button, which leaves ProjectName null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;


namespace TELNETRA.Display.Windows.WPFDisplay
{
    /// <summary>
    /// Interaction logic for ExistingProjectDialog.xaml
    /// </summary>
    public partial class ExistingProjectDialog : Window
    {
        


        #region Member Variables
        string mProjectName;
        #endregion

        #region Public Properties
        public string ProjectName { get { return mProjectName; } }

        #endregion

        #region Constructor
        /// <summary>
        /// Set just before each intended Close call; without it, Window_Closing would cancel that
        /// close too.
        /// </summary>
        private bool forceClose = false;

        public ExistingProjectDialog()
        {
            InitializeComponent();
        }
        #endregion



        private void Button_Click(object sender, RoutedEventArgs e)
        {
                // Check if project name is blank
            if (tbProjName.Text.Length == 0)
            {
                MessageBox.Show("Please select or enter the project.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            else if (!File.Exists(tbProjName.Text))
                {
                    MessageBox.Show("Project does not exsist. Try again.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }
                else
                {
                    mProjectName = tbProjName.Text;
                    forceClose = true;
                    this.Close();
                }
            
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(!forceClose)
              e.Cancel = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            forceClose = true;
            this.Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = ""; // Default file name
            // The pattern has no dot, so any name ending in telnetra matches, for example
            // a.telnetra.
            dlg.Filter = "TELNETRA Files|*telnetra"; // Filter files by extension


            // Show open file dialog box
            Nullable<bool> result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                tbProjName.Text = dlg.FileName;
            }
        }
    }
}
