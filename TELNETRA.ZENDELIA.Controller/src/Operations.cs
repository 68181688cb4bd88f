/*
 * Parses C# and VB source files with the Roslyn-based parsers into Namespace models, then runs a
 * second pass that links names across the parsed code. Initialize (or PrepareForParse) must run
 * first, because the parse methods add to the namespace list it creates; CodeContainer returns
 * that list. The second pass walks the keyed lists in AllCodeContainer, not CodeContainer. It
 * gives each nested type its full dotted name and gathers variables, methods, calls and
 * inheritance entries into a ThreadParams. It then resolves each against the type tree, first with
 * no prefix and then under each include and using prefix, rewriting the shared model objects in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using TELNETRA.ZENDELIA.Model;
using TELNETRA.ZENDELIA.API.Messaging;
using TELNETRA.ZENDELIA.Roslyn;
using Enum = TELNETRA.ZENDELIA.Model.Enum;
namespace TELNETRA.ZENDELIA.Controller
{
    /// <summary>
    /// Holds the state for one run: Initialize resets it, the parse methods fill the namespace
    /// list, and Do_Second_Pass resolves names across AllCodeContainer.
    /// </summary>
    public class Operations
    {
        private const int DEFAULT_SIZE = 10000000;
        private Model.ParsingResults mParsingResults;
        private SourceType mSourceType;
        /// <summary>
        /// Collects process output from process_OutputDataReceived; empty lines are dropped and the
        /// rest are joined with no separator.
        /// </summary>
        private string mProcessStream = "";
        private Stream grammarFile;
        /// <summary>
        /// Shared events singleton; parse failures are reported through its ParserError handler
        /// when one is attached.
        /// </summary>
        private Events mMessagingEvents = Events.Instance;
        int mErrorCount = 0;
        private const string _BLOCK = "ISABLOCK";
        private const string _LITERAL = "ISALITERAL";
        /// <summary>
        /// Passed as the AllowErrors setting to each Roslyn parser when a parse call creates it.
        /// </summary>
        bool allowErrors = false;

        string mSource = "";
        int mExitPoints = 0;

        /// <summary>
        /// Stores the source type only. The working lists stay null until Initialize or
        /// PrepareForParse runs, so a parse call made before then ends in UnDefinedError once it
        /// tries to add a namespace.
        /// </summary>
        public Operations(SourceType operatorType)
        {
            this.mSourceType = operatorType;
        }

        private List<UsingList> mUsingList = new List<UsingList>();

        /// <summary>
        /// Read by the parse methods each time they create a parser, so a change takes effect on
        /// the next parse call.
        /// </summary>
        public bool AllowErrors
        {
            get { return allowErrors; }
            set { allowErrors = value; }
        }

        /// <summary>
        /// Namespace lists by key, walked by the second pass; SortedList visits keys in sorted
        /// order. Initialize replaces it with an empty list, so anything assigned through
        /// AllCodeContainer must be set after Initialize.
        /// </summary>
        SortedList<string, List<Namespace>> mContainer = null;
        List<ConditionCount> mConditionCounts = null;
        /// <summary>
        /// Namespaces produced by the parse methods; null until PrepareForParse creates it.
        /// </summary>
        List<Namespace> mNamespace = null;
        List<Enum> mEnum = null;
        List<Struct> mStruct = null;
        List<Class> mClass = null;
        List<Method> mMethod = null;
        List<Interface> mInterfaces = null;
        List<Constructor> mConstructor = null;
        List<Destructor> mDestructor = null;
        List<Decisions> mDecisions = null;
        List<Variables> mVariables = null;
        List<InvokedMethod> mInvokedMethods = null;
        List<Variables> tempParamsList = null;

        private ControlParser mControlParser = ControlParser.Instance();

        /// <summary>
        /// Returns the live list, not a snapshot, so later parses and the Clear in Initialize
        /// change what a holder of it sees.
        /// </summary>
        public List<Model.Namespace> CodeContainer
        {
            get
            {
                return  mNamespace;
            }
        }

        /// <summary>
        /// Input to Do_Second_Pass. The parse methods never add here, so parsed namespaces reach
        /// the second pass only through this setter or through the list it returns.
        /// </summary>
        public SortedList<string, List<Namespace>> AllCodeContainer
        {
            get { return mContainer; }
            set
            {
                mContainer = value;
            }
        }

        private void SetupParser(Stream grammarFile)
        {
            try
            {
                this.grammarFile = grammarFile;
                BinaryReader br = new BinaryReader(grammarFile);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Scans a file line by line for directives whose '#' is in the first column. Include lines
        /// always become Includes, and define lines are read only when getDefines is true. A
        /// directive with a space after '#' is not matched, and all other directives are ignored.
        /// Each call builds a new Preprocessor.
        /// </summary>
        private Preprocessor GetPPs(string filename, bool getDefines = false)
        {
            Namespace ns = new Namespace();
            FileInfo fileInfo = new FileInfo(filename);
            StreamReader reader = fileInfo.OpenText();
            string line;
            Preprocessor pp = new Preprocessor();
            while ((line = reader.ReadLine()) != null)
            {
                if (line.StartsWith("#"))
                {
                    if (line.Substring(1).StartsWith("include"))
                    {
                        pp.Includes.Add(GetIncludeFromLine(line));
                    }
                    else if (getDefines && line.Substring(1).StartsWith("define"))
                    {
                        // GetDefinesFromLine adds to the Preprocessor it is given and returns that
                        // same object, so pp still refers to the one result.
                        pp = GetDefinesFromLine(line, pp);
                    }
                }
            }
            return pp;
        }

        /// <summary>
        /// Takes the name between angle brackets, or, failing that, between the first two double
        /// quotes. Worked example: '#include &lt;stdio.h&gt;' has '&lt;' at 9 and '&gt;' at 17, so
        /// end = 7 + 9 = 16, the length end - start is 7, and LibName is 'stdio.h'. A line without
        /// a usable delimiter returns a UsingList with no LibName set.
        /// </summary>
        private UsingList GetIncludeFromLine(string line)
        {
            int start = -1;
            int end = -1;
            UsingList ul = new UsingList();
            if (line.Contains("<"))
            {
                start = line.IndexOf("<");
                // end lands on the last character of the name, one position before the closing
                // delimiter.
                end = line.Substring(start + 1).IndexOf(">") + start;
            }
            else if (line.Contains("\""))
            {
                start = line.IndexOf("\"");
                end = line.Substring(start + 1).IndexOf("\"") + start;
            }
            if (start > 0 && end > 0)
            {
                ul.LibName = line.Substring(start + 1, end - start);
                // A name that already ends in 'h', 'hxx' or 'hpp', in any case, is kept as it is
                // (for example 'foo.hpp'); any other name has 'h' appended.
                if (ul.LibName.Substring(ul.LibName.Length - 1).ToLower() != "h" && ul.LibName.Substring(ul.LibName.Length - 3).ToLower() != "hxx" && ul.LibName.Substring(ul.LibName.Length - 3).ToLower() != "hpp")
                {
                    ul.LibName += "h";
                }
            }
            return ul;
        }

        /// <summary>
        /// Splits the text after 'define' on spaces, drops empty pieces, and adds either a macro or
        /// a define to result, which is also the return value. A line containing '(' becomes a
        /// Method in Macros. Otherwise one token gives a bare define and two tokens give a typed
        /// one; three or more tokens add nothing.
        /// </summary>
        private Preprocessor GetDefinesFromLine(string line, Preprocessor result)
        {
            int start = -1;
            int end = -1;
            List<string> items = line.Substring(line.IndexOf("define") + 6).Split(" ".ToCharArray()).ToList();
            // Steps back one index after each removal, so the element shifted into slot i is
            // checked too. For example, '#define  X  1' splits into five pieces and leaves ['X',
            // '1'].
            for (int i = 0; i < items.Count; i++)
            {
                string item = items[i];
                if (item.Length == 0)
                {
                    items.RemoveAt(i);
                    i--;
                }
            }
            // The test looks at the whole line, so a '(' anywhere, including inside the value,
            // makes the line a macro.
            if (line.Contains("("))
            {
                Method preMethod = new Method();
                start = line.IndexOf("define") + 6;
                end = line.IndexOf("(");
                // The macro name is all the text from just after 'define' up to the first '(',
                // spaces included.
                preMethod.Name = line.Substring(start, end - start);
                int paramEnd = line.IndexOf(")");
                // The arguments are the text from the '(' up to the first ')', split on commas;
                // each piece becomes a parameter name exactly as written.
                var args = line.Substring(end, paramEnd - end).Split(",".ToCharArray());
                foreach (var arg in args)
                {
                    Variables tempVar = new Variables();
                    tempVar.Name = arg;
                    preMethod.Parameters.Add(tempVar);
                }
                result.Macros.Add(preMethod);
            }
            else
            {
                if (items.Count == 1)
                {
                    Variables preDefine = new Variables();
                    preDefine.Name = items[0];
                    result.VarDefines.Add(preDefine);
                }
                else if (items.Count == 2)
                {
                    Variables preDefine = new Variables();
                    preDefine.Name = items[0];
                    preDefine.Type.IsKnownType = true;
                    preDefine.Type.IsNotUserDefined = true;
                    decimal temp;
                    // A value that parses as a decimal types the define as decimal, as in '#define
                    // MAX 100'; any other value, such as a quoted word, types it as string.
                    if (decimal.TryParse(items[1], out temp))
                    {
                        preDefine.Type.Name = "decimal";
                    }
                    else
                    {
                        preDefine.Type.Name = "string";
                    }
                    result.VarDefines.Add(preDefine);
                }
            }
            return result;
        }

        /// <summary>
        /// Parses one file and appends its namespaces to mNamespace, which PrepareForParse must
        /// have created. Any exception from parsing or traversal is reported through ParserError
        /// with the file path, the exception message and zeroed positions, and the method returns
        /// UnDefinedError; otherwise it returns Sucessful.
        /// </summary>
        public ParsingResults ParseCSharpRoslyn(string filename)
        {
            RoslynCSharpParser roslynCSharpParser = new RoslynCSharpParser { AllowErrors = allowErrors };
            try
            {
                roslynCSharpParser.ParseSource(filename);
                Namespace anon = roslynCSharpParser.TraverseTree();
                // The root returned by TraverseTree can hold members of its own besides nested
                // namespaces; the sum of its member counts decides whether the root itself is
                // kept.
                int count = anon.Classes.Count + anon.Enums.Count + anon.Attributes.Count + anon.Delegates.Count + anon.Interfaces.Count + anon.Methods.Count + anon.Modules.Count + anon.Structs.Count;
                if (count > 0)
                {
                    // Nested namespaces are lifted to the top level and then removed from the
                    // root, so each one appears only once in mNamespace.
                    foreach (var namespaceitem in anon.Namespaces)
                    {
                        mNamespace.Add(namespaceitem);
                    }
                    anon.Namespaces.Clear();
                    // An unnamed root takes the file name without its extension, for example
                    // 'Program' for 'src/Program.cs'.
                    if (anon.Name == null || anon.Name.Length == 0)
                    {
                        anon.Name = Path.GetFileNameWithoutExtension(filename);
                    }
                    mNamespace.Add(anon);
                }
                else
                {
                    // A root with no members of its own is dropped, and only its nested namespaces
                    // are kept.
                    foreach (var namespaceitem in anon.Namespaces)
                    {
                        mNamespace.Add(namespaceitem);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is sent only when a handler is attached; the return value reports the
                // failure either way.
                if (mMessagingEvents.ParserError != null)
                {
                    Output output = new Output();
                    output.FilePath = filename;
                    output.Message = ex.Message;
                    output.LineNumber = 0;
                    output.ColumnNumber = 0;
                    output.Position = 0;
                    mMessagingEvents.ParserError(output, null);
                }
                return ParsingResults.UnDefinedError;
            }
            return ParsingResults.Sucessful;
        }

        /// <summary>
        /// Same flow as ParseCSharpRoslyn but with the VB parser: the root's member count decides
        /// whether it is kept, an unnamed root is named after the file, and errors are reported and
        /// returned as UnDefinedError.
        /// </summary>
        public ParsingResults ParseVBRoslyn(string filename)
        {
            RoslynVBParser roslynVBParser = new RoslynVBParser { AllowErrors = allowErrors };
            try
            {
                roslynVBParser.ParseSource(filename);
                Namespace anon = roslynVBParser.TraverseTree();
                int count = anon.Classes.Count + anon.Enums.Count + anon.Attributes.Count + anon.Delegates.Count + anon.Interfaces.Count + anon.Methods.Count + anon.Modules.Count + anon.Structs.Count;
                if (count > 0)
                {
                    foreach (var namespaceitem in anon.Namespaces)
                    {
                        mNamespace.Add(namespaceitem);
                    }
                    anon.Namespaces.Clear();
                    if (anon.Name == null || anon.Name.Length == 0)
                    {
                        anon.Name = Path.GetFileNameWithoutExtension(filename);
                    }
                    mNamespace.Add(anon);
                }
                else
                {
                    foreach (var namespaceitem in anon.Namespaces)
                    {
                        mNamespace.Add(namespaceitem);
                    }
                }
            }
            catch (Exception ex)
            {
                if (mMessagingEvents.ParserError != null)
                {
                    Output output = new Output();
                    output.FilePath = filename;
                    output.Message = ex.Message;
                    output.LineNumber = 0;
                    output.ColumnNumber = 0;
                    output.Position = 0;
                    mMessagingEvents.ParserError(output, null);
                }
                return ParsingResults.UnDefinedError;
            }
            return ParsingResults.Sucessful;
        }

        public ParsingResults Parse(string filename)
        {
            return ParsingResults.FileNotFound;
        }

        /// <summary>
        /// Appends each non-empty data line to mProcessStream with nothing between lines.
        /// </summary>
        private void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!String.IsNullOrEmpty(e.Data))
            {
                mProcessStream += e.Data;
            }
        }
        
        private void BigRecursion(Namespace ns, XElement node)
        {

        }

        /// <summary>
        /// Replaces every working list with a new empty one and sets the exit point count to zero.
        /// The old lists are not cleared here, so references obtained earlier keep their contents.
        /// </summary>
        private void PrepareForParse()
        {
            mConditionCounts = new List<ConditionCount>();
            mExitPoints = 0;
            mUsingList = new List<UsingList>();
            mNamespace = new List<Namespace>();
            mEnum = new List<Enum>();
            mStruct = new List<Struct>();
            mClass = new List<Class>();
            mMethod = new List<Method>();
            mInterfaces = new List<Interface>();
            mConstructor = new List<Constructor>();
            mDestructor = new List<Destructor>();
            mDecisions = new List<Decisions>();
            mVariables = new List<Variables>();
            mInvokedMethods = new List<InvokedMethod>();
        }

        /// <summary>
        /// Resets for a new run. It empties the container, then clears the previous namespace list,
        /// which also empties any list a caller got from CodeContainer, before PrepareForParse
        /// swaps in new lists.
        /// </summary>
        public void Initialize()
        {
            mContainer = new SortedList<string, List<Namespace>>();
            if (mNamespace != null)
            {
                mNamespace.Clear();
            }
            PrepareForParse();
        }

        /// <summary>
        /// Runs the whole second pass on the calling thread over AllCodeContainer.
        /// </summary>
        public void Do_Second_Pass()
        {
            SecondPassThread();
        }

        /// <summary>
        /// Work lists that FindUserDefinedVarsRecursion fills. The resolution phases remove entries
        /// from UserDefinedTypes, UserDefinedMethod and UserDefinedMethodCalls as each one
        /// resolves.
        /// </summary>
        class ThreadParams
        {
            public List<Inheritance> Inheritance;
            public List<Method> UserDefinedMethod;
            public List<Variables> NonUserDefinedTypes;
            public List<InvokedMethod> UserDefinedMethodCalls;
            public List<Variables> UserDefinedTypes;
            public List<Variables> ReferencedVars;
        }

        /// <summary>
        /// Runs four phases over every key in mContainer, finishing each phase for all keys before
        /// the next starts: naming and collection, then resolution of types, return types and base
        /// types, then referenced variables, then method calls. The later phases compare strings
        /// against the full names set by the first phase. Names are rewritten in place, so running
        /// this twice over the same tree prefixes the names again.
        /// </summary>
        private void SecondPassThread()
        {
            ThreadParams tp = new ThreadParams();
            tp.Inheritance = new List<Inheritance>();
            tp.UserDefinedMethod = new List<Method>();
            tp.NonUserDefinedTypes = new List<Variables>();
            tp.UserDefinedMethodCalls = new List<InvokedMethod>();
            tp.UserDefinedTypes = new List<Variables>();
            tp.ReferencedVars = new List<Variables>();
            // For each key, naming runs over all of that key's namespaces before collection starts
            // on them.
            foreach (var k in mContainer.Keys)
            {
                var cd = mContainer[k];
                foreach (var cdItem in cd)
                {
                    // Top-level namespace names stay as they are; only the names of their contents
                    // get prefixed.
                    NamespaceNameRecursion(cdItem, cdItem.Name);
                }
                foreach (var cdItem in cd)
                {
                    FindUserDefinedVarsRecursion(cdItem, tp);
                }
            }
            // Each namespace is searched first with an empty prefix, then under each include and
            // each using entry's prefix; an entry stops being searched once it is resolved.
            foreach (var k in mContainer.Keys)
            {
                var cd = mContainer[k];
                string usingName = "";
                foreach (var cdItem in cd)
                {
                    for (int i = 0; i < tp.UserDefinedTypes.Count; i++)
                    {
                        // Entries flagged IsReferenced are left for FindReferences in the third
                        // phase.
                        if (tp.UserDefinedTypes[i].IsReferenced == false)
                        {
                            FindAndReplaceUDT(cdItem, tp.UserDefinedTypes[i], usingName);
                            // Entries with no Type are removed here, because FindAndReplaceUDT
                            // does nothing for them; an accessed variable collected with a null
                            // Type leaves the list on its first visit.
                            if (tp.UserDefinedTypes[i].Type == null || tp.UserDefinedTypes[i].Type.IsKnownType)
                            {
                                tp.UserDefinedTypes.Remove(tp.UserDefinedTypes[i]);
                                // Stepping back keeps the entry that moved into slot i from being
                                // skipped.
                                i--;
                            }
                        }
                    }
                    for (int i = 0; i < tp.UserDefinedMethod.Count; i++)
                    {
                        // Methods whose return type has no name are skipped and stay in the list.
                        if (tp.UserDefinedMethod[i].ReturnType.Name != null)
                        {
                            FindAndReplaceUDM(cdItem, tp.UserDefinedMethod[i], usingName);
                            if (tp.UserDefinedMethod[i].ReturnType.IsKnownType)
                            {
                                tp.UserDefinedMethod.Remove(tp.UserDefinedMethod[i]);
                                i--;
                            }
                        }
                    }
                    for (int i = 0; i < tp.Inheritance.Count; i++)
                    {
                        // An inheritance entry that has nothing unknown left is passed over; the
                        // entries after it are still tried.
                        if (tp.Inheritance[i].UnkownCount() == 0)
                        {
                            continue;
                        }
                        bool found = false;
                        FindInheritance(cdItem, tp.Inheritance[i], found, usingName);
                    }
                    foreach (var ppItem in cdItem.Preprocessors)
                    {
                        foreach (var ulItem in ppItem.Includes)
                        {
                            // An include of 'util.h' gives the prefix 'util.', so a type named
                            // 'Item' is tried as 'util.Item'.
                            usingName = Path.GetFileNameWithoutExtension(ulItem.LibName) + ".";
                            for (int i = 0; i < tp.UserDefinedTypes.Count; i++)
                            {
                                if (tp.UserDefinedTypes[i].IsReferenced == false)
                                {
                                    FindAndReplaceUDT(cdItem, tp.UserDefinedTypes[i], usingName);
                                    if (tp.UserDefinedTypes[i].Type.IsKnownType)
                                    {
                                        tp.UserDefinedTypes.Remove(tp.UserDefinedTypes[i]);
                                        i--;
                                    }
                                }
                            }
                            for (int i = 0; i < tp.UserDefinedMethod.Count; i++)
                            {
                                if (tp.UserDefinedMethod[i].ReturnType.Name != null)
                                {
                                    FindAndReplaceUDM(cdItem, tp.UserDefinedMethod[i], usingName);
                                    if (tp.UserDefinedMethod[i].ReturnType.IsKnownType)
                                    {
                                        tp.UserDefinedMethod.Remove(tp.UserDefinedMethod[i]);
                                        i--;
                                    }
                                }
                            }
                            for (int i = 0; i < tp.Inheritance.Count; i++)
                            {
                                if (tp.Inheritance[i].UnkownCount() == 0)
                                {
                                    continue;
                                }
                                bool found = false;
                                FindInheritance(cdItem, tp.Inheritance[i], found, usingName);
                            }
                        }
                    }
                    // The same three searches run again with each using entry's prefix, for
                    // example 'System.Text.' for 'System.Text'.
                    foreach (var ulItem in cdItem.UsingList)
                    {
                        usingName = ulItem.LibName + ".";
                        for (int i = 0; i < tp.UserDefinedTypes.Count; i++)
                        {
                            if (tp.UserDefinedTypes[i].IsReferenced == false)
                            {
                                FindAndReplaceUDT(cdItem, tp.UserDefinedTypes[i], usingName);
                                if (tp.UserDefinedTypes[i].Type.IsKnownType)
                                {
                                    tp.UserDefinedTypes.Remove(tp.UserDefinedTypes[i]);
                                    i--;
                                }
                            }
                        }
                        for (int i = 0; i < tp.UserDefinedMethod.Count; i++)
                        {
                            if (tp.UserDefinedMethod[i].ReturnType.Name != null)
                            {
                                FindAndReplaceUDM(cdItem, tp.UserDefinedMethod[i], usingName);
                                if (tp.UserDefinedMethod[i].ReturnType.IsKnownType)
                                {
                                    tp.UserDefinedMethod.Remove(tp.UserDefinedMethod[i]);
                                    i--;
                                }
                            }
                        }
                        for (int i = 0; i < tp.Inheritance.Count; i++)
                        {
                            if (tp.Inheritance[i].UnkownCount() == 0)
                            {
                                continue;
                            }
                            bool found = false;
                            FindInheritance(cdItem, tp.Inheritance[i], found, usingName);
                        }
                    }
                }
            }
            // Third phase: each entry flagged IsReferenced takes its type from the field,
            // parameter or accessed variable with the same name.
            foreach (var k in mContainer.Keys)
            {
                var cd = mContainer[k];
                foreach (var cdItem in cd)
                {
                    for (int i = 0; i < tp.UserDefinedTypes.Count; i++)
                    {
                        if (tp.UserDefinedTypes[i].IsReferenced && tp.UserDefinedTypes[i].Type != null)
                        {
                            FindReferences(cdItem, tp.UserDefinedTypes[i]);
                            // The entry is removed only once the type it took is known; otherwise
                            // it stays and is tried again against the next namespace.
                            if (tp.UserDefinedTypes[i].Type.IsKnownType)
                            {
                                tp.UserDefinedTypes.Remove(tp.UserDefinedTypes[i]);
                                i--;
                            }
                        }
                    }
                }
            }
            // Fourth phase: each call is matched against the declared methods, first with no
            // prefix and then under each using entry; includes are not used in this phase.
            foreach (var k in mContainer.Keys)
            {
                string usingName = "";
                var cd = mContainer[k];
                foreach (var cdItem in cd)
                {
                    for (int i = 0; i < tp.UserDefinedMethodCalls.Count; i++)
                    {
                        InvokedMethod udMethod = tp.UserDefinedMethodCalls[i];
                        if (udMethod.Attribute != null && udMethod.Attribute.Name != null)
                        {
                            bool isUDT = false;
                            // isUDT comes back true when the class of the matching method is not
                            // named by the call's Attribute, meaning the Attribute is a variable;
                            // its type is then looked up like a referenced variable.
                            FindAndReplaceMethodCalls(cdItem, udMethod, ref isUDT, usingName);
                            if (isUDT)
                            {
                                FindReferences(cdItem, udMethod.Attribute);
                            }
                            // A call leaves the list once its Attribute has a type name, whether
                            // that came from the static match or from FindReferences.
                            if (udMethod.Attribute.Type.Name != null)
                            {
                                tp.UserDefinedMethodCalls.Remove(udMethod);
                                i--;
                            }
                        }
                    }
                    // The list is scanned once more for each using entry, with that entry's name
                    // as the prefix.
                    foreach (var ppUsing in cdItem.UsingList)
                    {
                        usingName = ppUsing.LibName + ".";
                        for (int i = 0; i < tp.UserDefinedMethodCalls.Count; i++)
                        {
                            InvokedMethod udMethod = tp.UserDefinedMethodCalls[i];
                            if (udMethod.Attribute != null)
                            {
                                bool isUDT = false;
                                FindAndReplaceMethodCalls(cdItem, udMethod, ref isUDT, usingName);
                                if (isUDT)
                                {
                                    FindReferences(cdItem, udMethod.Attribute);
                                }
                                if (udMethod.Attribute.Type.Name != null)
                                {
                                    tp.UserDefinedMethodCalls.Remove(udMethod);
                                    i--;
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Prepends the enclosing dotted name to each enum, class, struct, interface and nested
        /// namespace, and recurses into classes, structs and namespaces. Example: namespace 'A'
        /// holding namespace 'B' with class 'C' gives 'A.B' and 'A.B.C'. Methods, fields and the
        /// members of interfaces are not renamed.
        /// </summary>
        private void NamespaceNameRecursion(Namespace ns, string currentName)
        {
            foreach (var enums in ns.Enums)
            {
                enums.Name = currentName + "." + enums.Name;
            }
            foreach (var classes in ns.Classes)
            {
                classes.Name = currentName + "." + classes.Name;
                ClassNameRecursion(classes, classes.Name);
            }
            foreach (var structs in ns.Structs)
            {
                structs.Name = currentName + "." + structs.Name;
                StructNameRecursion(structs, structs.Name);
            }
            foreach (var ints in ns.Interfaces)
            {
                ints.Name = currentName + "." + ints.Name;
            }
            foreach (var nameSpace in ns.Namespaces)
            {
                nameSpace.Name = currentName + "." + nameSpace.Name;
                NamespaceNameRecursion(nameSpace, nameSpace.Name);
            }
        }

        /// <summary>
        /// Applies the same prefixing inside a class to its nested enums, structs and classes,
        /// recursing into the structs and classes.
        /// </summary>
        private void ClassNameRecursion(Class classes, string currentName)
        {
            foreach (var enums in classes.Enums)
            {
                enums.Name = currentName + "." + enums.Name;
            }
            foreach (var structs in classes.Structs)
            {
                structs.Name = currentName + "." + structs.Name;
                StructNameRecursion(structs, structs.Name);
            }
            foreach (var cls in classes.Classes)
            {
                cls.Name = currentName + "." + cls.Name;
                ClassNameRecursion(cls, cls.Name);
            }
        }

        /// <summary>
        /// Applies the same prefixing inside a struct to its classes, enums and nested structs.
        /// </summary>
        private void StructNameRecursion(Struct structs, string currentName)
        {
            foreach (var cls in structs.Classes)
            {
                cls.Name = currentName + "." + cls.Name;
                ClassNameRecursion(cls, cls.Name);
            }
            foreach (var enums in structs.Enums)
            {
                enums.Name = currentName + "." + enums.Name;
            }
            foreach (var strct in structs.Structs)
            {
                strct.Name = currentName + "." + strct.Name;
                StructNameRecursion(strct, strct.Name);
            }
        }

        /// <summary>
        /// Walks namespaces, classes, structs and methods and sorts each variable it visits. A type
        /// flagged IsNotUserDefined is marked known and goes to NonUserDefinedTypes; anything else
        /// goes to UserDefinedTypes for resolution. The walk also gathers methods with user-defined
        /// return types, every invoked method and each non-empty inheritance list. Enums and
        /// interfaces are not visited.
        /// </summary>
        private void FindUserDefinedVarsRecursion(Model.Base baseClass, ThreadParams threadParams)
        {
            if (baseClass is Namespace)
            {
                Namespace ns = baseClass as Namespace;
                foreach (var cls in ns.Classes)
                {
                    FindUserDefinedVarsRecursion(cls, threadParams);
                }
                foreach (var strc in ns.Structs)
                {
                    FindUserDefinedVarsRecursion(strc, threadParams);
                }
                foreach (var nSpace in ns.Namespaces)
                {
                    FindUserDefinedVarsRecursion(nSpace, threadParams);
                }
                foreach (var method in ns.Methods)
                {
                    FindUserDefinedVarsRecursion(method, threadParams);
                }
                foreach (var method in ns.FunctionDefs)
                {
                    FindUserDefinedVarsRecursion(method, threadParams);
                }
                foreach (var construct in ns.Constructors)
                {
                    FindUserDefinedVarsRecursion(construct, threadParams);
                }
                foreach (var destruct in ns.Destructors)
                {
                    FindUserDefinedVarsRecursion(destruct, threadParams);
                }
                // Namespace-level attributes are sorted like fields; their Type is read without a
                // null check, so it must be set.
                foreach (var attr in ns.Attributes)
                {
                    if (attr.Type.IsNotUserDefined)
                    {
                        attr.Type.IsKnownType = true;
                        threadParams.NonUserDefinedTypes.Add(attr);
                    }
                    else
                    {
                        threadParams.UserDefinedTypes.Add(attr);
                    }
                }
            }
            else if (baseClass is Class || baseClass is Struct)
            {
                Class cls = baseClass as Class;
                // Fields are sorted by the same rule, and their Type must likewise be set.
                foreach (var field in cls.Fields)
                {
                    if (field.Type.IsNotUserDefined)
                    {
                        field.Type.IsKnownType = true;
                        threadParams.NonUserDefinedTypes.Add(field);
                    }
                    else
                    {
                        threadParams.UserDefinedTypes.Add(field);
                    }
                }
                foreach (var method in cls.Methods)
                {
                    FindUserDefinedVarsRecursion(method, threadParams);
                }
                foreach (var construct in cls.Constructors)
                {
                    FindUserDefinedVarsRecursion(construct, threadParams);
                }
                foreach (var destruct in cls.Destructors)
                {
                    FindUserDefinedVarsRecursion(destruct, threadParams);
                }
                foreach (var method in cls.FunctionDefs)
                {
                    FindUserDefinedVarsRecursion(method, threadParams);
                }
                foreach (var method in cls.FunctionDefs)
                {
                    FindUserDefinedVarsRecursion(method, threadParams);
                }
                // Only classes with at least one base entry add their Inheritance to the work
                // list.
                if (cls.Inheritance.Count() > 0)
                {
                    threadParams.Inheritance.Add(cls.Inheritance);
                }
                foreach (var strc in cls.Structs)
                {
                    FindUserDefinedVarsRecursion(strc, threadParams);
                }
                foreach (var c in cls.Classes)
                {
                    FindUserDefinedVarsRecursion(c, threadParams);
                }
            }
            else if (baseClass is Method)
            {
                Method method = baseClass as Method;
                // Methods with a user-defined return type are resolved by FindAndReplaceUDM in the
                // resolution pass.
                if (method.ReturnType.IsUserDefined)
                {
                    threadParams.UserDefinedMethod.Add(method);
                }
                foreach (var acsVar in method.AccessedVariables)
                {
                    // Null entries are skipped. A variable with a null Type goes to
                    // UserDefinedTypes and is dropped during resolution.
                    if (acsVar != null)
                    {
                        if (acsVar.Type != null && acsVar.Type.IsNotUserDefined)
                        {
                            acsVar.Type.IsKnownType = true;
                            threadParams.NonUserDefinedTypes.Add(acsVar);
                        }
                        else
                        {
                            threadParams.UserDefinedTypes.Add(acsVar);
                        }
                    }
                }
                // Every invoked method is queued for the fourth phase whatever its target, and its
                // arguments are sorted like variables.
                foreach (var uMethod in method.InvokedMethods)
                {
                    threadParams.UserDefinedMethodCalls.Add(uMethod);
                    foreach (var parameter in uMethod.Parameters)
                    {
                        if (parameter.Type.IsNotUserDefined)
                        {
                            parameter.Type.IsKnownType = true;
                            threadParams.NonUserDefinedTypes.Add(parameter);
                        }
                        else
                        {
                            threadParams.UserDefinedTypes.Add(parameter);
                        }
                    }
                }
                // Variables read in the method's if, else, while, do-while, foreach, for and
                // switch statements are sorted the same way.
                foreach (IfStatement ifStatement in method.Decisions.IfStatements)
                {
                    CheckDecisionAccessVars(ifStatement, threadParams);
                }
                foreach (ElseStatement elseStatement in method.Decisions.ElseStatements)
                {
                    CheckDecisionAccessVars(elseStatement, threadParams);
                }
                foreach (WhileLoop whileLoop in method.Decisions.WhileLoops)
                {
                    CheckDecisionAccessVars(whileLoop, threadParams);
                }
                foreach (DoWhileLoop doWhileLoop in method.Decisions.DoWhileLoops)
                {
                    CheckDecisionAccessVars(doWhileLoop, threadParams);
                }
                foreach (ForEachStatement foreachStmt in method.Decisions.ForEachStatements)
                {
                    CheckDecisionAccessVars(foreachStmt, threadParams);
                }
                foreach (ForStatement forStmt in method.Decisions.ForStatements)
                {
                    CheckDecisionAccessVars(forStmt, threadParams);
                }
                foreach (SwitchStatement switchStmt in method.Decisions.SwitchStatements)
                {
                    CheckDecisionAccessVars(switchStmt, threadParams);
                }
                foreach (var param in method.Parameters)
                {
                    if (param.Type.IsNotUserDefined)
                    {
                        param.Type.IsKnownType = true;
                        threadParams.NonUserDefinedTypes.Add(param);
                    }
                    else
                    {
                        threadParams.UserDefinedTypes.Add(param);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts one statement's accessed variables by the same rules used for a method's accessed
        /// variables: null entries are skipped and null Types go to UserDefinedTypes.
        /// </summary>
        private void CheckDecisionAccessVars(BaseDecisions decision, ThreadParams threadParams)
        {
            foreach (var decisionAccVar in decision.AccessedVars)
            {
                if (decisionAccVar != null)
                {
                    if (decisionAccVar.Type != null && decisionAccVar.Type.IsNotUserDefined)
                    {
                        decisionAccVar.Type.IsKnownType = true;
                        threadParams.NonUserDefinedTypes.Add(decisionAccVar);
                    }
                    else
                    {
                        threadParams.UserDefinedTypes.Add(decisionAccVar);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search for the type named by UDT.Type.Name, tried under usingName and under
        /// each candidate's enclosing namespace. On a match it writes the full name into
        /// UDT.Type.Name and sets IsKnownType. Each level returns as soon as that flag is set, so
        /// the first match in search order wins. Does nothing when the type is null or already
        /// known.
        /// </summary>
        private void FindAndReplaceUDT(Model.Base baseClass, Variables UDT, string usingName)
        {
            if (UDT.Type != null && !UDT.Type.IsKnownType)
            {
                if (baseClass is Namespace)
                {
                    Namespace ns = baseClass as Namespace;
                    foreach (var cls in ns.Classes)
                    {
                        FindAndReplaceUDT(cls, UDT, usingName);
                        if (UDT.Type.IsKnownType)
                        {
                            return;
                        }
                    }
                    foreach (var strc in ns.Structs)
                    {
                        FindAndReplaceUDT(strc, UDT, usingName);
                        if (UDT.Type.IsKnownType)
                        {
                            return;
                        }
                    }
                    foreach (var enm in ns.Enums)
                    {
                        FindAndReplaceUDT(enm, UDT, usingName);
                        if (UDT.Type.IsKnownType)
                        {
                            return;
                        }
                    }
                    foreach (var i in ns.Interfaces)
                    {
                        FindAndReplaceUDT(i, UDT, usingName);
                        if (UDT.Type.IsKnownType)
                        {
                            return;
                        }
                    }
                    foreach (var nSpace in ns.Namespaces)
                    {
                        FindAndReplaceUDT(nSpace, UDT, usingName);
                        if (UDT.Type.IsKnownType)
                        {
                            return;
                        }
                    }
                }
                else if (baseClass is Class || baseClass is Struct)
                {
                    Class cls = baseClass as Class;
                    // clsNamespace is the full name without its last segment, trailing dot kept:
                    // 'A.B.C' gives 'A.B.'. A bare 'C' therefore matches through it, and 'B.C'
                    // matches with the prefix 'A.'.
                    string clsNamespace = cls.Name.Substring(0, cls.Name.Length - cls.Name.Split('.')[cls.Name.Split('.').Count() - 1].Count());
                    if (usingName + UDT.Type.Name == cls.Name || clsNamespace + UDT.Type.Name == cls.Name)
                    {
                        UDT.Type.Name = cls.Name;
                        UDT.Type.IsKnownType = true;
                        return;
                    }
                    foreach (var field in cls.Fields)
                    {
                        // A field whose name equals the prefixed type name resolves the type to
                        // the class name plus the field's type name. For example, field 'X' of
                        // type 'T' in class 'A.C', with type name 'X' and an empty prefix, gives
                        // 'A.C.T'.
                        if (usingName + UDT.Type.Name == field.Name)
                        {
                            UDT.Type.Name = cls.Name + "." + field.Type.Name;
                            UDT.Type.IsKnownType = true;
                            return;
                        }
                    }
                    foreach (var enm in cls.Enums)
                    {
                        FindAndReplaceUDT(enm, UDT, usingName);
                        if (UDT.Type.IsKnownType)
                        {
                            return;
                        }
                    }
                    foreach (var strct in cls.Structs)
                    {
                        FindAndReplaceUDT(strct, UDT, usingName);
                        if (UDT.Type.IsKnownType)
                        {
                            return;
                        }
                    }
                    foreach (var c in cls.Classes)
                    {
                        FindAndReplaceUDT(c, UDT, usingName);
                        if (UDT.Type.IsKnownType)
                        {
                            return;
                        }
                    }
                }
                else if (baseClass is Enum)
                {
                    // An enum matches only by its own name; the search does not go below it.
                    Enum enm = baseClass as Enum;
                    string clsNamespace = enm.Name.Substring(0, enm.Name.Length - enm.Name.Split('.')[enm.Name.Split('.').Count() - 1].Count());
                    if (usingName + UDT.Type.Name == enm.Name || clsNamespace + UDT.Type.Name == enm.Name)
                    {
                        UDT.Type.Name = enm.Name;
                        UDT.Type.IsKnownType = true;
                    }
                }
                else if (baseClass is Interface)
                {
                    // An interface matches by its own name or, as a class does, through a field
                    // with that name.
                    Interface iface = baseClass as Interface;
                    string clsNamespace = iface.Name.Substring(0, iface.Name.Length - iface.Name.Split('.')[iface.Name.Split('.').Count() - 1].Count());
                    if (usingName + UDT.Type.Name == iface.Name || clsNamespace + UDT.Type.Name == iface.Name)
                    {
                        UDT.Type.Name = iface.Name;
                        UDT.Type.IsKnownType = true;
                        return;
                    }
                    foreach (var field in iface.Fields)
                    {
                        if (usingName + UDT.Type.Name == field.Name)
                        {
                            UDT.Type.Name = iface.Name + "." + field.Type.Name;
                            UDT.Type.IsKnownType = true;
                            return;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Searches classes and structs, recursing through namespaces and nested types, for a
        /// method with the call's name and compatible argument types. At the first such method, a
        /// call whose Attribute names that class is marked as a static call on it; otherwise isUDT
        /// is set so the caller resolves the Attribute as a variable. Either outcome ends the
        /// search. Enums and interfaces are not searched.
        /// </summary>
        private void FindAndReplaceMethodCalls(Model.Base baseClass, InvokedMethod UDMethodCall, ref bool isUDT, string usingName)
        {
            if (UDMethodCall.Attribute != null)
            {
                if (baseClass is Namespace)
                {
                    Namespace ns = baseClass as Namespace;
                    foreach (var cls in ns.Classes)
                    {
                        FindAndReplaceMethodCalls(cls, UDMethodCall, ref isUDT, usingName);
                        if (UDMethodCall.Attribute.Type.IsKnownType || isUDT)
                        {
                            return;
                        }
                    }
                    foreach (var strc in ns.Structs)
                    {
                        FindAndReplaceMethodCalls(strc, UDMethodCall, ref isUDT, usingName);
                        if (UDMethodCall.Attribute.Type.IsKnownType || isUDT)
                        {
                            return;
                        }
                    }
                    foreach (var nSpace in ns.Namespaces)
                    {
                        FindAndReplaceMethodCalls(nSpace, UDMethodCall, ref isUDT, usingName);
                        if (UDMethodCall.Attribute.Type.IsKnownType || isUDT)
                        {
                            return;
                        }
                    }
                }
                else if (baseClass is Class || baseClass is Struct)
                {
                    Class cls = baseClass as Class;
                    foreach (var method in cls.Methods)
                    {
                        if (UDMethodCall.Name == method.Name)
                        {
                            bool found = true;
                            int i = 0;
                            foreach (var param in method.Parameters)
                            {
                                // A call with fewer arguments than parameters can still match,
                                // because parameters past the last argument are not checked.
                                if (UDMethodCall.Parameters.Count > i)
                                {
                                    // A candidate is rejected when a known argument type differs
                                    // from the declared parameter's. Unknown (null) argument types
                                    // match any parameter, and extra call arguments beyond the
                                    // parameter count are ignored.
                                    if (UDMethodCall.Parameters[i].Type.Name != null && param.Type.Name != UDMethodCall.Parameters[i].Type.Name)
                                    {
                                        found = false;
                                        break;
                                    }
                                    i++;
                                }
                            }
                            if (found)
                            {
                                // Example: a call 'Util.Run()' that matches 'Run' in class
                                // 'A.Util' matches through 'A.', so the call is marked static with
                                // type 'A.Util'.
                                string clsNamespace = cls.Name.Substring(0, cls.Name.Length - cls.Name.Split('.')[cls.Name.Split('.').Count() - 1].Count());
                                if (usingName + UDMethodCall.Attribute.Name == cls.Name || clsNamespace + UDMethodCall.Attribute.Name == cls.Name)
                                {
                                    UDMethodCall.Attribute.Type.Name = cls.Name;
                                    // The Static qualifier is added at most once, even if the same
                                    // call is matched again.
                                    if (!UDMethodCall.Attribute.Qualifiers.Contains(Qualifiers.Static))
                                    {
                                        UDMethodCall.Attribute.Qualifiers.Add(Qualifiers.Static);
                                    }
                                    UDMethodCall.Attribute.Type.IsKnownType = true;
                                    return;
                                }
                                else
                                {
                                    // For example, 'u.Run()' against the same class: 'u' names no
                                    // class, so finding the type of 'u' is left to FindReferences.
                                    isUDT = true;
                                    return;
                                }
                            }
                        }
                    }
                    foreach (var strct in cls.Structs)
                    {
                        FindAndReplaceMethodCalls(strct, UDMethodCall, ref isUDT, usingName);
                        if (UDMethodCall.Attribute.Type.IsKnownType || isUDT)
                        {
                            return;
                        }
                    }
                    foreach (var c in cls.Classes)
                    {
                        FindAndReplaceMethodCalls(c, UDMethodCall, ref isUDT, usingName);
                        if (UDMethodCall.Attribute.Type.IsKnownType || isUDT)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like FindAndReplaceUDT but for a method's return type: it matches class, struct
        /// and enum names under usingName or under the candidate's own namespace, then writes the
        /// full name into ReturnType. Interfaces are not searched.
        /// </summary>
        private void FindAndReplaceUDM(Model.Base baseClass, Method UDM, string usingName)
        {
            if (!UDM.ReturnType.IsKnownType)
            {
                if (baseClass is Namespace)
                {
                    Namespace ns = baseClass as Namespace;
                    foreach (var cls in ns.Classes)
                    {
                        FindAndReplaceUDM(cls, UDM, usingName);
                        if (UDM.ReturnType.IsKnownType)
                        {
                            return;
                        }
                    }
                    foreach (var strc in ns.Structs)
                    {
                        FindAndReplaceUDM(strc, UDM, usingName);
                        if (UDM.ReturnType.IsKnownType)
                        {
                            return;
                        }
                    }
                    foreach (var enm in ns.Enums)
                    {
                        // Enums are tried only when their full name contains the return type name
                        // as a substring; 'Color' lets both 'A.Color' and 'A.ColorMode' through,
                        // and the exact test in the enum branch then decides.
                        if (enm.Name.Contains(UDM.ReturnType.Name))
                        {
                            FindAndReplaceUDM(enm, UDM, usingName);
                            if (UDM.ReturnType.IsKnownType)
                            {
                                return;
                            }
                        }
                    }
                    foreach (var nsp in ns.Namespaces)
                    {
                        FindAndReplaceUDM(nsp, UDM, usingName);
                        if (UDM.ReturnType.IsKnownType)
                        {
                            return;
                        }
                    }
                }
                else if (baseClass is Class || baseClass is Struct)
                {
                    Class cls = baseClass as Class;
                    // The return type names this class, with the using prefix or the class's own
                    // namespace, and resolves to the class's full name.
                    string clsNamespace = cls.Name.Substring(0, cls.Name.Length - cls.Name.Split('.')[cls.Name.Split('.').Count() - 1].Count());
                    if (usingName + UDM.ReturnType.Name == cls.Name || clsNamespace + UDM.ReturnType.Name == cls.Name)
                    {
                        UDM.ReturnType.Name = cls.Name;
                        UDM.ReturnType.IsKnownType = true;
                        return;
                    }
                    foreach (var strc in cls.Structs)
                    {
                        FindAndReplaceUDM(strc, UDM, usingName);
                        if (UDM.ReturnType.IsKnownType)
                        {
                            return;
                        }
                    }
                    foreach (var c in cls.Classes)
                    {
                        FindAndReplaceUDM(c, UDM, usingName);
                        if (UDM.ReturnType.IsKnownType)
                        {
                            return;
                        }
                    }
                }
                else if (baseClass is Enum)
                {
                    Enum enm = baseClass as Enum;
                    string clsNamespace = enm.Name.Substring(0, enm.Name.Length - enm.Name.Split('.')[enm.Name.Split('.').Count() - 1].Count());
                    if (usingName + UDM.ReturnType.Name == enm.Name || clsNamespace + UDM.ReturnType.Name == enm.Name)
                    {
                        UDM.ReturnType.Name = enm.Name;
                        UDM.ReturnType.IsKnownType = true;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the unknown base names of one inheritance entry against classes, structs and
        /// interfaces. A matching class goes into inheritance.Class and a matching interface into
        /// inheritance.Interface, and the name is removed from UnkownInheritance. At most one name
        /// is resolved per visit to a class or interface, because the method returns after the
        /// first match.
        /// </summary>
        private void FindInheritance(Model.Base baseClass, Inheritance inheritance, bool found, string usingName)
        {
            if (!found)
            {
                if (baseClass is Namespace)
                {
                    Namespace ns = baseClass as Namespace;
                    foreach (var cls in ns.Classes)
                    {
                        FindInheritance(cls, inheritance, found, usingName);
                        if (found)
                        {
                            return;
                        }
                    }
                    foreach (var strc in ns.Structs)
                    {
                        FindInheritance(strc, inheritance, found, usingName);
                        if (found)
                        {
                            return;
                        }
                    }
                    foreach (var iface in ns.Interfaces)
                    {
                        FindInheritance(iface, inheritance, found, usingName);
                        if (found)
                        {
                            return;
                        }
                    }
                    foreach (var nSpace in ns.Namespaces)
                    {
                        FindInheritance(nSpace, inheritance, found, usingName);
                        if (found)
                        {
                            return;
                        }
                    }
                }
                else if (baseClass is Class || baseClass is Struct)
                {
                    Class cls = baseClass as Class;
                    for (int i = 0; i < inheritance.UnkownCount(); i++)
                    {
                        // Uses the same namespace prefix rule: a base named 'Base' matches class
                        // 'A.Base' through 'A.'.
                        string clsNamespace = cls.Name.Substring(0, cls.Name.Length - cls.Name.Split('.')[cls.Name.Split('.').Count() - 1].Count());
                        if (usingName + inheritance.UnkownInheritance[i] == cls.Name || clsNamespace + inheritance.UnkownInheritance[i] == cls.Name)
                        {
                            inheritance.Class.Add(cls);
                            inheritance.UnkownInheritance.Remove(inheritance.UnkownInheritance[i]);
                            i--;
                            found = true;
                            return;
                        }
                    }
                    foreach (var strct in cls.Structs)
                    {
                        FindInheritance(strct, inheritance, found, usingName);
                        if (found)
                        {
                            return;
                        }
                    }
                    foreach (var c in cls.Classes)
                    {
                        FindInheritance(c, inheritance, found, usingName);
                        if (found)
                        {
                            return;
                        }
                    }
                }
                else if (baseClass is Interface)
                {
                    Interface iface = baseClass as Interface;
                    for (int i = 0; i < inheritance.UnkownCount(); i++)
                    {
                        string clsNamespace = iface.Name.Substring(0, iface.Name.Length - iface.Name.Split('.')[iface.Name.Split('.').Count() - 1].Count());
                        if (usingName + inheritance.UnkownInheritance[i] == iface.Name || clsNamespace + inheritance.UnkownInheritance[i] == iface.Name)
                        {
                            inheritance.Interface.Add(iface);
                            inheritance.UnkownInheritance.Remove(inheritance.UnkownInheritance[i]);
                            i--;
                            found = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds a field, parameter or accessed variable with the same name as _refVar and gives
        /// _refVar that declaration's Type. Namespaces recurse into classes, structs, interfaces
        /// and nested namespaces; classes check their fields, then their methods, structs and
        /// nested classes. The walk stops once the type has a name, so the first named match in
        /// this order wins.
        /// </summary>
        private void FindReferences(Model.Base baseClass, Variables _refVar)
        {
            if (baseClass is Namespace)
            {
                Namespace ns = baseClass as Namespace;
                foreach (var cls in ns.Classes)
                {
                    FindReferences(cls, _refVar);
                    if (_refVar.Type.Name != null)
                    {
                        return;
                    }
                }
                foreach (var strc in ns.Structs)
                {
                    FindReferences(strc, _refVar);
                    if (_refVar.Type.Name != null)
                    {
                        return;
                    }
                }
                foreach (var iface in ns.Interfaces)
                {
                    FindReferences(iface, _refVar);
                    if (_refVar.Type.Name != null)
                    {
                        return;
                    }
                }
                foreach (var nSpace in ns.Namespaces)
                {
                    FindReferences(nSpace, _refVar);
                    if (_refVar.Type.Name != null)
                    {
                        return;
                    }
                }
            }
            else if (baseClass is Class || baseClass is Struct)
            {
                Class cls = baseClass as Class;
                // Fields are checked before methods, so a field is found ahead of a parameter or
                // local with the same name in one of that class's methods.
                foreach (var field in cls.Fields)
                {
                    if (_refVar.Name == field.Name)
                    {
                        _refVar.Type = field.Type;
                        return;
                    }
                }
                foreach (var method in cls.Methods)
                {
                    FindReferences(method, _refVar);
                    if (_refVar.Type.Name != null)
                    {
                        return;
                    }
                }
                foreach (var strc in cls.Structs)
                {
                    FindReferences(strc, _refVar);
                    if (_refVar.Type.Name != null)
                    {
                        return;
                    }
                }
                foreach (var c in cls.Classes)
                {
                    FindReferences(c, _refVar);
                    if (_refVar.Type.Name != null)
                    {
                        return;
                    }
                }
                foreach (var field in cls.Fields)
                {
                    if (_refVar.Name == field.Name)
                    {
                        _refVar.Type = field.Type;
                        return;
                    }
                }
            }
            else if (baseClass is Method)
            {
                Method meth = baseClass as Method;
                // Within a method, parameters are checked before accessed variables.
                foreach (var param in meth.Parameters)
                {
                    if (_refVar.Name == param.Name)
                    {
                        _refVar.Type = param.Type;
                        return;
                    }
                }
                foreach (var accVar in meth.AccessedVariables)
                {
                    // Variables that are themselves references are skipped, so one reference is
                    // never resolved from another.
                    if (accVar != null && !accVar.IsReferenced)
                    {
                        if (_refVar.Name == accVar.Name)
                        {
                            _refVar.Type = accVar.Type;
                            return;
                        }
                    }
                }
            }
            else if (baseClass is Interface)
            {
                Interface iface = baseClass as Interface;
                foreach (var field in iface.Fields)
                {
                    // Interface fields flagged IsReferenced are skipped for the same reason.
                    if (!field.IsReferenced)
                    {
                        if (_refVar.Name == field.Name)
                        {
                            _refVar.Type = field.Type;
                            return;
                        }
                    }
                }
            }
        }
    }
}
