/*
 * Turns the command-line arguments into an InputCommand and, in batch mode, fills a BatchOptions
 * from the batch file. interpretInputArgs is the only non-private method: it first decides from
 * args[0] between a solution file and a batch file. It then reads args[1] to choose trend or
 * non-trend handling, which sets the export mode and export path, and last parses the batch file
 * when batch mode was chosen. The batch parser is a small state machine in which header lines
 * switch the current section and other lines are stored under it. Each validation failure prints a
 * message, logs it and ends the process with exit code 1 instead of returning to the caller.
 */
using Wellarex.BE;
using Wellarex.BE.TrendAnalysis;
using Wellarex.Utils;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace RenvaRex
{
    class InputArgs
    {
        /// <summary>
        /// Number of ';'-separated parts a solutions-section line must split into: a version and a
        /// solution path.
        /// </summary>
        private readonly int NO_OF_LINE_PARTS = 2;

        /// <summary>
        /// Call order matters. determineAnalysisMode must run first because the trend branch reads
        /// isBatchMode, and the batch file is parsed last, so BatchOptions is filled only after the
        /// export settings have passed their checks. args[1] is read here without a length check,
        /// so the caller must supply at least two arguments.
        /// </summary>
        internal void interpretInputArgs(string[] args, InputCommand inputCommand, BatchOptions batchOptions)
        {
            determineAnalysisMode(args, inputCommand);
            if (isTrendAnalysis(args[1]))
            {
                determineTrendAnalysisSettings(args, inputCommand);
            }
            else
            {
                determineNonTrendAnalysisSettings(args, inputCommand);
            }
            if (inputCommand.isBatchMode)
            {
                interpretBatchFile(batchOptions, inputCommand);
            }
        }

        /// <summary>
        /// Non-trend layout is &lt;input&gt; [&lt;option&gt;] &lt;path&gt;. For example, "x.sln" -X
        /// "C:\out\r.xml" gives XML with the path taken from args[2], while "x.sln" "C:\out" takes
        /// args[1] as the path and uses CSV. Arguments after the path are ignored.
        /// </summary>
        private void determineNonTrendAnalysisSettings(string[] args, InputCommand inputCommand)
        {
            inputCommand.isTrendAnalysis = false;
            string path;
            if (isExportOption(args[1].Trim()))
            {
                determineExportMode(inputCommand, args[1].Trim());

                // With an option present the path moves to args[2], so a third argument is now
                // required.
                checkArgumentLength(args.Length, 3);
                path = args[2].Trim();
            }
            else
            {
                inputCommand.exportMode = ExportMode.CSV;
                path = args[1].Trim();
            }

            determineExportPath(path, inputCommand);
        }

        /// <summary>
        /// Trend layout is &lt;batch file&gt; &lt;trend flag&gt; [&lt;option&gt;] &lt;path&gt;. The
        /// export mode is fixed to CSV, so the path must be an existing folder.
        /// </summary>
        private void determineTrendAnalysisSettings(string[] args, InputCommand inputCommand)
        {
            inputCommand.isTrendAnalysis = true;
            inputCommand.exportMode = ExportMode.CSV;
            Logger.getInstance().log("RenvaRex - Analysis mode: Trend");
            // Relies on determineAnalysisMode having already set isBatchMode from args[0]; a .sln
            // first argument ends the process here.
            if (!inputCommand.isBatchMode)
            {
                System.Console.Out.WriteLine("Argument error!! Trend analysis can only be carried out with batch file. Provide a path of a batch file with required inputs and then try again.");
                Logger.getInstance().log("RenvaRex - Argument error!! Trend analysis can only be carried out with batch file. Provide a path of a batch file with required inputs and then try again.");
                System.Environment.Exit(1);
            }
            checkArgumentLength(args.Length, 3);

            string path;
            // An option is accepted but only reported: even -X leaves the mode at CSV. The path
            // shifts to args[3], which is why four arguments are then required.
            if (isExportOption(args[2].Trim()))
            {
                System.Console.Out.WriteLine("Export mode will always be CSV in case of trend analysis. No need to specify export option " + args[2]);
                Logger.getInstance().log("RenvaRex - Export mode will always be CSV in case of trend analysis. No need to specify export option " + args[2]);
                checkArgumentLength(args.Length, 4);
                path = args[3].Trim();
            }
            else
            {
                path = args[2].Trim();
            }

            determineExportPath(path, inputCommand);
        }

        /// <summary>
        /// Any name that fails isSolutionFile is taken as a batch file. Either way the file must
        /// exist, otherwise the process ends before any other argument is read.
        /// </summary>
        private void determineAnalysisMode(string[] args, InputCommand inputCommand)
        {
            if (isSolutionFile(args[0]))
            {
                inputCommand.isBatchMode = false;
                inputCommand.solutionPath = args[0].Trim();
                validateFileExists(inputCommand.solutionPath);
                Logger.getInstance().log("RenvaRex - Analysis mode: Solution");
            }
            else
            {
                inputCommand.isBatchMode = true;
                inputCommand.batchFilePath = args[0].Trim();
                validateFileExists(inputCommand.batchFilePath);
                Logger.getInstance().log("RenvaRex - Analysis mode: Batch");
            }
        }

        /// <summary>
        /// The only caller passes a string that isExportOption has already matched against one of
        /// these two constants, so one branch always applies; any other string would leave
        /// exportMode unchanged.
        /// </summary>
        private void determineExportMode(InputCommand inputCommand, string modeStr)
        {
            if (modeStr.Trim().Equals(ConsoleConstants.EXPORT_CSV))
            {
                inputCommand.exportMode = ExportMode.CSV;
                Logger.getInstance().log("RenvaRex - Export mode: CSV");
            }
            else if (modeStr.Trim().Equals(ConsoleConstants.EXPORT_XML))
            {
                inputCommand.exportMode = ExportMode.XML;
                Logger.getInstance().log("RenvaRex - Export mode: XML");
            }
        }

        /// <summary>
        /// Returns true only for exact "-C" or "-X". Any other argument that starts with a dash
        /// followed by a word character ends the process; a dash later in a path (for example
        /// "C:\my-out") is allowed.
        /// </summary>
        private bool isExportOption(string exportOption)
        {
            if (exportOption.Equals(ConsoleConstants.EXPORT_CSV) || exportOption.Equals(ConsoleConstants.EXPORT_XML))
            {
                return true;
            }

            // The match is anchored at the start of the argument, and IgnoreCase makes "-c" and
            // "-x" errors rather than options.
            var reg = new Regex("^-\\w", RegexOptions.IgnoreCase);
            if (reg.Match(exportOption).Success)
            {
                System.Console.Out.WriteLine("Argument error!! The specified export option is not valid: " + exportOption);
                Logger.getInstance().log("RenvaRex - Argument error!! The specified export option is not valid: " + exportOption);
                System.Environment.Exit(1);
            }

            return false;
        }

        /// <summary>
        /// Guard for positional access: desiredMinArgLength is the count needed before
        /// args[desiredMinArgLength - 1] is indexed, for example 3 before args[2] is read.
        /// </summary>
        private static void checkArgumentLength(int argLength, int desiredMinArgLength)
        {
            if (argLength < desiredMinArgLength)
            {
                System.Console.Out.WriteLine("Argument error!! Please specify appropriate arguments.\n");
                Logger.getInstance().log("RenvaRex - Argument error!! Please specify appropriate arguments.");
                System.Environment.Exit(1);
            }
        }

        /// <summary>
        /// Walks the batch file once, keeping the current section in mode. List sections (projects,
        /// solutions, versions, exempt projects) append every line. Single-value sections (git
        /// repo, temp folder, git bash, auto choose) overwrite, so the last line under such a
        /// header wins. A header may appear more than once, and later lines keep adding to the same
        /// lists.
        /// </summary>
        private void interpretBatchFile(BatchOptions batchOptions, InputCommand inputCommand)
        {
            var lines = readAllLines(inputCommand);
            // 0 means no section yet; data lines before the first header reach the default branch
            // and are only logged.
            var mode = 0;
            foreach (var line in lines)
            {

                // Whitespace-only lines are skipped in every section, so they never become empty
                // entries.
                if (line.Trim().Equals(""))
                {
                    continue;
                }

                var headerMode = setMode(0, line);
                // A header line only changes the mode and is not stored, even when it repeats the
                // current section's header.
                if (headerMode != 0)
                {
                    mode = headerMode;
                    continue;
                }

                switch (mode)
                {
                    case 1:      //[Projects]            
                        batchOptions.projectPathList.Add(line.Trim());                  
                        break;

                    case 2:      //[Solutions for trend analysis]
                        addSolution(line, batchOptions);                        
                        break;

                    case 3:      //[Git repo path]
                        batchOptions.gitRepoPath = line.Trim();                       
                        break;

                    case 4:      //[Temp folder path]
                        batchOptions.tempFolderPath = line.Trim();                       
                        break;

                    case 5:      //[Versions]
                        batchOptions.versionList.Add(line.Trim());                       
                        break;

                    case 6:      //[Exempt projects]                        
                        batchOptions.exemptProjectList.Add(line.Trim());                       
                        break;

                    case 7:      //[Git bash path]           
                        batchOptions.gitBashPath = line.Trim();                   
                        break;

                    case 8:      //[Auto choose versions]
                        // Any line in this section also switches on auto-choose mode; a
                        // non-numeric value ends the process inside convertToInt.
                        batchOptions.autoChooseVersions = convertToInt(line);
                        batchOptions.IsAutoChooseVersionsMode = true;
                        break;
                    default:
                        Logger.getInstance().log("RenvaRex - mode error");
                        break;
                }
            }
        }

        /// <summary>
        /// int.Parse accepts surrounding whitespace, so " 5 " parses to 5. A FormatException, for
        /// example on "five", prints a hint about the auto-choose section and exits with code 1.
        /// </summary>
        private int convertToInt(string str)
        {
            int number = 0;
            try
            {
                number = int.Parse(str);
            }
            catch (FormatException ex)
            {
                System.Console.Out.WriteLine("Format error!! Please check the batch file contents under [Auto choose versions] tab.");
                Logger.getInstance().log("RenvaRex - Format error!! Please check the batch file contents under [Auto choose versions] tab." + ex.Message);
                System.Environment.Exit(1);
            }
            return number;
        }

        private void addSolution(string str, BatchOptions batchOptions)
        {
            string[] solution = str.Trim().Split(';');
            if (solution.Length != NO_OF_LINE_PARTS)
            {
                System.Console.Out.WriteLine("Format error!! Please check the batch file contents under [Solutions for trend analysis] tab.");
                Logger.getInstance().log("RenvaRex - Format error!! Please check the batch file contents under [Solutions for trend analysis] tab.");
                System.Environment.Exit(1);
            }

            SelectedSolution selectedSolution = new SelectedSolution();
            selectedSolution.Version = solution[0].Trim();
            selectedSolution.Path = removeDoubleQuotes(solution[1].Trim());
            batchOptions.solutionList.Add(selectedSolution);
        }

        /// <summary>
        /// Only IOException is handled, so access errors propagate.
        /// </summary>
        private string[] readAllLines(InputCommand inputCommand)
        {
            string[] lines = null;
            try
            {
                lines = System.IO.File.ReadAllLines(inputCommand.batchFilePath);
            }
            catch (System.IO.IOException e)
            {
                System.Console.Out.WriteLine("Exception occurred!! Please check the provided arguments. Exception details: " + e.Message);
                Logger.getInstance().log("RenvaRex - Exception occurred!! Please check the provided arguments. Exception details: " + e.Message);
                System.Environment.Exit(1);
            }

            if (lines == null)
            {
                System.Console.Out.WriteLine("Error!! Please check the batch file contents.");
                Logger.getInstance().log("RenvaRex - Error!! Please check the batch file contents. Empty file.");
                System.Environment.Exit(1);
            }

            return lines;
        }

        /// <summary>
        /// Returns the section number for a header line, or the incoming mode (0 from the only
        /// caller) when the trimmed line equals none of the header constants. The numbers 1 to 8
        /// must stay in step with the case labels in interpretBatchFile.
        /// </summary>
        static private int setMode(int mode, string str)
        {
            if (str.Trim().Equals(ConsoleConstants.PROJECTS))
            {
                mode = 1;
            }
            if (str.Trim().Equals(ConsoleConstants.SOLUTIONS))
            {
                mode = 2;
            }
            if (str.Trim().Equals(ConsoleConstants.GIT))
            {
                mode = 3;
            }
            if (str.Trim().Equals(ConsoleConstants.TEMP))
            {
                mode = 4;
            }
            if (str.Trim().Equals(ConsoleConstants.VERSIONS))
            {
                mode = 5;
            }
            if (str.Trim().Equals(ConsoleConstants.EXEMPT))
            {
                mode = 6;
            }
            if (str.Trim().Equals(ConsoleConstants.GITBASH))
            {
                mode = 7;
            }
            if (str.Trim().Equals(ConsoleConstants.AUTOCHOOSE))
            {
                mode = 8;
            }

            return mode;
        }

        /// <summary>
        /// For CSV the path names a folder that must already exist. For XML it names a file that
        /// must not be an existing folder and whose parent folder must exist; the file itself need
        /// not exist.
        /// </summary>
        private void determineExportPath(string str, InputCommand inputCommand)
        {
            if (str == null)
            {
                System.Console.Out.WriteLine("Argument error!! Please specify appropriate export path.");
                Logger.getInstance().log("RenvaRex - Argument error!! Please specify appropriate export path.");
                System.Environment.Exit(1);
                return;
            }

            if (inputCommand.exportMode.Equals(ExportMode.CSV))
            {
                inputCommand.exportFolderPath = removeDoubleQuotes(str.Trim());
                validateFolderExists(inputCommand.exportFolderPath);
                Logger.getInstance().log("RenvaRex - Selected export folder path: " + inputCommand.exportFolderPath);
            }
            else if (inputCommand.exportMode.Equals(ExportMode.XML))
            {
                inputCommand.exportFileName = removeDoubleQuotes(str.Trim());
                if (Directory.Exists(inputCommand.exportFileName))
                {
                    System.Console.Out.WriteLine("Argument error!! The specified path (" + inputCommand.exportFileName + ") seems to be a folder; please specify path to a file.");
                    Logger.getInstance().log("RenvaRex - Argument error!!The specified path(" + inputCommand.exportFileName + ") seems to be a folder; please specify path to a file.");
                    System.Environment.Exit(1);
                }

                string parentFolder = "";
                try
                {
                    // Directory.GetParent returns null for a root such as C:\, so .FullName
                    // throws, and the catch turns that, like any other exception here, into an
                    // exit.
                    parentFolder = Directory.GetParent(inputCommand.exportFileName).FullName;
                    validateFolderExists(parentFolder);
                }
                catch (Exception ex)
                {
                    System.Console.Out.WriteLine("Could not retrieve the parent folder of the specified path: " + inputCommand.exportFileName);
                    Logger.getInstance().log("RenvaRex - Could not retrieve the parent folder of the specified path: " + inputCommand.exportFileName + " Exception message: " + ex.Message);
                    System.Environment.Exit(1);
                }
                Logger.getInstance().log("RenvaRex - Selected export file path: " + inputCommand.exportFileName);
            }
        }

        /// <summary>
        /// Both existence checks end the process instead of returning a result, so code after a
        /// call can assume the path existed at that moment.
        /// </summary>
        private void validateFolderExists(string exportFolderPath)
        {
            if (!Directory.Exists(exportFolderPath))
            {
                System.Console.Out.WriteLine("Argument error!! The specified folder doesn't exists: " + exportFolderPath);
                Logger.getInstance().log("RenvaRex - Argument error!! The specified folder doesn't exists: " + exportFolderPath);
                System.Environment.Exit(1);
            }
        }

        private void validateFileExists(string filePath)
        {
            if (!File.Exists(filePath))
            {
                System.Console.Out.WriteLine("Argument error!! The specified file doesn't exists: " + filePath);
                Logger.getInstance().log("RenvaRex - Argument error!! The specified file doesn't exists: " + filePath);
                System.Environment.Exit(1);
            }
        }

        /// <summary>
        /// Utility - Remove Double Quotes.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>String without double quotes.</returns>
        private string removeDoubleQuotes(string path)
        {
            // Removes at most one trailing and then one leading quote. "C:\out" wrapped in quotes
            // becomes C:\out, a lone quote character becomes empty, and quotes inside the string
            // stay.
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            string str = path;
            if (str.EndsWith("\""))
            {
                str = str.Substring(0, str.Length - 1);
            }
            if (str.StartsWith("\""))
            {
                str = str.Substring(1);
            }
            return str;
        }

        /// <summary>
        /// The argument is trimmed first; the comparison with ConsoleConstants.TREND is
        /// case-sensitive.
        /// </summary>
        private bool isTrendAnalysis(string str)
        {
            if (str.Trim().Equals(ConsoleConstants.TREND))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check the files extension to ensure is a Solution file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>True if solution file, else False.</returns>
        private bool isSolutionFile(string filename)
        {
            //Check is a .sln file, just check the extension
            if (filename.Length > 4 && filename.Substring(filename.Length - 3).Equals("sln"))
            {
                // Only the last three characters are compared, case-sensitively. "a.sln"
                // qualifies, while "A.SLN" is routed to batch mode, and names of four characters
                // or fewer never qualify.
                return true;
            }
            return false;
        }
    }
}
