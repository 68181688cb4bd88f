/*
 * These tests cover the project file kept by ProjectInfo and the recent list kept by
 * RecentProjects. Before each test, XDG_DATA_HOME points at a data folder inside a temporary
 * folder, so on Linux any local application data lands there. Dispose puts the old value back.
 * Projects are created, saved, decrypted, saved again with SaveAs, and replaced, and the recent
 * list is filled past its limit and then read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TELNETRA.Display.Windows.WPFModel;
using Xunit;

namespace TELNETRA.Tests
{
    /// <summary>The project file and the recent list, with the local application data in a temporary folder.</summary>
    public class ProjectFileTests : IDisposable
    {
        private readonly string mFolder = Directory.CreateTempSubdirectory("telnetra").FullName;
        /// <summary>
        /// The value is null when the variable was not set. Passing null back in Dispose then
        /// removes the variable again.
        /// </summary>
        private readonly string mOldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public ProjectFileTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(mFolder, "data"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", mOldData);
            Directory.Delete(mFolder, true);
        }

        [Fact]
        public void ANewProjectGetsTheSkeletonFile()
        {
            // The Projects folder does not exist yet, and LoadProjectInfo still returns true and
            // writes a file holding only the root element with the project name.
            string path = Path.Combine(mFolder, "Projects", "Apollo.telnetra");
            ProjectInfo info = new ProjectInfo { ProjectName = "Apollo" };
            Assert.True(info.LoadProjectInfo(path));
            Assert.Equal("<TELNETRAProject name=\"Apollo\" />", File.ReadAllText(path));
        }

        [Fact]
        public void SavedSourcesAndMetricsComeBackThroughDecryption()
        {
            string path = Path.Combine(mFolder, "Apollo.telnetra");
            ProjectInfo info = new ProjectInfo { ProjectName = "Apollo", ProjectFullPath = path };
            info.LoadProjectInfo(path);
            info.SourceFiles.Add("/src/Square.cs");
            info.ActivatedMetrics.Add("CyclomaticComplexity.ipy");
            Assert.True(info.Save());
            // The saved file does not contain the source path as plain text, so DecryptFile has to
            // run before LoadProjectInfo can read the lists back.
            Assert.DoesNotContain("Square.cs", File.ReadAllText(path));

            ProjectInfo opened = new ProjectInfo();
            opened.DecryptFile(path);
            Assert.True(opened.LoadProjectInfo(path));
            Assert.Equal(new List<string> { "/src/Square.cs" }, opened.SourceFiles);
            Assert.Equal(new List<string> { "CyclomaticComplexity.ipy" }, opened.ActivatedMetrics);
        }

        [Fact]
        public void SaveAsOntoItsOwnFileKeepsTheProject()
        {
            string path = Path.Combine(mFolder, "Apollo.telnetra");
            ProjectInfo info = new ProjectInfo { ProjectName = "Apollo", ProjectFullPath = path };
            info.LoadProjectInfo(path);
            info.SourceFiles.Add("/src/Square.cs");
            // SaveAs is given the project's own path, and the file it writes can be loaded again
            // without DecryptFile.
            Assert.True(info.SaveAs(path));
            ProjectInfo opened = new ProjectInfo();
            Assert.True(opened.LoadProjectInfo(path));
            Assert.Equal(new List<string> { "/src/Square.cs" }, opened.SourceFiles);
        }

        [Fact]
        public void ANewProjectAfterOneWithSourcesStartsEmpty()
        {
            ProjectInfo info = new ProjectInfo { ProjectName = "Apollo" };
            info.LoadProjectInfo(Path.Combine(mFolder, "Apollo.telnetra"));
            info.SourceFiles.Add("/src/Square.cs");
            info.ActivatedMetrics.Add("CyclomaticComplexity.ipy");
            // Loading a second path into the same object empties both lists that the first project
            // filled.
            Assert.True(info.LoadProjectInfo(Path.Combine(mFolder, "Gemini.telnetra")));
            Assert.Empty(info.SourceFiles);
            Assert.Empty(info.ActivatedMetrics);
        }

        [Fact]
        public void RecentProjectsKeepTheNewestTenFirst()
        {
            RecentProjects recent = new RecentProjects();
            // After p0 to p11 are inserted, newest first, only p11 down to p2 fit in ten places.
            // Inserting p5 again moves it to the front without a second copy, so p2 is still the
            // last entry.
            for (int i = 0; i < 12; i++)
            {
                recent.InsertUpdateRecent("p" + i);
            }
            recent.InsertUpdateRecent("p5");

            List<string> expected = new List<string> { "p5", "p11", "p10", "p9", "p8", "p7", "p6", "p4", "p3", "p2" };
            Assert.Equal(expected, recent.LoadRecent());
            // A new RecentProjects reads the same list, so the list is kept outside the object.
            Assert.Equal(expected, new RecentProjects().LoadRecent());
        }
    }
}
