using System.Collections.Generic;
using System;
using System.Xml;
using System.IO;

using TELNETRA.ZENDELIA.Security; //Used for file encryption.

namespace TELNETRA.Display.Windows.WPFModel
{
    /// <summary>
    /// Defines whether project info file or just the file with information on Recently Opened Projects.
    /// </summary>
    public class ProjectInfo
    {
        public enum DataPath { Recent, Projects, Settings, };

        private bool _is_modified;
        private string _projectname;
        private string _fullpath;
        private List<string> _sourcefiles; //File paths//
        private List<string> _activatedmetrics;

        public ProjectInfo()
        {
            this.ProjectName = "";
            this.ProjectFullPath = "";
            this.SourceFiles = new List<string>();
            this.ActivatedMetrics = new List<string>();
        }

        #region accessors
        public bool IsModified
        {
            get { return _is_modified; }
            set { _is_modified = value; }
        }

        public string ProjectName
        {
            get { return _projectname; }
            set { _projectname = value; }
        }

        public string ProjectFullPath
        {
            get { return _fullpath; }
            set { _fullpath = value; }
        }

        public List<string> SourceFiles
        {
            get { return _sourcefiles; }
            set { _sourcefiles = value; }
        }

        public List<string> ActivatedMetrics
        {
            get { return _activatedmetrics; }
            set { _activatedmetrics = value; }
        }

        #endregion

        public static string GetPath(DataPath dataPath)
        {
            //File Names//
            string dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\TELNETRA";

            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
                Directory.CreateDirectory(dataFolder + @"\Projects\");
                Directory.CreateDirectory(dataFolder + @"\Recent\");
                Directory.CreateDirectory(dataFolder + @"\Settings\");
            }

            switch (dataPath)
            {
                case DataPath.Projects:
                    dataFolder += @"\Projects\";
                    break;
                case DataPath.Recent:
                    dataFolder += @"\Recent\";
                    break;
                case DataPath.Settings:
                    dataFolder += @"\Settings\";
                    break;
            }

            return dataFolder;
        }

        /// <summary>
        /// Given a path will load in the project information stored from various save points. 
        /// </summary>
        /// <param name="path">The path to find the file</param>
        /// <returns>True if file is found, else false. If file is not found it creates it.</returns>
        public bool LoadProjectInfo(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            this.SourceFiles = new List<string>();
            this.ActivatedMetrics = new List<string>();

            if (System.IO.File.Exists(path))
            {
                doc.Load(path);

                if (doc.GetElementsByTagName("TELNETRAProject").Count == 0)
                    return false;

                LoadSources(doc.GetElementsByTagName("Sources")[0]);
                LoadActivatedMetrics(doc.GetElementsByTagName("MetricsChecked")[0]);
            }
            else //Need to build up base project xml as we save
            {
                string directory = System.IO.Path.GetDirectoryName(path);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                XmlNode baseNode = doc.CreateNode(XmlNodeType.Element, "TELNETRAProject", null);
                XmlAttribute nameAttribute = doc.CreateAttribute("name");
                nameAttribute.Value = this.ProjectName;
                baseNode.Attributes.Append(nameAttribute);
                doc.AppendChild(baseNode);

                doc.Save(path);
            }

            return true;
        }

        public void EncryptFile(string filename)
        {
            //Read file to string
            StreamReader r = new StreamReader(filename);
            string line = r.ReadToEnd();
            string encrypted = TELNETRA.ZENDELIA.Security.Cryptography.Encrypt(line, "<ENCRYPTION_KEY>");
            r.Close();

            //Get Rid of Copy
            System.IO.File.Delete(filename);

            //Write copy to file
            StreamWriter sw = System.IO.File.CreateText(filename);
            sw.Write(encrypted);
            sw.Close();
        }

        public void DecryptFile(string filename)
        {
            //Read file to string
            StreamReader r = new StreamReader(filename);
            string line = r.ReadToEnd();
            string unencrypted = TELNETRA.ZENDELIA.Security.Cryptography.Decrypt(line, "<ENCRYPTION_KEY>");
            r.Close();

            //Get Rid of Copy
            System.IO.File.Delete(filename);

            //Write copy to file
            StreamWriter sw = System.IO.File.CreateText(filename);
            sw.Write(unencrypted);
            sw.Close();

        }

        /// <summary>
        /// Saves a TELNETRA project to its current file path.
        /// </summary>
        /// <returns>True/False determined by sucessful saving</returns>
        public bool Save()
        {
            //Check to see if a save has happened from a load
            if ((ProjectFullPath.Length != 0) && System.IO.File.Exists(ProjectFullPath))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(ProjectFullPath);
                SaveXml(doc);
                doc.Save(ProjectFullPath);
                EncryptFile(ProjectFullPath);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves a TELNETRA project to a given file path.
        /// </summary>
        /// <returns>True/False determined by sucessful saving</returns>
        public bool SaveAs(string path)
        {
            //Check to see if a save has happened from a load
            if (!((path.Length != 0) && (ProjectFullPath.Length != 0) && System.IO.File.Exists(ProjectFullPath)))
            {
                return false;
            }

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(ProjectFullPath);

            if (System.IO.File.Exists(path))
            {
                System.IO.File.Delete(path);
            }
            SaveXml(doc);
            doc.Save(path);
            return true;
        }


        private void SaveXml(XmlDocument doc)
        {
            ReplaceSourceInfo(doc, doc.GetElementsByTagName("Sources")[0]); //Default Tags//
            ReplaceActivatedMetrics(doc, doc.GetElementsByTagName("MetricsChecked")[0]);
        }

        private void ReplaceSourceInfo(XmlDocument doc, XmlNode sourceNode)
        {
            //Create a node with a list of SourceFiles with a selected attribute, create a Sources node.
            if (sourceNode == null)
            {
                sourceNode = doc.CreateNode(XmlNodeType.Element, "Sources", null);
                XmlNode baseNode = doc.GetElementsByTagName("TELNETRAProject")[0];
                baseNode.AppendChild(sourceNode);
            }

            //Remove all the nodes and write out new ones.
            sourceNode.RemoveAll();
            foreach (string filePath in SourceFiles)
            {
                XmlNode node = doc.CreateNode(XmlNodeType.Element, "Source", null);
                XmlAttribute attribute = doc.CreateAttribute("value");
                node.Attributes.Append(attribute);
                attribute.Value = filePath;

                sourceNode.AppendChild(node);
            }
        }

        private void ReplaceActivatedMetrics(XmlDocument doc, XmlNode aMetrics)
        {
            //Create a node with a list of ActivatedMetrics with a value attribute, create a MetricsChecked node.
            if (aMetrics == null)
            {
                aMetrics = doc.CreateNode(XmlNodeType.Element, "MetricsChecked", null);
                XmlNode baseNode = doc.GetElementsByTagName("TELNETRAProject")[0];
                baseNode.AppendChild(aMetrics);
            }

            //Remove all the nodes and write out new ones.
            aMetrics.RemoveAll();
            foreach (string filePath in ActivatedMetrics)
            {
                XmlNode node = doc.CreateNode(XmlNodeType.Element, "MetricChecked", null);
                XmlAttribute attribute = doc.CreateAttribute("value");
                node.Attributes.Append(attribute);
                attribute.Value = filePath;

                aMetrics.AppendChild(node);
            }
        }

        private void LoadSources(XmlNode sourcesNode)
        {
            if (sourcesNode != null)
            {
                foreach (XmlNode node in sourcesNode.ChildNodes)
                {
                    this.SourceFiles.Add(node.Attributes[0].Value);
                }
            }
        }

        private void LoadActivatedMetrics(XmlNode aMetricsNode)
        {
            if (aMetricsNode != null)
            {
                foreach (XmlNode node in aMetricsNode)
                {
                    this.ActivatedMetrics.Add(node.Attributes[0].Value);
                }
            }
        }
    }
}
