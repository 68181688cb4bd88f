namespace TELNETRA.Service.WCF.CloudService {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CompositeType", Namespace="http://schemas.datacontract.org/2004/07/TELNETRA.Service.WCF.CloudService")]
    public class CompositeType : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private bool BoolValueField;
        
        private string StringValueField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool BoolValue {
            get {
                return this.BoolValueField;
            }
            set {
                this.BoolValueField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StringValue {
            get {
                return this.StringValueField;
            }
            set {
                this.StringValueField = value;
            }
        }
    }
}


[System.ServiceModel.ServiceContractAttribute(ConfigurationName="ICSMSCloudService")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface ICSMSCloudService {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/GetData", ReplyAction="http://tempuri.org/ICSMSCloudService/GetDataResponse")]
    string GetData(int value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/GetData", ReplyAction="http://tempuri.org/ICSMSCloudService/GetDataResponse")]
    System.Threading.Tasks.Task<string> GetDataAsync(int value);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/GetDataUsingDataContract", ReplyAction="http://tempuri.org/ICSMSCloudService/GetDataUsingDataContractResponse")]
    TELNETRA.Service.WCF.CloudService.CompositeType GetDataUsingDataContract(TELNETRA.Service.WCF.CloudService.CompositeType composite);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/GetDataUsingDataContract", ReplyAction="http://tempuri.org/ICSMSCloudService/GetDataUsingDataContractResponse")]
    System.Threading.Tasks.Task<TELNETRA.Service.WCF.CloudService.CompositeType> GetDataUsingDataContractAsync(TELNETRA.Service.WCF.CloudService.CompositeType composite);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/ConnectToDatabase", ReplyAction="http://tempuri.org/ICSMSCloudService/ConnectToDatabaseResponse")]
    bool ConnectToDatabase(string connectionString, string encryptedPassword);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/ConnectToDatabase", ReplyAction="http://tempuri.org/ICSMSCloudService/ConnectToDatabaseResponse")]
    System.Threading.Tasks.Task<bool> ConnectToDatabaseAsync(string connectionString, string encryptedPassword);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/QueryDatabase", ReplyAction="http://tempuri.org/ICSMSCloudService/QueryDatabaseResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.ZENDELIA.Model.MetricResults))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.ZENDELIA.Model.MetricResults[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(string[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.DateTime[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.ZENDELIA.Model.Sources))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.ZENDELIA.Model.Sources[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.Service.WCF.CloudService.CompositeType))]
    object QueryDatabase(string sqlCommand);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/QueryDatabase", ReplyAction="http://tempuri.org/ICSMSCloudService/QueryDatabaseResponse")]
    System.Threading.Tasks.Task<object> QueryDatabaseAsync(string sqlCommand);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/FireNotification", ReplyAction="http://tempuri.org/ICSMSCloudService/FireNotificationResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.ZENDELIA.Model.MetricResults))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.ZENDELIA.Model.MetricResults[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(string[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.DateTime[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.ZENDELIA.Model.Sources))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.ZENDELIA.Model.Sources[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.Service.WCF.CloudService.CompositeType))]
    object FireNotification();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/FireNotification", ReplyAction="http://tempuri.org/ICSMSCloudService/FireNotificationResponse")]
    System.Threading.Tasks.Task<object> FireNotificationAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/FireCalcMetrics", ReplyAction="http://tempuri.org/ICSMSCloudService/FireCalcMetricsResponse")]
    TELNETRA.ZENDELIA.Model.Sources[] FireCalcMetrics();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/FireCalcMetrics", ReplyAction="http://tempuri.org/ICSMSCloudService/FireCalcMetricsResponse")]
    System.Threading.Tasks.Task<TELNETRA.ZENDELIA.Model.Sources[]> FireCalcMetricsAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/CalculatedMetrics", ReplyAction="http://tempuri.org/ICSMSCloudService/CalculatedMetricsResponse")]
    TELNETRA.ZENDELIA.Model.MetricResults[] CalculatedMetrics();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/CalculatedMetrics", ReplyAction="http://tempuri.org/ICSMSCloudService/CalculatedMetricsResponse")]
    System.Threading.Tasks.Task<TELNETRA.ZENDELIA.Model.MetricResults[]> CalculatedMetricsAsync();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/SetNotifications", ReplyAction="http://tempuri.org/ICSMSCloudService/SetNotificationsResponse")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.ZENDELIA.Model.MetricResults))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.ZENDELIA.Model.MetricResults[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(string[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.DateTime[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.ZENDELIA.Model.Sources))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.ZENDELIA.Model.Sources[]))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TELNETRA.Service.WCF.CloudService.CompositeType))]
    bool SetNotifications(object[] Notifications);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/SetNotifications", ReplyAction="http://tempuri.org/ICSMSCloudService/SetNotificationsResponse")]
    System.Threading.Tasks.Task<bool> SetNotificationsAsync(object[] Notifications);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/SetClientFireMetrics", ReplyAction="http://tempuri.org/ICSMSCloudService/SetClientFireMetricsResponse")]
    bool SetClientFireMetrics(TELNETRA.ZENDELIA.Model.Sources[] Sources, System.DateTime[] Schedule);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/SetClientFireMetrics", ReplyAction="http://tempuri.org/ICSMSCloudService/SetClientFireMetricsResponse")]
    System.Threading.Tasks.Task<bool> SetClientFireMetricsAsync(TELNETRA.ZENDELIA.Model.Sources[] Sources, System.DateTime[] Schedule);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/SetServerFireMetrics", ReplyAction="http://tempuri.org/ICSMSCloudService/SetServerFireMetricsResponse")]
    bool SetServerFireMetrics(TELNETRA.ZENDELIA.Model.Sources[] Sources, string[] MetricNames);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICSMSCloudService/SetServerFireMetrics", ReplyAction="http://tempuri.org/ICSMSCloudService/SetServerFireMetricsResponse")]
    System.Threading.Tasks.Task<bool> SetServerFireMetricsAsync(TELNETRA.ZENDELIA.Model.Sources[] Sources, string[] MetricNames);
}
