/*
 * Runs the built program as a child process to check its console output and exit code, and calls
 * the argument parser and the update check directly. The theory swaps the {sln} and {out} tokens
 * in each argument string for the sample solution path and a fresh export folder, so each case
 * gets real paths. The batch-file fact writes each section the parser reads and checks where it
 * lands in InputCommand and BatchOptions. The update fact writes a small version file and checks
 * which current versions are offered a newer one.
 */
using Wellarex.Update;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RenvaRex.Tests
{
    public class CommandLineTests
    {
        /// <summary>
        /// Every case must end with exit code 1. The first five are argument errors. The last
        /// passes valid arguments and expects the licence refusal, printed after the processing
        /// notice.
        /// </summary>
        [Theory]
        [InlineData("", "Usage: RenvaRex <InputArg>")]
        [InlineData("{sln}", "Argument error!! Please specify appropriate arguments.")]
        [InlineData("missing.sln {out}", "Argument error!! The specified file doesn't exists: missing.sln")]
        [InlineData("{sln} -Q {out}", "Argument error!! The specified export option is not valid: -Q")]
        [InlineData("{sln} -trend {out}", "Argument error!! Trend analysis can only be carried out with batch file.")]
        [InlineData("{sln} {out}", "Processing. Please wait...\nWellarex:The application could not find a valid license or the license has expired.")]
        public void ArgumentErrorsAndTheLicenceRefusalExitWithOne(string args, string expected)
        {
            // Each case gets its own new folder, so {out} always names an existing, empty folder.
            string exportFolder = TestSupport.NewFolder("my-out");
            // The executable is looked for beside the test assembly. Only standard output is
            // redirected, so each expected text must be written there.
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "RenvaRex")) { RedirectStandardOutput = true };
            // Splitting on spaces with RemoveEmptyEntries turns the empty case into zero
            // arguments, which is what gives the usage text. ArgumentList passes each item as one
            // argument without shell quoting.
            foreach (string arg in args.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                // For example, "{sln} -Q {out}" becomes three arguments: the full path of
                // Sample.sln, -Q, and the new folder's path.
                startInfo.ArgumentList.Add(arg.Replace("{sln}", Path.Combine(TestSupport.SampleFolder, "Sample.sln")).Replace("{out}", exportFolder));
            }
            using (Process process = Process.Start(startInfo))
            {
                // The whole output is read before WaitForExit, because waiting first could block
                // if the child fills the redirected pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Contains is used rather than Equal, so other output lines don't matter. The last
                // case's expected text spans two lines joined by \n.
                Assert.Contains(expected, output);
                Assert.Equal(1, process.ExitCode);
            }
        }

        [Fact]
        public void BatchFileSectionsAreParsedIntoBatchOptions()
        {
            string folder = TestSupport.NewFolder();
            string batchFile = Path.Combine(folder, "batch.txt");
            // The blank line inside [Projects] must be dropped, since the list below holds one
            // path. Trend solutions are written as version; "path" and must come back with the
            // quotes removed.
            File.WriteAllLines(batchFile, new[]
            {
                "[Projects]", "/src/App/App.csproj", "", "[Solutions for trend analysis]", "v1; \"/src/v1/App.sln\"", "v2; \"/src/v2/App.sln\"",
                "[Git repo path]", "/src/repo", "[Temp folder path]", "/tmp/copy", "[Versions]", "abc123", "def456",
                "[Exempt projects]", "Tests", "[Git bash path]", "/bin/bash", "[Auto choose versions]", "3"
            });
            InputCommand inputCommand = new InputCommand();
            BatchOptions batchOptions = new BatchOptions();

            // Given a batch file and a folder, the parser turns on batch mode and takes the folder
            // as the export path.
            new InputArgs().interpretInputArgs(new[] { batchFile, folder }, inputCommand, batchOptions);

            Assert.True(inputCommand.isBatchMode);
            Assert.Equal(folder, inputCommand.exportFolderPath);
            Assert.Equal(new[] { "/src/App/App.csproj" }, batchOptions.projectPathList);
            Assert.Equal("v2", batchOptions.solutionList[1].Version);
            Assert.Equal("/src/v2/App.sln", batchOptions.solutionList[1].Path);
            Assert.Equal("/src/repo", batchOptions.gitRepoPath);
            Assert.Equal("/tmp/copy", batchOptions.tempFolderPath);
            Assert.Equal(new[] { "abc123", "def456" }, batchOptions.versionList);
            Assert.Equal(new[] { "Tests" }, batchOptions.exemptProjectList);
            Assert.Equal("/bin/bash", batchOptions.gitBashPath);
            // The single value 3 in [Auto choose versions] must both turn the mode on and set the
            // count.
            Assert.True(batchOptions.IsAutoChooseVersionsMode);
            Assert.Equal(3, batchOptions.autoChooseVersions);
        }

        [Fact]
        public void UpdateCheckGivesOnlyANewerVersion()
        {
            string versionFile = Path.Combine(TestSupport.NewFolder(), "version.xml");
            File.WriteAllText(versionFile, "<versions><Wellarex>2.1.0</Wellarex></versions>");

            // Only a strictly newer listed version is returned. Against 2.0.9 it gives "2.1.0",
            // against an equal 2.1.0 it gives null, and a missing file gives null rather than
            // throwing.
            Assert.Equal("2.1.0", Updater.IsNewVersionAvailable(versionFile, "Wellarex", new Version(2, 0, 9)));
            Assert.Null(Updater.IsNewVersionAvailable(versionFile, "Wellarex", new Version(2, 1, 0)));
            Assert.Null(Updater.IsNewVersionAvailable(versionFile + ".missing", "Wellarex", new Version(1, 0)));
        }
    }
}
