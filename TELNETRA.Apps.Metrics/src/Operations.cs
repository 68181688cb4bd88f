/*
 * Runs a metrics job on a background task. It loads each file into the shared API controller,
 * parses them all, then walks the script list and runs the enabled scripts, reporting progress and
 * state through optional delegate callbacks. Any exception becomes an Error-typed Output sent to
 * ReportErrors, and the run ends with a 100 "Stopped" report. A nested write-only Stream splits
 * written bytes into lines for a callback. Python_OnWrite wraps such text as Script-typed Output
 * for the PythonError handler.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TELNETRA.ZENDELIA.API;
using TELNETRA.ZENDELIA.Model;

namespace TELNETRA.Apps.Metrics
{
    public class Operations
    {
        /// <summary>
        /// These callbacks are public fields that callers may leave null; each call checks for null
        /// first.
        /// </summary>
        public PythonErrorHandler PythonError;
        public ReportProgressHandler ReportProgress;
        public ReportErrorsHandler ReportErrors;

        /// <summary>
        /// Both come from static Instance calls. The parser's Stopped flag, set outside this class,
        /// is what ends a run early.
        /// </summary>
        ControlParser mControlParser = ControlParser.Instance();
        Control mApiController = Control.Instance();

        /// <summary>
        /// Reads the controller's code model, which only reflects loaded files once Parse_All_Files
        /// has run.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Namespace> CodeStruct
        {
            get { return mApiController.Get_Code_Model(); }
        }

        public void CalcMetrics(List<string> fileNames, List<Scripts> scripts)
        {
            // Initialize runs on the caller's thread before the task starts, so CalcMetrics
            // returns while loading is still under way.
            mApiController.Initialize();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    double progress;
                    var index = 0;
                    foreach (var file in fileNames)
                    {
                        mApiController.Load_File(file);
                        // The ratio is taken before index grows, so 4 files report 0, 25, 50 and
                        // 75, never 100. With no files the loop body never runs, so it never
                        // divides by zero.
                        progress = (double)index / fileNames.Count * 100;
                        ReportProgressCall(progress, "Opening Files");
                        index++;
                    }
                    // Parsing starts only after every file is loaded.
                    mApiController.Parse_All_Files();

                    index = 0;
                    double scriptsStarted = 0;
                    foreach (var script in scripts)
                    {
                        if (mControlParser.Stopped)
                        {
                            ReportProgressCall(100, "Stopped");
                            break;
                        }
                        // Scripts with RunScript off still advance progress. With 3 scripts both
                        // "Executing Scripts" and "Gathering Metrics" report 0, 33.3 and 66.7, so
                        // only the final report reaches 100, after the last script has run.
                        ReportProgressCall(scriptsStarted / scripts.Count() * 100, "Executing Scripts");
                        scriptsStarted++;
                        if (script.RunScript)
                        {
                                mApiController.Execute_Script(script.FileLocation);
                        }
                        progress = (double)index / scripts.Count * 100;
                        ReportProgressCall(progress, "Gathering Metrics");
                        index++;
                    }

                    ReportProgressCall(100, "Stopped");
                }
                catch (Exception ex)
                {
                    // Any failure in loading, parsing or a script ends the whole run. The location
                    // fields are zero because an exception carries no source position here.
                    Output output = new Output();
                    output.TypeEnum = OutputType.Error;
                    output.Message = ex.Message;
                    output.LineNumber = 0;
                    output.ColumnNumber = 0;
                    output.Position = 0;
                    ReportErrorsCall(output);
                    ReportProgressCall(100, "Stopped");
                }
            });
        }

        /// <summary>
        /// Runs on the background task's thread, so a handler that updates a UI must marshal to its
        /// own thread.
        /// </summary>
        private void ReportProgressCall(double progress, string state)
        {
            if (ReportProgress != null)
            {
                ReportProgress(progress, state);
            }
        }

        private void ReportErrorsCall(Output output)
        {
            if (ReportErrors != null)
            {
                ReportErrors(output);
            }
        }

        private void Python_OnWrite(string s)
        {
            if (PythonError != null)
            {
                Output output = new Output();
                output.TypeEnum = OutputType.Script;
                output.Message = s;
                output.LineNumber = 0;
                output.ColumnNumber = 0;
                output.Position = 0;
                PythonError(output);
            }
        }

        /// <summary>
        /// Write-only stream; every read, seek and length member throws NotSupportedException.
        /// </summary>
        internal class PythonStream : Stream
        {
            internal delegate void OnWriteCallback(string s);
            internal OnWriteCallback OnWrite;

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override void Flush() { }
            public override long Length { get { throw new NotSupportedException("Seek not supported"); } }
            public override long Position
            {
                get { throw new NotSupportedException("Seek not supported"); }
                set { throw new NotSupportedException("Seek not supported"); }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException("Reed not supported");
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException("Seek not supported");
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException("Seek not supported");
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                // A write holding only a newline returns at once and sends nothing.
                if (count == 1 && buffer[offset] == '\n') return;
                StringBuilder sb = new StringBuilder();
                // Each byte becomes one char. A newline passes on the line gathered so far and a
                // carriage return is dropped, so each line is sent on its own. For example,
                // "a\nb\r" sends "a", then "b".
                while (count > 0)
                {
                    // Casting each byte to char means a multi-byte UTF-8 character arrives as
                    // several separate chars.
                    char c = (char)buffer[offset];
                    if (c == '\n')
                    {
                        if (sb.Length > 0) OnWrite(sb.ToString());
                        sb.Length = 0;
                    }
                    else if (c == '\r')
                    {
                        // skip...
                    }
                    else
                    {
                        sb.Append(c);
                    }
                    offset++;
                    count--;
                }
                // Text after the last newline is sent at once, so a line split across two Write
                // calls reaches OnWrite as two pieces.
                if (sb.Length > 0) OnWrite(sb.ToString());
            }
        }
    }


    /// <summary>
    /// The three handler types used by the public callback fields above.
    /// </summary>
    public delegate void PythonErrorHandler(Output output);
    public delegate void ReportErrorsHandler(Output output);
    public delegate void ReportProgressHandler(double progress, string state);
}
