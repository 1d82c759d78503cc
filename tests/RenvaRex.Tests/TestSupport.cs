/*
 * Gives the test classes fresh temp folders, the sample-data location, folder copying, a git
 * runner, a one-project analysis of given sources, and a way to run the program's modes directly.
 * RunBehindLicenceCheck parses arguments into InputCommand and BatchOptions, then picks solution
 * or batch mode from the parsed flag. Parallel test runs are turned off for the assembly, so tests
 * sharing the process environment and the app data folder set at module load run one at a time.
 */
using RenvaRex;
using Wellarex.BE;
using Wellarex.BE.Licensing;
using Wellarex.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenvaRex.Tests
{
    static class TestSupport
    {
        /// <summary>
        /// The app data folder (log, user settings) of the tests and the programs they start is a
        /// temp folder of their own.
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnAppDataFolder()
        {
            // A module initializer runs before any test code in this assembly, so the whole run
            // uses one XDG_CONFIG_HOME. Started processes inherit it through the environment.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
        }

        internal static string SampleFolder
        {
            // Goes four levels up from the build output (bin, configuration, framework, then the
            // test project) to the tests folder, then into data/Sample.
            get { return Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "data", "Sample")); }
        }

        internal static string NewFolder(string name = "renvarex")
        {
            // The GUID in N format is 32 hex digits with no dashes, giving names like my-out-<32
            // hex digits> that don't collide between runs.
            string folder = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        internal static void CopyFolder(string source, string target)
        {
            // Copies files only, creating each target directory as needed, so empty directories
            // are left out. File.Copy throws if a target file already exists, so the target should
            // be new.
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        /// <summary>
        /// Runs the program's modes as RenvaRex.executeAsync does once the licence check has passed.
        /// </summary>
        internal static void RunBehindLicenceCheck(params string[] args)
        {
            InputCommand inputCommand = new InputCommand();
            BatchOptions batchOptions = new BatchOptions();
            new InputArgs().interpretInputArgs(args, inputCommand, batchOptions);
            // The licence type is set to TRIAL directly on the AppManager.
            AppManager appManager = new AppManager { LicenseType = LicenseType.TRIAL };
            if (!inputCommand.isBatchMode)
            {
                // In solution mode the solution path names the run; in batch mode the batch file
                // path does.
                appManager.SolutionName = inputCommand.solutionPath;
                // The projects handed to solution mode are those listed in the .sln file.
                new SolutionMode(inputCommand, appManager).executeAsync(ProjectUtils.getProjects(appManager.SolutionName));
            }
            else
            {
                appManager.SolutionName = inputCommand.batchFilePath;
                new BatchMode(inputCommand, appManager, batchOptions).executeAsync();
            }
        }

        /// <summary>
        /// Writes the sources as one project in a new folder and analyses it as the program does.
        /// </summary>
        internal static AnalyzedProject AnalyzeSources(params string[] sources)
        {
            string folder = NewFolder();
            // The project file lists no sources. The File<i>.cs files written beside it are all
            // the analysis should find.
            File.WriteAllText(Path.Combine(folder, "Test.csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\"></Project>");
            for (int i = 0; i < sources.Length; i++)
            {
                File.WriteAllText(Path.Combine(folder, "File" + i + ".cs"), sources[i]);
            }
            // Single requires the analysis to return exactly one project.
            return new AnalyzeProjects(new AppManager()).analyzeAsync(new List<string> { Path.Combine(folder, "Test.csproj") }).Single();
        }

        internal static string RunGit(string folder, params string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("git") { WorkingDirectory = folder, RedirectStandardOutput = true };
            // Name and email are passed with -c on every call, so commits succeed without any git
            // configuration on the machine.
            foreach (string arg in new[] { "-c", "user.name=Test", "-c", "user.email=test@localhost" }.Concat(args))
            {
                startInfo.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(startInfo))
            {
                // Output is read to the end before waiting, and a non-zero exit fails the calling
                // test at once.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }
    }
}
