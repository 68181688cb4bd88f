using System;
using System.Net.Http;
using System.Security;
using System.Text;

namespace TELNETRA.ZENDELIA.API.Service
{
    /// <summary>
    /// Calls one operation of a SOAP 1.1 web service by its names and returns the answer's text.
    /// The arguments go in their order as arg0, arg1, ...
    /// </summary>
    internal class WsProxy
    {
        public object CallWebService(string serviceUrl, string serviceName, string methodName, object[] args)
        {
            StringBuilder parameters = new StringBuilder();
            for (int i = 0; i < args.Length; i++)
            {
                parameters.Append("<arg" + i + ">" + SecurityElement.Escape(Convert.ToString(args[i])) + "</arg" + i + ">");
            }
            string envelope = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body><" + methodName
                + " xmlns=\"http://tempuri.org/\">" + parameters + "</" + methodName + "></s:Body></s:Envelope>";
            using (HttpClient http = new HttpClient())
            {
                StringContent content = new StringContent(envelope, Encoding.UTF8, "text/xml");
                content.Headers.Add("SOAPAction", "\"http://tempuri.org/" + serviceName + "/" + methodName + "\"");
                HttpResponseMessage response = http.PostAsync(serviceUrl, content).Result;
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().Result;
            }
        }
    }
}
