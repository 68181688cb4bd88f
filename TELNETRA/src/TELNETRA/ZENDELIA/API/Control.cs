/*
 * Serves as the single entry point the host uses to load source files, parse them, run Python
 * scripts over the parsed model and collect the metrics those scripts report. Load_File and
 * Load_Files sort paths by extension into C# and VB queues. Parse_All_Files parses each queued
 * file in parallel with its own Operations, merges each file's namespaces into the shared operator
 * for its language, then runs a second pass over them. Get_Code_Model flattens nested classes and
 * structs into their namespaces, Store_Results fills _customMetrics, and Generate_CSV writes those
 * metrics out. Initialize empties the queues and metrics so a new run can start.
 */
using TELNETRA.ZENDELIA.API.Messaging;
using TELNETRA.ZENDELIA.Controller;
using TELNETRA.ZENDELIA.Model;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace TELNETRA.ZENDELIA.API
{
    /// <summary>
    /// This is the main class to call into the SDK from the TELNETRA application
    /// </summary>
    public class Control
    {
        #region Members

        /// <summary>
        /// Categories Load_Files sorts paths into; getFileType maps an extension to one of them,
        /// with Invalid for anything it does not recognise.
        /// </summary>
        private enum FileType
        {
            Java,
            CSharp,
            CPlusPlus,
            VB,
            Invalid
        }

        /// <summary>
        /// The shared instance, created on the first call to Instance() and returned by every later
        /// call.
        /// </summary>
        private static Control _instance = null;
        /// <summary>
        /// One stored metric value: the element name it was calculated on, the number, and that
        /// element's Source.
        /// </summary>
        public class Results
        {
            public string CalculatedOn { get; set; }
            public float Value { get; set; }
            public string Source { get; set; }

            public Results(string calculatedOn, float value, string source)
            {
                this.CalculatedOn = calculatedOn;
                this.Value = value;
                this.Source = source;
            }
        }

        private bool mSetAllowErrors = false;
        /// <summary>
        /// Parse_All_Files copies this flag onto both shared operators and onto each per-file
        /// operator as the file is parsed, so a change affects the next parse, not one already
        /// done.
        /// </summary>
        public bool SetAllowErrors
        { 
            get
            {
                return mSetAllowErrors;
            }
            set
            {
                if (mSetAllowErrors != value)
                {
                    mSetAllowErrors = value;
                }
            }
        }

        /// <summary>
        /// The PushStatus and ParserError handlers are checked for null before each use, so
        /// progress and errors are reported only when the host has subscribed.
        /// </summary>
        private Messaging.Events mMessagingEvents = Messaging.Events.Instance;
        /// <summary>
        /// Paths waiting to be parsed, grouped by language; Load_Files appends to them and
        /// Initialize empties the C# and VB lists.
        /// </summary>
        private List<string> _javaFiles = null;
        private List<string> _cppFiles = null;
        private List<string> _cSharpFiles = null;
        private List<string> _vBasicFiles = null;
        /// <summary>
        /// Lower-cased metric name, then element name, then result; both levels are SortedLists, so
        /// Generate_CSV emits rows sorted by metric and then by element.
        /// </summary>
        internal SortedList<string, SortedList<string, Results>> _customMetrics = null;
        /// <summary>
        /// Shared operators that hold the parsed namespaces of every file in AllCodeContainer,
        /// keyed by file path, and that run the second pass over them.
        /// </summary>
        private Operations _cSharpOperator = null;
        private Operations _vBasicOperator = null;
        /// <summary>
        /// Python runtime, engine and scope, created together on the first Execute_Script call. The
        /// scope is reused, so names one script defines stay visible to later scripts.
        /// </summary>
        private ScriptRuntime _runtime;
        private ScriptEngine _pyEngine = null;
        private ScriptScope _pyScope = null;
        /// <summary>
        /// Its Stopped flag is polled during parsing to end the loops early and to skip the second
        /// pass.
        /// </summary>
        private ControlParser _controlParser = ControlParser.Instance();
        private TextWriter errorWriter = Console.Error;

        public SortedList<string, SortedList<string, Results>> CustomMetrics
        {
            get
            {
                return this._customMetrics;
            }
        }
        #endregion Members

        /// <summary>
        /// Private, so Instance() is the only way to get a Control; it starts with empty file
        /// queues and metrics.
        /// </summary>
        private Control()
        {
            this.Initialize();
        }

        public static Control Instance()
        {
            if (_instance == null)
            {
                _instance = new Control();
            }

            return _instance;
        }

        /// <summary>
        /// Initializes vector before calling Load_File or Load_Files
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            bool rv = false;
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();

                // Operators are created only once and kept across calls; Parse_All_Files calls
                // Initialize on them before each parse.
                if (this._cSharpOperator == null)
                {
                    this._cSharpOperator = new Operations(SourceType.CSharp);
                }

                if (this._vBasicOperator == null)
                {
                    this._vBasicOperator = new Operations(SourceType.VB);
                }

                // Clearing drops files queued by earlier Load_Files calls, so Load_Files must be
                // called after Initialize and not before it.
                if (this._cSharpFiles == null)
                {
                    this._cSharpFiles = new List<string>();
                }
                else
                {
                    this._cSharpFiles.Clear();
                }

                if (this._vBasicFiles == null)
                {
                    this._vBasicFiles = new List<string>();
                }
                else
                {
                    this._vBasicFiles.Clear();
                }

                if (this._customMetrics == null)
                {
                    this._customMetrics = new SortedList<string, SortedList<string, Results>>();
                }
                else
                {
                    this._customMetrics.Clear();
                }

                // rv stays false only if a step above throws; the exception goes to errorWriter
                // and is not rethrown.
                rv = true;
            }
            catch (Exception e)
            {
                errorWriter.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
            }

            return rv;
        }

        /// <summary>
        /// Loads a source file into internal representation for processing.
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <returns></returns>
        public bool Load_File(string sourceFile)
        {
            List<string> sourceFileList = new List<string>();
            sourceFileList.Add(sourceFile);

            return Load_Files(sourceFileList);
        }

        /// <summary>
        /// Loads source files into internal representation for processing.
        /// </summary>
        /// <param name="sourceFileList"></param>
        /// <returns></returns>
        public bool Load_Files(List<string> sourceFileList)
        {
            // Paths are sorted into local lists first and copied into the fields only when every
            // path passes, so a batch with one bad entry queues nothing. For example, [a.cs,
            // b.txt] returns false and a.cs is not queued.
            bool rv = true;
            FileType fileType;
            List<string> javaFileList = new List<string>();
            List<string> cppFileList = new List<string>();
            List<string> cSharpFileList = new List<string>();
            List<string> vbFileList = new List<string>();

            foreach (string sourceFile in sourceFileList)
            {
                // The first missing path ends the scan.
                if (!File.Exists(sourceFile))
                {
                    rv = false;
                    break;
                }

            fileType = getFileType(Path.GetExtension(sourceFile));

                if (fileType == FileType.Java)
                {
                    javaFileList.Add(sourceFile);
                }
                else
                if (fileType == FileType.CSharp)
                {
                    cSharpFileList.Add(sourceFile);
                }
                else
                if (fileType == FileType.CPlusPlus)
                {
                    cppFileList.Add(sourceFile);
                }
                else
                if (fileType == FileType.VB)
                {
                    vbFileList.Add(sourceFile);
                }
                else
                {
                    rv = false;
                    break;
                }
            }

            // Appends to the paths from earlier calls; they stay queued until Initialize clears
            // them.
            if (rv)
            {
                _cSharpFiles.AddRange(cSharpFileList);
                _vBasicFiles.AddRange(vbFileList);
            }
            return rv;
        }

        /// <summary>
        /// Parses all the source files that are loaded into the vector.
        /// </summary>
        /// <returns></returns>
        public bool Parse_All_Files()
        {
            // obj guards iteration and the shared AllCodeContainer, which the parallel loop bodies
            // update.
            object obj = new object();
            bool rv = true;
            string sourceCode;

            _cSharpOperator.Initialize();
            _vBasicOperator.Initialize();

            int iteration = 0;

            // Each C# file is parsed on its own thread by its own Operations, so parses share no
            // parser state; only the merge into _cSharpOperator is serialized, by the lock.
            System.Threading.Tasks.Parallel.ForEach(_cSharpFiles, (s, loopState) =>
            {
                var sr = new StreamReader(s);
                sourceCode = sr.ReadToEnd();
                sr.Close();

                Operations cSharpOperator = new Operations(SourceType.CSharp);
                cSharpOperator.Initialize();
                // The chained assignment sets AllowErrors on both the per-file and the shared
                // operator from mSetAllowErrors.
                cSharpOperator.AllowErrors = _cSharpOperator.AllowErrors = mSetAllowErrors;
                ParsingResults result = cSharpOperator.ParseCSharpRoslyn(s);
                // A failed file clears rv and is reported on the console, but parsing goes on and
                // the file's CodeContainer is still merged below.
                if (result != ParsingResults.Success)
                {
                    rv = false;
                    Console.WriteLine("Problem parsing " + Path.GetFileName(s));
                }

                if (mMessagingEvents.PushStatus != null)
                {
                    StatusUpdate statusUpdate = new StatusUpdate();
                    // The Stopped check sits inside the PushStatus test, so without a status
                    // handler every file is parsed. Break keeps later files from starting, while
                    // files already in progress still finish and merge.
                    if (this._controlParser.Stopped)
                    {
                        statusUpdate.StatusName = "Stopped";
                        statusUpdate.Progress = 100;
                        this.mMessagingEvents.PushStatus(statusUpdate, null);
                        loopState.Break();
                    }
                    else
                    {
                        statusUpdate.StatusName = "Parsing C# Files";
                        // Uses the count merged so far, read before this file is counted. For
                        // example, with 4 files and 1 merged this reports 25, so the first file
                        // always reports 0.
                        statusUpdate.Progress = ((double)iteration / _cSharpFiles.Count) * 100;
                        mMessagingEvents.PushStatus(statusUpdate, null);
                    }
                }
                lock (obj)
                {
                    iteration++;
                    // Stores the file's namespaces under its path; Get_Nested_Code_Model reads
                    // them from here.
                    _cSharpOperator.AllCodeContainer.Add(s, cSharpOperator.CodeContainer);
                }
            }
            );
            // Resets the counter so VB progress starts again from zero.
            iteration = 0;
            // Same flow as the C# loop, using VB parsing and the VB operator.
            System.Threading.Tasks.Parallel.ForEach(_vBasicFiles, (s, loopState) =>
            {
                var sr = new StreamReader(s);
                sourceCode = sr.ReadToEnd();
                sr.Close();

                Operations vbOperator = new Operations(SourceType.VB);
                vbOperator.Initialize();
                vbOperator.AllowErrors = _vBasicOperator.AllowErrors = mSetAllowErrors;
                ParsingResults result = vbOperator.ParseVBRoslyn(s);
                if (result != ParsingResults.Success)
                {
                    rv = false;
                    Console.WriteLine("Problem parsing " + Path.GetFileName(s));
                }

                if (mMessagingEvents.PushStatus != null)
                {
                    StatusUpdate statusUpdate = new StatusUpdate();
                    if (this._controlParser.Stopped)
                    {
                        statusUpdate.StatusName = "Stopped";
                        statusUpdate.Progress = 100;
                        this.mMessagingEvents.PushStatus(statusUpdate, null);
                        loopState.Break();
                    }
                    else
                    {
                        statusUpdate.StatusName = "Parsing C++ Files";
                        statusUpdate.Progress = ((double)iteration / _vBasicFiles.Count) * 100;
                        mMessagingEvents.PushStatus(statusUpdate, null);
                    }
                }
                lock (obj)
                {
                    iteration++;
                    _vBasicOperator.AllCodeContainer.Add(s, vbOperator.CodeContainer);
                }
            }
            );

            // The second pass runs only after both loops have merged every file, and is skipped if
            // parsing was stopped. Failures from the loops still show in rv.
            if (!_controlParser.Stopped)
            {
                if (mMessagingEvents.PushStatus != null)
                {
                    StatusUpdate statusUpdate = new StatusUpdate();
                    statusUpdate.StatusName = "Conducting Second Pass";
                    statusUpdate.Progress = 10;
                    mMessagingEvents.PushStatus(statusUpdate, null);
                }
                _cSharpOperator.Do_Second_Pass();

                _vBasicOperator.Do_Second_Pass();
            }
            return rv;
        }

        /// <summary>
        /// Executes a python script file
        /// </summary>
        /// <param name="scriptFileName"></param>
        /// <returns></returns>
        public bool Execute_Script(string scriptFileName)
        {
            bool rv = false;

            try
            {
                string scriptFileText = File.ReadAllText(scriptFileName);
                // A null _pyEngine marks the first call; later calls reuse the engine and the
                // scope.
                if (_pyEngine == null)
                {
                    _runtime = Python.CreateRuntime();
                    _pyEngine = Python.CreateEngine();
                    _pyScope = _pyEngine.CreateScope();
                }
                    // The whole file is compiled as statements and run in the shared scope.
                    ScriptSource source = _pyEngine.CreateScriptSourceFromString(scriptFileText, Microsoft.Scripting.SourceCodeKind.Statements);
                    CompiledCode compiled = source.Compile();
                    compiled.Execute(_pyScope);
                    rv = true;
            }
            catch (Exception e)
            {
                // Any failure, such as a missing file or a Python error, makes the method return
                // false. A ParserError handler, when present, gets line, column and position all
                // set to zero, since no location is taken from the exception.
                if (mMessagingEvents.ParserError != null)
                {
                    Output output = new Output();
                    output.FilePath = scriptFileName;
                    output.Message = "Error Executing Python Script - " + e.Message;
                    output.LineNumber = 0;
                    output.ColumnNumber = 0;
                    output.Position = 0;
                    mMessagingEvents.ParserError(output, null);
                }
                Console.Error.WriteLine("Exception: " + e.Message + " - " + e.StackTrace);
            }
            return rv;
        }


        /// <summary>
        /// Called from Python scripts so that the data can be displayed in the Results pane
        /// </summary>
        /// <param name="metricName"></param>
        /// <param name="calculatedOn"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Store_Results(string metricName, Method calculatedOn, float value)
        {
            // The Base cast supplies the element's Source. The element's Name is the key, so in
            // this and the other overloads a value already stored for the same metric and name is
            // overwritten, even if it came from a different Source.
            return storeResults(metricName, ((Base)calculatedOn).Source, calculatedOn.Name, value);
        }

        /// <summary>
        /// Called from Python scripts so that the data can be displayed in the Results pane
        /// </summary>
        /// <param name="metricName"></param>
        /// <param name="calculatedOn"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Store_Results(string metricName, Namespace calculatedOn, float value)
        {
            return storeResults(metricName, ((Base)calculatedOn).Source, calculatedOn.Name, value);
        }

        /// <summary>
        /// Called from Python scripts so that the data can be displayed in the Results pane
        /// </summary>
        /// <param name="metricName"></param>
        /// <param name="calculatedOn"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Store_Results(string metricName, Class calculatedOn, float value)
        {
            return storeResults(metricName, ((Base)calculatedOn).Source, calculatedOn.Name, value);
        }

        /// <summary>
        /// Called from Python scripts so that the data can be displayed in the Results pane
        /// </summary>
        /// <param name="metricName"></param>
        /// <param name="calculatedOn"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Store_Results(string metricName, Interface calculatedOn, float value)
        {
            return storeResults(metricName, ((Base)calculatedOn).Source, calculatedOn.Name, value);
        }

        /// <summary>
        /// Called from Python scripts so that the data can be displayed in the Results pane
        /// </summary>
        /// <param name="metricName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Store_Results(string metricName, float value)
        {
            // A value for the whole run, stored under the element name All with no source; a later
            // call for the same metric replaces it.
            return storeResults(metricName, "" , "All", value);
        }


        /// <summary>
        /// Called from Python scripts so that the code model constructs can be accessed.
        /// </summary>
        /// <returns></returns>
        public ReadOnlyCollection<Namespace> Get_Code_Model()
        {
            // Flattening rewrites the model's Classes and Structs lists in place, so later calls
            // see the lists already flattened. Only the returned list is read-only; the namespaces
            // in it are not.
            List<Namespace> codeModel = flattenContainer();

            return codeModel.AsReadOnly();
        }

        /// <summary>
        /// Generates a CSV from the metrics data that is calculated from the Python scripts.
        /// </summary>
        /// <param name="csvFilename"></param>
        public void Generate_CSV(string csvFilename)
        {
            // Passing false overwrites any existing file. Each row is metric,element,value, with
            // no header and no Source column. The invariant culture keeps the decimal point a dot,
            // for example 2.5 rather than 2,5.
            StreamWriter sw = new StreamWriter(csvFilename, false);

            foreach (string metricName in _customMetrics.Keys)
            {
                foreach (string calculatedOn in _customMetrics[metricName].Keys)
                {
                    sw.WriteLine(metricName + "," + _customMetrics[metricName][calculatedOn].CalculatedOn + "," + _customMetrics[metricName][calculatedOn].Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            sw.Close();
        }

        private bool storeResults(string metricName, string source, string calculatedOnElement, float value)
        {
            bool rv = false;

            // Lower-casing makes "LOC" and "loc" share one entry; the element name keeps its case.
            string metricNameLower = metricName.ToLower();
            Results results = new Results(calculatedOnElement, value, source);

            if (_customMetrics.ContainsKey(metricNameLower))
            {
                SortedList<string, Results> dictVal = _customMetrics[metricNameLower];
                if (dictVal.ContainsKey(calculatedOnElement))
                {
                    dictVal[calculatedOnElement] = results;
                }
                else
                {
                    dictVal.Add(calculatedOnElement, results);
                }
            }
            else
            {
                SortedList<string, Results> dictVal = new SortedList<string, Results>();
                // results.CalculatedOn equals calculatedOnElement, so both branches key by the
                // same name.
                dictVal.Add(results.CalculatedOn, results);
                _customMetrics.Add(metricNameLower, dictVal);
            }
            // Every path that does not throw returns true.
            rv = true;
            return rv;
        }

        private FileType getFileType(string ext)
        {
            string fileExtension;
            FileType fileType = FileType.Invalid;

            // Lower-casing and removing dots let ".CS", "cs" and ".cs" all match. For example,
            // ".VBA" becomes "vba" and maps to VB, and an empty extension ends as Invalid.
            fileExtension = ext.ToLower();
            fileExtension = fileExtension.Replace(".", "");
            if (fileExtension == "cs")
            {
                fileType = FileType.CSharp;
            }
            else
                if ((fileExtension == "vb") || (fileExtension == "vba"))
            {
                fileType = FileType.VB;
            }

            return fileType;
        }

        /// <summary>
        /// Constructs a tree representation of the code model
        /// </summary>
        /// <returns></returns>
        private List<Namespace> Get_Nested_Code_Model()
        {
            List<Namespace> rv = new List<Namespace>();

            // C# namespaces come first and VB ones after, each grouped by file.
            foreach (string k in this._cSharpOperator.AllCodeContainer.Keys)
            {
                foreach (Namespace ns in this._cSharpOperator.AllCodeContainer[k])
                {
                    rv.Add(ns);
                }
            }

            foreach (string k in this._vBasicOperator.AllCodeContainer.Keys)
            {
                foreach (Namespace ns in this._vBasicOperator.AllCodeContainer[k])
                {
                    rv.Add(ns);
                }
            }

            return rv;
        }

        /// <summary>
        /// Flatten the members of the code model so that they can easily be consumed in python.
        /// </summary>
        /// <returns></returns>
        private List<Namespace> flattenContainer()
        {
            List<Namespace> rv = new List<Namespace>();

            List<Namespace> ns = Get_Nested_Code_Model(); //root namespace at top level plus nested namespaces

            // Each top-level namespace expands into itself followed by its nested namespaces,
            // depth first.
            for (int i = 0; i < ns.Count; i++)
            {
                List<Namespace> nsList = NamespaceRecursion(ns[i]);
                foreach (var _ns in nsList)
                {
                    rv.Add(_ns);
                }
            }

            return rv;
        }

        /// <summary>
        /// Drill down into each namespace to find namespaces and root types (class, struct...) that are nested in other classes
        /// </summary>
        /// <param name="ns"></param>
        /// <returns></returns>
        private List<Namespace> NamespaceRecursion(Namespace ns)
        {
            List<Namespace> rv = new List<Namespace>();


            List<Class> allClasses = new List<Class>();

            // Replaces ns.Classes with its classes plus every class nested in them at any depth,
            // parent first; the Contains check drops repeats. For example, class A holding B gives
            // [A, B]. On a later call Classes is already [A, B], ClassRecursion yields [A, B] and
            // then [B], and the result stays [A, B].
            for (int i=0; i<ns.Classes.Count;i++)
            {
                List<Class> classList = ClassRecursion(ns.Classes[i]);
                foreach (Class _class in classList)
                {
                    // A second call finds the nested classes listed already.
                    if (!allClasses.Contains(_class)) allClasses.Add(_class);
                }
            }
            ns.Classes = allClasses;

            // Structs are flattened the same way; classes inside a struct stay in that struct's
            // Classes.
            List<Struct> structList = new List<Struct>();
            for (int i = 0; i < ns.Structs.Count; i++)
            {
                List<Struct> _structList = StructRecursion(ns.Structs[i]);
                foreach (Struct _struct in _structList)
                {
                    if (!structList.Contains(_struct)) structList.Add(_struct);
                }
            }
            ns.Structs = structList;


            // The namespace itself comes before its nested namespaces in the result.
            rv.Add(ns);
            foreach (Namespace _ns in ns.Namespaces)
            {
                List<Namespace> nsList = NamespaceRecursion(_ns);
                foreach (var _ns2 in nsList)
                {
                    rv.Add(_ns2);
                }
            }

            return rv;
        }

        /// <summary>
        /// Returns the class followed by every class nested in it, depth first, and flattens its
        /// Structs along the way. Its own Classes list is left as is, so a nested class also stays
        /// listed under its parent.
        /// </summary>
        private List<Class> ClassRecursion(Class _class)
        {
            List<Class> rv = new List<Class>();

            List<Struct> structList = new List<Struct>();
            for (int i = 0; i < _class.Structs.Count; i++)
            {
                List<Struct> _structList = StructRecursion(_class.Structs[i]);
                foreach (Struct _struct in _structList)
                {
                    if (!structList.Contains(_struct)) structList.Add(_struct);
                }
            }
            _class.Structs = structList;

            rv.Add(_class);
            foreach (Class c in _class.Classes)
            {
                List<Class> cList = ClassRecursion(c);
                foreach (Class _c in cList)
                {
                    rv.Add(_c);
                }
            }

            return rv;
        }

        /// <summary>
        /// Mirrors ClassRecursion: flattens the struct's Classes, then returns the struct followed
        /// by every struct nested in it, depth first.
        /// </summary>
        private List<Struct> StructRecursion(Struct _struct)
        {
            List<Struct> rv = new List<Struct>();

            //Classes
            List<Class> classList = new List<Class>();
            for (int i = 0; i < _struct.Classes.Count; i++)
            {
                List<Class> _classList = ClassRecursion(_struct.Classes[i]);
                foreach (Class _class in _classList)
                {
                    if (!classList.Contains(_class)) classList.Add(_class);
                }
            }
            _struct.Classes = classList;

            rv.Add(_struct);
            foreach (Struct s in _struct.Structs)
            {
                List<Struct> sList = StructRecursion(s);
                foreach (Struct _s in sList)
                {
                    rv.Add(_s);
                }
            }

            return rv;
        }

    }
}
