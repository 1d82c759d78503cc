/*
 * Checks the raw argument count, builds the three objects the run needs and passes them to
 * RenvaRex.executeAsync after InputArgs has filled them.
 */
using Wellarex.Utils;
using System;

namespace RenvaRex
{
    class Program
    {
        /// <summary>
        /// Main entry point for the Exe
        /// </summary>
        /// <param name="args">Arguments</param>
        static void Main(string[] args)
        {
            RenvaRex renvaRex = new RenvaRex();
            // Environment.Exit ends the process, so the count check below never runs with zero
            // arguments; only the usage text is shown in that case.
            if (args.Length == 0)
            {
                usageInstructions();
                Logger.getInstance().log("RenvaRex - Argument length zero!!");

                System.Environment.Exit(1);
            }
            // Below the minimum, the error line is printed before the usage text, unlike the
            // zero-argument case, which shows the usage alone.
            if (args.Length < ConsoleConstants.MIN_DESIRED_INPUTS)
            {
                System.Console.Out.WriteLine("Argument error!! Please specify appropriate arguments.\n");
                Logger.getInstance().log("RenvaRex - Argument error!! Please specify appropriate arguments.");
                usageInstructions();
                System.Environment.Exit(1);
            }
            InputArgs arguments = new InputArgs();
            InputCommand inputCommand = new InputCommand();
            BatchOptions batchOptions = new BatchOptions();

            // interpretInputArgs fills inputCommand and batchOptions in place. Validation failures
            // end the process inside this call, so executeAsync only runs once the arguments have
            // passed its checks.
            arguments.interpretInputArgs(args, inputCommand, batchOptions);
            renvaRex.executeAsync(inputCommand, batchOptions);
        }

        static private void usageInstructions()
        {
            System.Console.Out.WriteLine("Usage: RenvaRex <InputArg> [-trend] [<ExportOption>] <ExportPath>");
            System.Console.Out.WriteLine("  where <InputArg> is either -");
            System.Console.Out.WriteLine("\t Solution file name with path in double quotes, or");
            System.Console.Out.WriteLine("\t Wellarex batch file name with path in double quotes.");
            System.Console.Out.WriteLine("[-trend] enforces trend analysis (optional; works with Wellarex batch file).");
            System.Console.Out.WriteLine("[<ExportOption>] specifies output file format (optional; CSV is default). It is either -");
            System.Console.Out.WriteLine("\t -X \t to export analysis results in an XML file");
            System.Console.Out.WriteLine("\t -C \t to export analysis results in CSV files (default)");
            System.Console.Out.WriteLine("<ExportPath> is either -");
            System.Console.Out.WriteLine("\t The output folder path in double quotes in case of CSV export, or");
            System.Console.Out.WriteLine("\t The output file path in double quotes in case of XML export.");
        }
    }
}
