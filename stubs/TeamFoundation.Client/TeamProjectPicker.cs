// Stand-in for the Team Foundation client library, which cannot be had here. A team project
// collection is a file of its own on this machine: an XML document holding its team projects
// (<Project Name="..."/>) and its work items, which the work-item tracking stand-in keeps.
// The project picker lets the user choose or create such a file and pick its projects.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Server;

namespace Microsoft.TeamFoundation.Client
{
    public class TfsTeamProjectCollection
    {
        /// <summary>
        /// This stub takes a path to the collection's file where the TFS client takes the
        /// collection's Uri.
        /// </summary>
        public TfsTeamProjectCollection(string location)
        {
            Location = location;
        }

        /// <summary>The collection's file.</summary>
        public string Location { get; }

        /// <summary>A service of the collection, made for it (the work item store).</summary>
        public T GetService<T>()
        {
            return (T)Activator.CreateInstance(typeof(T), this);
        }
    }

    /// <summary>A dialog to choose a team project collection and some of its projects.</summary>
    public class TeamProjectPicker
    {
        public TfsTeamProjectCollection SelectedTeamProjectCollection { get; private set; }
        public ProjectInfo[] SelectedProjects { get; private set; }

        /// <summary>
        /// Returns true when OK closes the window, where the TFS picker's ShowDialog returns a
        /// Windows Forms DialogResult; this stub picks a local file instead of connecting to a
        /// server.
        /// </summary>
        public bool? ShowDialog()
        {
            TextBox tbCollection = new TextBox { Margin = new Thickness(0, 0, 5, 5) };
            Button btnBrowse = new Button { Content = "Browse...", Margin = new Thickness(0, 0, 0, 5) };
            ListBox lbProjects = new ListBox { SelectionMode = SelectionMode.Multiple, Height = 150, Margin = new Thickness(0, 0, 0, 5) };
            TextBox tbNewProject = new TextBox { Margin = new Thickness(0, 0, 5, 5) };
            Button btnAddProject = new Button { Content = "Add Project", Margin = new Thickness(0, 0, 0, 5) };
            Button btnOk = new Button { Content = "OK", Width = 75, Margin = new Thickness(0, 0, 5, 0), IsDefault = true };
            Button btnCancel = new Button { Content = "Cancel", Width = 75, IsCancel = true };

            Grid grid = new Grid { Margin = new Thickness(10) };
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            UIElement[,] layout = { { new Label { Content = "Team project collection file:" }, null }, { tbCollection, btnBrowse },
                { new Label { Content = "Team projects:" }, null }, { lbProjects, null }, { tbNewProject, btnAddProject } };
            for (int row = 0; row < layout.GetLength(0); row++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                for (int column = 0; column < 2; column++)
                {
                    if (layout[row, column] == null)
                        continue;
                    Grid.SetRow(layout[row, column], row);
                    Grid.SetColumn(layout[row, column], column);
                    Grid.SetColumnSpan(layout[row, column], layout[row, 1] == null ? 2 : 1);
                    grid.Children.Add(layout[row, column]);
                }
            }
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btnOk);
            buttons.Children.Add(btnCancel);
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(buttons, layout.GetLength(0));
            Grid.SetColumnSpan(buttons, 2);
            grid.Children.Add(buttons);

            Window window = new Window { Title = "Connect to Team Project", Content = grid, Width = 420, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            Action listProjects = () => lbProjects.ItemsSource = File.Exists(tbCollection.Text)
                ? XDocument.Load(tbCollection.Text).Root.Elements("Project").Select(p => (string)p.Attribute("Name")).ToList() : null;
            btnBrowse.Click += delegate
            {
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog { Filter = "Team Project Collections|*.xml", OverwritePrompt = false };
                if (dialog.ShowDialog() == true)
                {
                    tbCollection.Text = dialog.FileName;
                    listProjects();
                }
            };
            btnAddProject.Click += delegate
            {
                if (tbCollection.Text.Length == 0 || tbNewProject.Text.Length == 0)
                    return;
                XDocument collection = File.Exists(tbCollection.Text) ? XDocument.Load(tbCollection.Text) : new XDocument(new XElement("TeamProjectCollection"));
                if (!collection.Root.Elements("Project").Any(p => (string)p.Attribute("Name") == tbNewProject.Text))
                    collection.Root.AddFirst(new XElement("Project", new XAttribute("Name", tbNewProject.Text)));
                collection.Save(tbCollection.Text);
                tbNewProject.Clear();
                listProjects();
            };
            btnOk.Click += delegate
            {
                if (File.Exists(tbCollection.Text) && lbProjects.SelectedItems.Count > 0)
                {
                    SelectedTeamProjectCollection = new TfsTeamProjectCollection(tbCollection.Text);
                    SelectedProjects = lbProjects.SelectedItems.Cast<string>().Select(name => new ProjectInfo(name)).ToArray();
                    window.DialogResult = true;
                }
            };
            return window.ShowDialog();
        }
    }
}
