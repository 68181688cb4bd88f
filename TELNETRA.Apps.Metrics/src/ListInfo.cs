/*
 * Plain property holders with no behaviour of their own: ListInfo pairs a key and class string
 * with a list of option strings, and Scripts records a script with its author, publisher, file
 * location and a run flag.
 */
using System.Collections.Generic;

namespace TELNETRA.Apps.Metrics
{
    public class ListInfo
    {
        string _key;
        string _class;
        List<string> _listOptions;     

        /// <summary>
        /// Only ListOptions is created here; Key and Class stay null until set.
        /// </summary>
        public ListInfo()
        {

            ListOptions = new List<string>();

        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string Class
        {
            get { return _class; }
            set { _class = value; }
        }

        public List<string> ListOptions
        {
            get { return _listOptions; }
            set { _listOptions = value; }
        }
       

    }

    /// <summary>
    /// Has no constructor, so all strings start null and RunScript starts false.
    /// </summary>
    public class Scripts
    {
        string _script;
        string _author;
        string _publisher;
        string _fileLoc;
        bool _runScript;

        public string Script
        {
            get { return _script; }
            set { _script = value; }
        }

        public string Author
        {
            get { return _author; }
            set { _author = value; }
        }

        public string Publisher
        {
            get { return _publisher; }
            set { _publisher = value; }
        }

        public string FileLocation
        {
            get { return _fileLoc; }
            set { _fileLoc = value; }
        }

        public bool RunScript
        {
            get { return _runScript; }
            set { _runScript = value; }
        }
    }
}
