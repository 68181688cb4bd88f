using System;
using System.Data;
using System.Collections.Generic;
using TELNETRA.ZENDELIA.Model.Management;
using TELNETRA.ZENDELIA.Model;

namespace TELNETRA.ZENDELIA.API.Service
{
    /// <summary>
    /// UpdateRecieved: event for sending updates to right handlers when update is recieved from server.
    /// </summary>
    public delegate void UpdateRecievedHandler();

    /// <summary>
    /// ChangedPollingTime: event for handling a request to change polling time on the server. 
    /// </summary>
    public delegate void ChangedPollingTimeHandler();

    /// <summary>
    /// ChangedProjectNotifications: handles notificaiton changes on the server
    /// </summary>
    public delegate void ChangedProjectNotificationsHandler(bool DailyNotification,DateTime timeToNotify);

    /// <summary>
    /// ChangedServerInformation: Handles change request for server information
    /// </summary>
    public delegate void ChangedServerInfoHandler();

    /// <summary>
    /// SendUpdateHandler: handles update requests from client.
    /// </summary>
    public delegate void SendUpdateHandler(List<Project> projectData, List<MetricResults> metricsResults, List<Sources> sources,List<DataSet> appSpecific);

}
