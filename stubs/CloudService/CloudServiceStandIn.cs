// Stand-in for the TELNETRA cloud service behind ICSMSCloudService, which cannot be had here.
// It serves the two operations the program calls, ConnectToDatabase and QueryDatabase, as SOAP 1.1
// over HTTP on the loopback address and port it is started with. The connection string's
// Initial Catalog names a SQLite database file in the folder it is given; QueryDatabase runs its
// SQL on the database that ConnectToDatabase opened last.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Data.Sqlite;

namespace TELNETRA.CloudService.StandIn
{
    public sealed class CloudServiceStandIn : IDisposable
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Tempuri = "http://tempuri.org/";
        private readonly HttpListener mListener = new HttpListener();
        private readonly string mFolder;
        private SqliteConnection mDatabase;

        /// <summary>Starts serving at http://address:port/ with the databases of the folder.</summary>
        public CloudServiceStandIn(string address, int port, string folder)
        {
            mFolder = folder;
            Address = "http://" + address + ":" + port + "/";
            mListener.Prefixes.Add(Address);
            mListener.Start();
            Task.Run(Serve);
        }

        public string Address { get; }

        private async Task Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try { context = await mListener.GetContextAsync(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            try
            {
                XElement call = XDocument.Load(context.Request.InputStream).Root.Element(XName.Get("Body", Soap)).Elements().First();
                string operation = call.Name.LocalName;
                if (operation == "ConnectToDatabase")
                    body = Envelope(operation, Connect((string)call.Element(XName.Get("connectionString", Tempuri))));
                else if (operation == "QueryDatabase")
                    body = Envelope(operation, Query((string)call.Element(XName.Get("sqlCommand", Tempuri))));
                else
                    throw new NotSupportedException(operation + " is not served");
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = 500;
                body = "<s:Envelope xmlns:s=\"" + Soap + "\"><s:Body><s:Fault><faultcode>s:Server</faultcode><faultstring>"
                    + SecurityElement.Escape(ex.Message) + "</faultstring></s:Fault></s:Body></s:Envelope>";
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>Opens the database file that Initial Catalog names; a missing file does not open.</summary>
        private bool Connect(string connectionString)
        {
            DbConnectionStringBuilder settings = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string file = Path.Combine(mFolder, Convert.ToString(settings["Initial Catalog"]));
            mDatabase?.Dispose();
            mDatabase = null;
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Mode = SqliteOpenMode.ReadWrite }.ToString());
            try
            {
                connection.Open();
            }
            catch (SqliteException)
            {
                connection.Dispose();
                return false;
            }
            mDatabase = connection;
            return true;
        }

        /// <summary>Runs the SQL it is sent and returns the rows, each an array of its values as text.</summary>
        private object[] Query(string sql)
        {
            if (mDatabase == null)
                throw new InvalidOperationException("No database is connected.");
            List<object> rows = new List<object>();
            using (SqliteCommand command = new SqliteCommand(sql, mDatabase))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string[] row = new string[reader.FieldCount];
                    for (int i = 0; i < row.Length; i++)
                        row[i] = reader.IsDBNull(i) ? null : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
                    rows.Add(row);
                }
            }
            return rows.ToArray();
        }

        private static string Envelope(string operation, object result)
        {
            StringBuilder xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("s", "Envelope", Soap);
                writer.WriteStartElement("s", "Body", Soap);
                writer.WriteStartElement(operation + "Response", Tempuri);
                Type declared = result is bool ? typeof(bool) : typeof(object);
                new DataContractSerializer(declared, operation + "Result", Tempuri, new[] { typeof(object[]), typeof(string[]) }).WriteObject(writer, result);
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return xml.ToString();
        }

        public void Dispose()
        {
            mListener.Close();
            mDatabase?.Dispose();
        }
    }
}
