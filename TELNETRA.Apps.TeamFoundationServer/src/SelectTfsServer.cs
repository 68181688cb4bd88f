using System;
using System.Windows;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using Microsoft.TeamFoundation.Server;
using System.Threading.Tasks;
using TELNETRA.Apps.ProjectManagement;
using TELNETRA.Apps.TeamFoundationServer.Model;
using Task = TELNETRA.ZENDELIA.Model.Management.Task;

namespace TELNETRA.Apps.TeamFoundationServer
{
    /// <summary>
    /// Lets the user choose a team project collection and projects with the standard picker dialog.
    /// </summary>
    public class SelectTfsServer
    {
        /// <summary>
        /// The TFS items helpful data structure
        /// </summary>
        TFSItems mTfsItems = new TFSItems();

        /// <summary>
        /// This method connects to TFS server using the Team Project Picker visual studio provided form.
        /// </summary>
        /// <returns>The TFSItems Data Structure.</returns>
        public TFSItems Connect()
        {
            try
            {
                TeamProjectPicker tpp = new TeamProjectPicker();
                tpp.ShowDialog();
                if (tpp.SelectedTeamProjectCollection != null)
                {
                    mTfsItems.TFSProjectCollection = tpp.SelectedTeamProjectCollection;
                    mTfsItems.TFSProjects = tpp.SelectedProjects;
                    return mTfsItems;
                }
                // A cancelled picker, or one with no collection chosen, returns null; callers must
                // check for it.
                return null;
            }
            catch (Exception e)
            {
                // The error is shown to the user and then rethrown, so the caller still has to
                // handle it.
                MessageBox.Show(e.Message);
                throw;
            }
        }
    }
}
