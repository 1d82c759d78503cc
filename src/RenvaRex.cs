/*
 * Entry logic of the console tool: it prints a start message, runs startup checks, then hands off
 * to solution mode for a single solution or to batch mode for a batch file. Startup checks prepare
 * the app data folder and telemetry, verify the license, seed configuration files and look for a
 * newer version. The AppManager is created during license validation, so it exists only after
 * startupChecks returns.
 */
using Wellarex.BE;
using Wellarex.BE.Licensing;
using Wellarex.Update;
using Wellarex.Utils;
using System;
using System.IO;
using System.Reflection;

namespace RenvaRex
{
    class RenvaRex
    {
        private InputCommand inputCommand;
        private BatchOptions batchOptions;
        /// <summary>
        /// Created by validateLicense; it stays null until startupChecks has run.
        /// </summary>
        private AppManager appManager;

        /// <summary>
        /// This method performs needed startup checks. Runs project and solution 
        /// modes. 
        /// </summary>
        internal void executeAsync(InputCommand inputCmd, BatchOptions bOptions)
        {
            System.Console.Out.WriteLine("Processing. Please wait...");
            Logger.getInstance().log("Current version: " + Assembly.GetExecutingAssembly().GetName().Version + " Console application");
            Logger.getInstance().log(".NET Framework version: " + DotNetVersion.GetDotNetVersion45Plus());
            Logger.getInstance().log("RenvaRex - Processing start");
            inputCommand = inputCmd;
            batchOptions = bOptions;
            try
            {
                // Must come first: it creates appManager, which both branches below use.
                startupChecks();
                if (!inputCommand.isBatchMode)
                {
                    // In solution mode the solution path serves both as the summary name and as
                    // the source of the project list.
                    appManager.SolutionName = inputCommand.solutionPath;
                    SolutionMode solutionMode = new SolutionMode(inputCommand, appManager);
                    solutionMode.executeAsync(ProjectUtils.getProjects(appManager.SolutionName));
                }
                else
                {
                    // In batch mode SolutionName holds the batch file path instead.
                    appManager.SolutionName = inputCommand.batchFilePath;
                    BatchMode batchMode = new BatchMode(inputCommand, appManager, batchOptions);
                    batchMode.executeAsync();
                }
            }
            catch (Exception ex)
            {
                System.Console.Out.WriteLine("Exception occurred!! " + ex.Message);
                Logger.getInstance().log("RenvaRex - Exception occurred!! " + ex.Message,LogMsgType.ERROR, "",TelemetrySource.RENVAREX);
                return;
            }
            System.Console.Out.WriteLine("Processing complete.");
            Logger.getInstance().log("RenvaRex - Processing complete.");
        }

        /// <summary>
        /// Checks whether the application folder is set in the registry and the needed telemetry setup is done.
        /// It also validates the license status. Finally, a check for new version is performed.
        /// </summary>
        private void startupChecks()
        {
            // Runs before copyConfigFiles, which copies files into the app data directory.
            RegistryUtils.ensureAppDataFolder();
            TelemetryUtils.ensureTelemetrySetup(string.Empty);
            // An invalid license exits here, before any configuration is copied or the update
            // check runs.
            validateLicense();
            copyConfigFiles();
            TelemetryUtils.invokePostman();
            Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
            string version = Updater.IsNewVersionAvailable("http://updates.example/download/version.xml", AppConstants.APP_NAME, appVersion);
            // A non-empty result is the newer version string; null or empty means no newer version
            // was reported.
            if (!string.IsNullOrEmpty(version))
            {
                Logger.getInstance().log("RenvaRex - A new version " + version + " of the application is available. Consider updating the application.");
                System.Console.Out.WriteLine("A new version " + version + " of the application is available. Consider updating the application.");
            }
        }

        private void copyConfigFiles()
        {
            string installFolder = RegistryWriter.getAssemblyFolderLocation();
            string appFolder = RegistryReader.getWellarexAppDataDir();
            string sourcePath = Path.Combine(installFolder, "MetricThreshold.config");
            string destinationPath = Path.Combine(appFolder, "MetricThreshold.config");

            // Each of the four files is copied only when the install folder has it and the app
            // data folder does not, so existing copies are never overwritten.
            if (File.Exists(sourcePath) && !File.Exists(destinationPath))
                FileUtils.copyFile(sourcePath, destinationPath);

            sourcePath = Path.Combine(installFolder, "SmellThreshold.config");
            destinationPath = Path.Combine(appFolder, "SmellThreshold.config");

            if (File.Exists(sourcePath) && !File.Exists(destinationPath))
                FileUtils.copyFile(sourcePath, destinationPath);

            sourcePath = Path.Combine(installFolder, "wellarex.license");
            destinationPath = Path.Combine(appFolder, "wellarex.license");

            if (File.Exists(sourcePath) && !File.Exists(destinationPath))
            {
                FileUtils.copyFile(sourcePath, destinationPath);
            }

            sourcePath = Path.Combine(installFolder, "Wellarex.config");
            destinationPath = Path.Combine(appFolder, "Wellarex.config");

            if (File.Exists(sourcePath) && !File.Exists(destinationPath))
            {
                FileUtils.copyFile(sourcePath, destinationPath);
            }
        }

        private void validateLicense()
        {
            License license = new License(TelemetrySource.RENVAREX);
            // On failure the process exits with code 1, so appManager is never created for an
            // invalid license.
            if (!license.Verify())
            {
                System.Console.Out.WriteLine("Wellarex:The application could not find a valid license or the license has expired.");
                Logger.getInstance()
                    .log("RenvaRex - Wellarex:The application could not find a valid license or the license has expired.");
                Environment.Exit(1);
            }

            // Created only after a successful check; it carries the license type that the trial
            // limits compare against.
            appManager = new AppManager();
            appManager.LicenseType = license.GetLicenseType();
            Logger.getInstance().log("RenvaRex - License type identified: " + appManager.LicenseType.ToString());
        }
    }
}
