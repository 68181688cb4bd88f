#pragma warning disable 1591

/// <summary>
/// Represents the connection to a WCF server and propagates calls 
/// </summary>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class TELNETRACloudServiceClient : System.ServiceModel.ClientBase<ICSMSCloudService>, ICSMSCloudService {
    public TELNETRACloudServiceClient() {
    }
    
    public TELNETRACloudServiceClient(string endpointConfigurationName) : 
            this() {
    }
    
    public TELNETRACloudServiceClient(string endpointConfigurationName, string remoteAddress) : 
            base(new System.ServiceModel.BasicHttpBinding(), new System.ServiceModel.EndpointAddress(remoteAddress)) {
    }
    
    public TELNETRACloudServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(new System.ServiceModel.BasicHttpBinding(), remoteAddress) {
    }
    
    public TELNETRACloudServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }
    
    public string GetData(int value) {
        return base.Channel.GetData(value);
    }
    
    public System.Threading.Tasks.Task<string> GetDataAsync(int value) {
        return base.Channel.GetDataAsync(value);
    }
    
    public TELNETRA.Service.WCF.CloudService.CompositeType GetDataUsingDataContract(TELNETRA.Service.WCF.CloudService.CompositeType composite) {
        return base.Channel.GetDataUsingDataContract(composite);
    }
    
    public System.Threading.Tasks.Task<TELNETRA.Service.WCF.CloudService.CompositeType> GetDataUsingDataContractAsync(TELNETRA.Service.WCF.CloudService.CompositeType composite) {
        return base.Channel.GetDataUsingDataContractAsync(composite);
    }
    
    public bool ConnectToDatabase(string connectionString, string encryptedPassword) {
        return base.Channel.ConnectToDatabase(connectionString, encryptedPassword);
    }
    
    public System.Threading.Tasks.Task<bool> ConnectToDatabaseAsync(string connectionString, string encryptedPassword) {
        return base.Channel.ConnectToDatabaseAsync(connectionString, encryptedPassword);
    }
    
    public object QueryDatabase(string sqlCommand) {
        return base.Channel.QueryDatabase(sqlCommand);
    }
    
    public System.Threading.Tasks.Task<object> QueryDatabaseAsync(string sqlCommand) {
        return base.Channel.QueryDatabaseAsync(sqlCommand);
    }
    
    public object FireNotification() {
        return base.Channel.FireNotification();
    }
    
    public System.Threading.Tasks.Task<object> FireNotificationAsync() {
        return base.Channel.FireNotificationAsync();
    }
    
    public TELNETRA.ZENDELIA.Model.Sources[] FireCalcMetrics() {
        return base.Channel.FireCalcMetrics();
    }
    
    public System.Threading.Tasks.Task<TELNETRA.ZENDELIA.Model.Sources[]> FireCalcMetricsAsync() {
        return base.Channel.FireCalcMetricsAsync();
    }
    
    public TELNETRA.ZENDELIA.Model.MetricResults[] CalculatedMetrics() {
        return base.Channel.CalculatedMetrics();
    }
    
    public System.Threading.Tasks.Task<TELNETRA.ZENDELIA.Model.MetricResults[]> CalculatedMetricsAsync() {
        return base.Channel.CalculatedMetricsAsync();
    }
    
    public bool SetNotifications(object[] Notifications) {
        return base.Channel.SetNotifications(Notifications);
    }
    
    public System.Threading.Tasks.Task<bool> SetNotificationsAsync(object[] Notifications) {
        return base.Channel.SetNotificationsAsync(Notifications);
    }
    
    public bool SetClientFireMetrics(TELNETRA.ZENDELIA.Model.Sources[] Sources, System.DateTime[] Schedule) {
        return base.Channel.SetClientFireMetrics(Sources, Schedule);
    }
    
    public System.Threading.Tasks.Task<bool> SetClientFireMetricsAsync(TELNETRA.ZENDELIA.Model.Sources[] Sources, System.DateTime[] Schedule) {
        return base.Channel.SetClientFireMetricsAsync(Sources, Schedule);
    }
    
    public bool SetServerFireMetrics(TELNETRA.ZENDELIA.Model.Sources[] Sources, string[] MetricNames) {
        return base.Channel.SetServerFireMetrics(Sources, MetricNames);
    }
    
    public System.Threading.Tasks.Task<bool> SetServerFireMetricsAsync(TELNETRA.ZENDELIA.Model.Sources[] Sources, string[] MetricNames) {
        return base.Channel.SetServerFireMetricsAsync(Sources, MetricNames);
    }
}
#pragma warning restore 1591
