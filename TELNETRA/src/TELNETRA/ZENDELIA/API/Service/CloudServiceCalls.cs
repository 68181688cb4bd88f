/*
 * Wraps outbound calls: a generic web service call through WsProxy, and database connect and query
 * calls to the cloud service client over a basic HTTP binding, with a new client opened and closed
 * for each call.
 */
namespace TELNETRA.ZENDELIA.API.Service
{
    internal class CloudServiceCalls
    {
        private WsProxy mWebServiceProxy;

        /// <summary>The address of the cloud service, from the settings' ServerLocation.</summary>
        public string ServerLocation { get; set; }

        public CloudServiceCalls()
        {
            mWebServiceProxy = new WsProxy();
        }

        /// <summary>
        /// Passes the URL, service, method and arguments straight to WsProxy and returns its
        /// result.
        /// </summary>
        public object ConnectToWebService(string serviceUrl, string serviceName, string methodName, object[] args)
        {
            return mWebServiceProxy.CallWebService(serviceUrl, serviceName, methodName, args);
        }

        public bool ConnectToDatabase(string connectionString, string encryptedPassword)
        {
            // ServerLocation is read on each call, so a changed address takes effect on the next
            // call.
            TELNETRACloudServiceClient client = new TELNETRACloudServiceClient(new System.ServiceModel.BasicHttpBinding(), new System.ServiceModel.EndpointAddress(ServerLocation));
            client.Open();
            bool connected = client.ConnectToDatabase(connectionString, encryptedPassword);
            client.Close();
            return connected;
        }

        public object QueryDatabase(string query)
        {
            TELNETRACloudServiceClient client = new TELNETRACloudServiceClient(new System.ServiceModel.BasicHttpBinding(), new System.ServiceModel.EndpointAddress(ServerLocation));
            client.Open();
            object result = client.QueryDatabase(query);
            client.Close();
            return result;
        }
    }
}
