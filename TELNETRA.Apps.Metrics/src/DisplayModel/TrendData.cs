/*
 * Holds one named metric trend, a list of time-stamped float values plus name, file and location
 * strings, and saves it to or loads it from an XML file with the data contract serializer.
 * WriteObject stores the current instance, while ReadObject builds and returns a separate instance
 * from a file and leaves the one it is called on unchanged. Only members marked DataMember take
 * part, so a new property needs that attribute to survive a round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml;
using System.Xml.Serialization;

namespace TELNETRA.Apps.Metrics.DisplayModel
{
    [DataContract]
    public class TrendData
    {
        string _trendName;
        string _trendFileName;
        string _metric;
        string _metricLoc;
        List<KeyValuePair<DateTime, float>> _metricData;

        /// <summary>
        /// Starts every string as empty and the list as empty, so a fresh instance has no null
        /// members.
        /// </summary>
        public TrendData()
        {
            TrendFileName = string.Empty;
            TrendName = string.Empty;
            Metric = string.Empty;
            MetricLoc = string.Empty;
            MetricData = new List<KeyValuePair<DateTime, float>>();
        }

        [DataMember]
        public String TrendName
        {
            get { return _trendName; }
            set { _trendName = value; }
        }
        [DataMember]
        public String TrendFileName
        {
            get { return _trendFileName; }
            set { _trendFileName = value; }
        }

        [DataMember]
        public String Metric
        {
            get { return _metric; }
            set { _metric = value; }
        }

        [DataMember]
        public String MetricLoc
        {
            get { return _metricLoc; }
            set { _metricLoc = value; }
        }

        /// <summary>
        /// Each pair is a timestamp and its value; the list is written in its stored order and is
        /// not sorted here.
        /// </summary>
        [DataMember]
        public List<KeyValuePair<DateTime, float>> MetricData
        {
            get { return _metricData; }
            set { _metricData = value; }
        }

        public void WriteObject(String fileName)
        {
            // FileMode.Create truncates an existing file, so its previous contents are replaced.
            FileStream fs = new FileStream(fileName, FileMode.Create);

            DataContractSerializer ser =
                 new DataContractSerializer(typeof(TrendData));

            ser.WriteObject(fs, this);

            fs.Close();

        }
        public TrendData ReadObject(String fileName)
        {
            Console.WriteLine("Deserializing an instance of the object.");
            using (FileStream fs = new FileStream(fileName,
            FileMode.Open))
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fs, new XmlDictionaryReaderQuotas()))
            {
                // Passing true to ReadObject makes the serializer check that the root element
                // matches the TrendData contract name and namespace before reading.
                DataContractSerializer ser = new DataContractSerializer(typeof(TrendData));

                // Deserialize the data and read it from the instance.
                return (TrendData)ser.ReadObject(reader, true);
            }
        }
    }
}
