/*
 * Keeps a most-recent-first list of project paths in memory and mirrors it to recent.telnetra in
 * the Recent data folder. LoadRecent fills the list from the file once and then serves the cached
 * list. InsertUpdateRecent moves or adds a path at the front, and RefreshRecent then rewrites the
 * whole file. Call LoadRecent first, because saving writes only the in-memory list and would drop
 * entries that were never loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
namespace TELNETRA.Display.Windows.WPFModel
{
    public class RecentProjects
    {
        /// <summary>
        /// Inserting trims at MAX_RECENT - 1, so InsertUpdateRecent keeps at most ten paths.
        /// </summary>
        private const int MAX_RECENT = 11;
        private List<string> mRecentProjs;
        public RecentProjects()
        {
            mRecentProjs = new List<string>(MAX_RECENT);
        }
        /// <summary>
        /// Loads recent from files and returns the list.
        /// </summary>
        public List<string> LoadRecent()
        {
            // A non-empty list means the file was already read or paths were inserted, so the file
            // is not read again; an empty list with no file returns null rather than an empty
            // list.
            if (mRecentProjs.Count == 0)
            {
                string recentPath = ProjectInfo.GetPath(ProjectInfo.DataPath.Recent);
                recentPath += @"recent.telnetra";
                XmlDocument recent = new XmlDocument();
                recent.XmlResolver = null;

                if (File.Exists(recentPath))
                {
                    recent.Load(recentPath);

                    XmlNode xml = recent.GetElementsByTagName("RecentProjects")[0];

                    foreach (XmlNode node in xml.ChildNodes)
                    {
                        // The first attribute of each child is taken as the path, and repeated
                        // paths are skipped.
                        if (!mRecentProjs.Contains(node.Attributes[0].Value))
                        {
                            mRecentProjs.Add(node.Attributes[0].Value);
                        }
                    }
                    return mRecentProjs;
                }
                else
                    return null;
            }
            else
            {
                return mRecentProjs;
            }
        }
        /// <summary>
        /// Inserts a new recent path into list
        /// </summary>
        /// <param name="path"></param>
        public void InsertUpdateRecent(string path)
        {
            // An existing path moves to the front without changing the count, e.g. [A, B, C] with
            // B becomes [B, A, C].
            if (mRecentProjs.Contains(path))
            {
                mRecentProjs.Remove(path);
                mRecentProjs.Insert(0, path);
            }
            else
            {
                // At ten entries the last, oldest path is dropped before the new one goes in, so
                // the count stays at ten.
                if (mRecentProjs.Count == (MAX_RECENT - 1))
                {
                    mRecentProjs.RemoveAt(mRecentProjs.Count - 1);
                    mRecentProjs.Insert(0, path);
                }
                else
                {
                    mRecentProjs.Insert(0, path);
                }
            }
            RefreshRecent();
        }

        private void RefreshRecent(XmlDocument doc = null)
        {
            string path = ProjectInfo.GetPath(ProjectInfo.DataPath.Recent);
            path += @"recent.telnetra";
            if (doc == null)
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;
                if (File.Exists(path))
                {
                    doc.Load(path);
                }
                else
                {
                    // Removing the file name leaves the folder, which is created so that the first
                    // save has somewhere to write.
                    if (!Directory.Exists(path.Replace(@"recent.telnetra", "")))
                    {
                        Directory.CreateDirectory(path.Replace(@"recent.telnetra", ""));
                    }
                    XmlNode node = doc.CreateNode(XmlNodeType.Element, "RecentProjects", null);
                    doc.AppendChild(node);
                }
            }

            XmlNode projs = doc.GetElementsByTagName("RecentProjects")[0];
            // Clearing the root and rewriting every entry makes the file match the in-memory order
            // exactly.
            projs.RemoveAll();
            foreach (string recentProject in mRecentProjs)
            {
                XmlNode proj = doc.CreateNode(XmlNodeType.Element, "RecentProject", null);
                XmlAttribute attr = doc.CreateAttribute("path");
                attr.Value = recentProject;
                proj.Attributes.Append(attr);
                projs.AppendChild(proj);
            }

            doc.Save(path);
        }

    }
}
