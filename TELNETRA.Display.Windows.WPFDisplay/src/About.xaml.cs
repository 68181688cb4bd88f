/*
 * Fills an about window's text block with the running assembly's version and the file version read
 * from its file on disk, and opens clicked hyperlinks outside the app. It first asks the shell to
 * open the URL; if that throws anything other than a Win32Exception it retries through
 * IExplore.exe, and otherwise, or on a second failure, it tells the user to open the browser by
 * hand.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Reflection;


namespace TELNETRA.Display.Windows.WPFDisplay
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
            // The text is built in two steps: the assembly version is set here, then the file
            // version is appended below it on a new line.
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            this.tbVersioning.Text = "Assembly Version: " + version.ToString();

            string executableLocation = Assembly.GetExecutingAssembly().Location;
            FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(executableLocation);
            this.tbVersioning.Text += "\r\nFile Version: " + fileVersion.FileVersion;


        }

        private void Hyperlink_RequestNavigate(
            object sender, RequestNavigateEventArgs e)
        {
            string url = e.Uri.AbsoluteUri;
            try
            {
                // UseShellExecute lets the shell pick the registered handler for the URL scheme
                // instead of treating the URL as an executable path.
                ProcessStartInfo sInfo = new ProcessStartInfo(url) { UseShellExecute = true };
                Process.Start(sInfo);

            }
            catch (Exception er)
            {
                // Compares the exact runtime type name, so only a Win32Exception itself, not a
                // subclass, skips the IExplore.exe retry.
                if (er.GetType().ToString() != "System.ComponentModel.Win32Exception")
                {
                    try
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo("IExplore.exe", url);

                        System.Diagnostics.Process.Start(startInfo);
                    }
                    catch
                    {
                        MessageBox.Show("\tCannot Open Default Browser." +
                               "\r\nCopy the URL and manually open your browser.",
                                "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                }
                else
                {
                    MessageBox.Show("\tCannot Open Default Browser." +
                               "\r\nCopy the URL and manually open your browser.",
                                "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
            // Marks the navigation handled whichever branch ran, so the hyperlink's own navigation
            // does not go ahead.
            e.Handled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
