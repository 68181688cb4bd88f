/*
 * These tests push C# and VB sources through the shared Control object: Load_Files, then
 * Parse_All_Files, then Get_Code_Model, then checks on classes, bases, calls, methods and
 * decisions nested inside one another. One test runs metric scripts through
 * Operations.CalcMetrics. It waits for the first progress report of 100, then reads CustomMetrics
 * and the CSV from Generate_CSV. Control keeps its state from one test to the next, so every test
 * that loads files calls Initialize first. The other tests cover how a failing script raises
 * Events.ParserError and how TrendData survives a trip through an XML file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TELNETRA.Apps.Metrics;
using TELNETRA.Apps.Metrics.DisplayModel;
using TELNETRA.ZENDELIA.API;
using TELNETRA.ZENDELIA.API.Messaging;
using TELNETRA.ZENDELIA.Model;
using Xunit;

namespace TELNETRA.Tests
{
    /// <summary>Control is one object for the whole program, so these tests run one after another.</summary>
    public class MetricsPipelineTests : IDisposable
    {
        /// <summary>
        /// Square derives from Shape, and Corner is nested in Square, so the Shapes namespace holds
        /// three classes. Area has an if whose branch holds a for loop, and an else. A base of 1,
        /// plus 1 for the if and 1 for the for, gives the cyclomatic complexity of 3 that is
        /// checked later.
        /// </summary>
        private const string CSharpSource = @"using System;
namespace Shapes
{
    public class Shape { public int Sides; public Square Next() { return null; } }
    public class Square : Shape
    {
        private int mSize;
        public int Area(int scale)
        {
            if (scale > 0)
            {
                for (int i = 0; i < scale; i++) { mSize++; }
            }
            else
            {
                mSize = 0;
            }
            return mSize;
        }
        public class Corner { }
    }
}";

        /// <summary>
        /// Kind has a Select Case with two cases, and a While loop sits inside Case Else. The
        /// module method Count has a single For loop, so its complexity is 1 + 1 = 2.
        /// </summary>
        private const string VBSource = @"Imports System
Namespace Geometry
    Public Class Circle
        Private mRadius As Double
        Public Function Kind(ByVal n As Integer) As String
            Select Case n
                Case 1
                    Return ""one""
                Case Else
                    While n > 1
                        n = n - 1
                    End While
            End Select
            Return ""many""
        End Function
    End Class
    Module Tools
        Sub Count(ByVal n As Integer)
            For i As Integer = 1 To n
            Next
        End Sub
    End Module
End Namespace";

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own empty
        /// folder, and Dispose removes it.
        /// </summary>
        private readonly string mFolder = Directory.CreateTempSubdirectory("telnetra").FullName;
        /// <summary>
        /// Instance hands back the one Control that all tests share, so what one test loads or sets
        /// can still be there in the next test.
        /// </summary>
        private readonly Control mControl = Control.Instance();

        /// <summary>
        /// The file is overwritten if it exists, and the full path comes back ready to pass to
        /// Load_Files or Load_File.
        /// </summary>
        private string Write(string name, string text)
        {
            string path = Path.Combine(mFolder, name);
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            // Deleting recursively also removes metrics.csv and trend.xml, which the tests write
            // into the same folder.
            Directory.Delete(mFolder, true);
        }

        [Fact]
        public void ParsesCSharpAndVBIntoTheCodeModel()
        {
            string cs = Write("Square.cs", CSharpSource);
            string vb = Write("Circle.vb", VBSource);
            // Block and Tools are declared in the same file as Cube, and Tools comes after the
            // call to Tools.Edge inside Size.
            string solids = Write("Cube.cs", "namespace Solids { public class Block { } public class Cube : Block { int Size() { return Tools.Edge(2); } } public class Tools { public static int Edge(int n) { return n; } } }");
            mControl.Initialize();
            Assert.True(mControl.Load_Files(new List<string> { cs, vb, solids }));
            Assert.True(mControl.Parse_All_Files());

            // The model is asked for twice, so the class count below shows that asking again does
            // not add the nested Corner a second time.
            mControl.Get_Code_Model();
            var model = mControl.Get_Code_Model();
            Namespace shapes = model.Single(n => n.Name == "Shapes");
            // A nested class is listed once, however often the model is asked for.
            Assert.Equal(3, shapes.Classes.Count);
            Class square = shapes.Classes.Single(c => c.Name == "Shapes.Square");
            Assert.Equal(cs, square.Source);
            // Square has exactly one resolved base and, on the next line, no unresolved ones.
            Assert.Equal("Shapes.Shape", Assert.Single(square.Inheritance.Class).Name);
            Assert.Empty(square.Inheritance.UnkownInheritance);
            // A base in a later file is found after Square's base was.
            Class cube = model.Single(n => n.Name == "Solids").Classes.Single(c => c.Name == "Solids.Cube");
            Assert.Equal("Solids.Block", Assert.Single(cube.Inheritance.Class).Name);
            // A call whose argument type is not known yet still finds its method's class.
            Assert.Equal("Solids.Tools", Assert.Single(cube.Methods.Single().InvokedMethods).Attribute.Type.Name);
            // A user-defined return type resolves to its class.
            Assert.Equal("Shapes.Square", shapes.Classes.Single(c => c.Name == "Shapes.Shape").Methods.Single().ReturnType.Name);

            Method area = Assert.Single(square.Methods);
            Assert.Equal("Area", area.Name);
            Assert.Equal("scale", Assert.Single(area.Parameters).Name);
            // The if sits at the top level of Area. The for is inside its branch, so it is marked
            // nested and listed in the if's Nested, and the else is recorded there as well.
            IfStatement ifStatement = Assert.Single(area.Decisions.IfStatements);
            Assert.False(ifStatement.IsNested);
            ForStatement forStatement = Assert.Single(area.Decisions.ForStatements);
            Assert.True(forStatement.IsNested);
            Assert.Contains(forStatement, ifStatement.Nested);
            Assert.Contains(ifStatement.Nested, d => d is ElseStatement);

            Class circle = model.Single(n => n.Name == "Geometry").Classes.Single();
            Assert.Equal("Geometry.Circle", circle.Name);
            Method kind = Assert.Single(circle.Methods);
            // A VB "As String" return type comes back under the name String.
            Assert.Equal("String", kind.ReturnType.Name);
            SwitchStatement select = Assert.Single(kind.Decisions.SwitchStatements);
            // Case 1 and Case Else make two cases, and the While is found in the second one, at
            // index 1.
            Assert.Equal(2, select.CaseStatements.Count);
            WhileLoop loop = Assert.Single(kind.Decisions.WhileLoops);
            Assert.True(loop.IsNested);
            Assert.Contains(loop, select.CaseStatements[1].Nested);
        }

        [Fact]
        public void LoadFilesIsAllOrNothing()
        {
            string cs = Write("Square.cs", CSharpSource);
            mControl.Initialize();
            // One missing path, and then one .txt file, each make Load_Files return false. The
            // empty model below shows that Square.cs, listed first, was not kept either.
            Assert.False(mControl.Load_Files(new List<string> { cs, Path.Combine(mFolder, "Missing.cs") }));
            Assert.False(mControl.Load_Files(new List<string> { cs, Write("notes.txt", "text") }));
            mControl.Parse_All_Files();
            Assert.Empty(mControl.Get_Code_Model());
        }

        [Fact]
        public void SyntaxErrorsFailTheFileUnlessAllowed()
        {
            // "int x = ;" has no expression after the equals sign, so the file has a syntax error.
            string broken = Write("Broken.cs", "namespace N { class C { void M() { int x = ; } } }");
            mControl.Initialize();
            mControl.Load_File(broken);
            mControl.SetAllowErrors = false;
            Assert.False(mControl.Parse_All_Files());
            mControl.SetAllowErrors = true;
            Assert.True(mControl.Parse_All_Files());
            // The flag is set back to false because Control is shared, and later tests parse with
            // whatever value is left here.
            mControl.SetAllowErrors = false;
        }

        [Fact]
        public void CalcMetricsRunsEveryScriptBeforeCompleteAndWritesTheCsv()
        {
            string cs = Write("Square.cs", CSharpSource);
            string vb = Write("Circle.vb", VBSource);
            string script = Path.Combine(AppContext.BaseDirectory, "Scripts", "CyclomaticComplexity.ipy");
            // The script stores one result under 'Files' through the shared Control, and the
            // callback below checks for it under the key "files".
            string last = Write("Files.ipy", "import clr\nclr.AddReference('TELNETRA')\nimport TELNETRA.ZENDELIA.API\nTELNETRA.ZENDELIA.API.Control.Instance().Store_Results('Files', 1)\n");
            Operations operations = new Operations();
            // The callback sets done, and the test thread waits on it for up to 60 seconds,
            // because CalcMetrics is waited on only through this event.
            ManualResetEventSlim done = new ManualResetEventSlim();
            bool lastStoredBeforeComplete = false;
            // The first report of 100 is the one that raises Complete in the program.
            operations.ReportProgress = (progress, state) => { if (progress == 100 && !done.IsSet) { lastStoredBeforeComplete = mControl.CustomMetrics.ContainsKey("files"); done.Set(); } };
            operations.CalcMetrics(new List<string> { cs, vb }, new List<Scripts> { new Scripts { FileLocation = script, RunScript = true }, new Scripts { FileLocation = last, RunScript = true } });
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)));
            Assert.True(lastStoredBeforeComplete);

            Control.Results area = mControl.CustomMetrics["cyclomatic complexity"]["Area"];
            // 3 is Area's count from the C# sample: a base of 1, plus the if, plus the for.
            Assert.Equal(3, area.Value);
            Assert.Equal(cs, area.Source);
            // A method of a VB Module is measured too.
            Assert.Equal(2, mControl.CustomMetrics["cyclomatic complexity"]["Count"].Value);
            string csv = Path.Combine(mFolder, "metrics.csv");
            mControl.Generate_CSV(csv);
            // Each CSV row holds the metric name, the method name and the value.
            Assert.Contains("cyclomatic complexity,Area,3", File.ReadAllLines(csv));
        }

        [Fact]
        public void AFailingScriptReportsItsPath()
        {
            // The script raises an exception, so it cannot finish.
            string script = Write("broken.ipy", "raise Exception('no metric')");
            Output reported = null;
            // The handler keeps the sender as an Output. It is removed in finally so that the
            // shared Events instance does not keep it after this test.
            ParserErrorEventHandler handler = (sender, e) => reported = sender as Output;
            Events.Instance.ParserError += handler;
            try
            {
                Assert.False(mControl.Execute_Script(script));
            }
            finally
            {
                Events.Instance.ParserError -= handler;
            }
            Assert.Equal(script, reported.FilePath);
            Assert.Contains("no metric", reported.Message);
        }

        [Fact]
        public void TrendDataReadsBackWhatWasWritten()
        {
            TrendData trend = new TrendData { TrendName = "Area", Metric = "cyclomatic complexity", MetricLoc = "Square.cs" };
            DateTime when = new DateTime(2026, 1, 2, 3, 4, 5);
            trend.MetricData.Add(new KeyValuePair<DateTime, float>(when, 3.5f));
            string file = Path.Combine(mFolder, "trend.xml");
            trend.WriteObject(file);

            // ReadObject is called on a new, empty TrendData and returns the object read from the
            // file.
            TrendData back = new TrendData().ReadObject(file);
            Assert.Equal("Area", back.TrendName);
            Assert.Equal("Square.cs", back.MetricLoc);
            // The single entry has to come back with the same DateTime and the same float value.
            Assert.Equal(new KeyValuePair<DateTime, float>(when, 3.5f), Assert.Single(back.MetricData));
        }
    }
}
