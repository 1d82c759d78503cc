/*
 * Checks trend analysis in batch mode with the -trend option, once over two solution folders and
 * once over git commits. changeSample edits a copy of the sample so that one smell disappears and
 * one appears while the non-blank line count stays the same, and the expected rows rely on that.
 * The solution case lists two copies as versions. The git case commits three states and lets the
 * program pick two of them.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace RenvaRex.Tests
{
    public class TrendTests
    {
        /// <summary>
        /// Gives Registry.Count a default case (a Missing Default removed) and Shape.Area a magic
        /// number (one introduced).
        /// </summary>
        private static void changeSample(string folder)
        {
            string registry = Path.Combine(folder, "Lib", "Registry.cs");
            // Turning the "none" case into default: gives the switch a default and takes away its
            // Missing Default, without adding or removing a line.
            File.WriteAllText(registry, File.ReadAllText(registry).Replace("case \"none\":", "default:"));
            string shape = Path.Combine(folder, "Lib", "Shape.cs");
            // Unlike 0, the value 2.5 is reported as a magic number, so this adds one
            // implementation smell.
            File.WriteAllText(shape, File.ReadAllText(shape).Replace("return 0;", "return 2.5;"));
        }

        [Fact]
        public void TrendOverSolutionsCountsTheSmellsIntroducedAndRemoved()
        {
            string folder = TestSupport.NewFolder("trend");
            TestSupport.CopyFolder(TestSupport.SampleFolder, Path.Combine(folder, "v1"));
            TestSupport.CopyFolder(TestSupport.SampleFolder, Path.Combine(folder, "v2"));
            changeSample(Path.Combine(folder, "v2"));
            string batchFile = Path.Combine(folder, "batch.txt");
            File.WriteAllLines(batchFile, new[]
            {
                "[Solutions for trend analysis]", "v1; \"" + Path.Combine(folder, "v1", "Sample.sln") + "\"", "v2; \"" + Path.Combine(folder, "v2", "Sample.sln") + "\"",
                "[Exempt projects]", "App"
            });
            // LOC counts non-blank lines of Lib's .cs files. The count is the same for v1 and v2,
            // because changeSample replaces text within lines.
            int libLoc = Directory.GetFiles(Path.Combine(folder, "v1", "Lib"), "*.cs", SearchOption.AllDirectories).Sum(f => File.ReadAllLines(f).Count(l => l.Trim() != ""));

            TestSupport.RunBehindLicenceCheck(batchFile, "-trend", folder);

            // v1, as the first version, has 4 design, 1 implementation and 2 architecture smells,
            // with none introduced or removed. v2 keeps those totals because one smell is removed
            // and one introduced, which gives 1 and 1.
            Assert.Equal(new[] { "Version,LOC,DesignSmells,ImplementationSmells,ArchitectureSmells,SmellsIntroduced,SmellsRemoved", "v1," + libLoc + ",4,1,2,0,0", "v2," + libLoc + ",4,1,2,1,1" },
                File.ReadAllLines(Path.Combine(folder, "TrendAnalysis.csv")));
            // For this sample, Hotspots.csv holds only its header row.
            Assert.Equal(new[] { "Version,Project,Namespace,Type,SmellCount" }, File.ReadAllLines(Path.Combine(folder, "Hotspots.csv")));
        }

        [Fact]
        public void TrendOverGitCommitsTakesTheChosenVersionsOldestFirst()
        {
            string folder = TestSupport.NewFolder("git-trend");
            string repo = Path.Combine(folder, "repo");
            TestSupport.CopyFolder(TestSupport.SampleFolder, repo);
            TestSupport.RunGit(repo, "init", "-q");
            TestSupport.RunGit(repo, "add", "-A");
            TestSupport.RunGit(repo, "commit", "-q", "-m", "first");
            string first = TestSupport.RunGit(repo, "rev-parse", "HEAD").Trim();
            // The second commit only appends a comment line, so it changes no smell.
            File.AppendAllText(Path.Combine(repo, "App", "Program.cs"), "// second\n");
            TestSupport.RunGit(repo, "commit", "-q", "-a", "-m", "second");
            changeSample(repo);
            TestSupport.RunGit(repo, "commit", "-q", "-a", "-m", "third");
            string third = TestSupport.RunGit(repo, "rev-parse", "HEAD").Trim();
            string batchFile = Path.Combine(folder, "batch.txt");
            File.WriteAllLines(batchFile, new[]
            {
                "[Git repo path]", repo, "[Temp folder path]", Path.Combine(folder, "copy"), "[Git bash path]", "/bin/bash", "[Auto choose versions]", "2"
            });

            TestSupport.RunBehindLicenceCheck(batchFile, "-trend", folder);

            // Column 1, the LOC, is removed before comparing. App isn't exempt here, so
            // implementation smells are 4 (App's three plus Lib's one), not 1 as in the solution
            // case.
            Assert.Equal(new[] { first + ",4,4,2,0,0", third + ",4,4,2,1,1" },
                File.ReadAllLines(Path.Combine(folder, "TrendAnalysis.csv")).Skip(1).Select(l => string.Join(",", l.Split(',').Where((v, i) => i != 1))));
        }
    }
}
