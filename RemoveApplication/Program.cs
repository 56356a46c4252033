/*
 * Parses command-line options for removing an IIS application and passes them, unchanged, to
 * MWAMethods.RemoveApplication. Main fills an Options object, stops with exit code 1 if parsing
 * fails, then runs doCore and turns any exception into printed text and exit code 1.
 */
using System;
using System.Linq;
using CommandLine;
using CommandLine.Text;
using NAntTasks;
using Fenlalio.CommonLibrary.Common;

namespace RemoveApplication
{
    class Program
    {
        private class Options
        {
            /// <summary>
            /// The host and both credential options are optional; when omitted they stay null and
            /// are forwarded as null.
            /// </summary>
            [Option(null, "host", HelpText = "Host name or IP address")]
            public string host;

            [Option(null, "websitename", Required = true, HelpText = "Name of the WebSite where the Application is stored")]
            public string websitename;

            [Option(null, "name", Required = true, HelpText = "Name of the Application to be removed")]
            public string name;

            [Option(null, "hostusername", HelpText = "Username to be used to connect to the host machine.")]
            public string hostusername;

            [Option(null, "hostpassword", HelpText = "Password to be used to connect to the host machine.")]
            public string hostpassword;

            [HelpOption(HelpText = "Display this help screen.")]
            public string GetUsage() {
                var help = new HelpText("RemoveApplication");
                help.AdditionalNewLineAfterOption = true;
                help.AddPreOptionsLine("Remove an Application from IIS");
                help.AddPreOptionsLine("By Ixrora");
                help.AddOptions(this);
                // HelpText converts implicitly to string, which satisfies the method's return
                // type.
                return help;
            }
        }

        private static void doCore(Program.Options options)
        {
            MWAMethods.RemoveApplication(options.host, options.websitename, options.name, options.hostusername, options.hostpassword);
        }

        static void Main(string[] args)
        {
            // command line options
            var options = new Options();
            // Parser errors and help text are written to standard error, keeping them apart from
            // the failure report that goes to standard output.
            ICommandLineParser parser = new CommandLineParser(new CommandLineParserSettings(Console.Error));
            if (!parser.ParseArguments(args, options))
            {
                // Environment.Exit ends the process here, so doCore never runs when a required
                // option is missing.
                Environment.Exit(1);
            }

            try
            {
                doCore(options);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.GetAllMessagesAndStackTrace());
                // Setting ExitCode instead of calling Exit lets Main return normally while the
                // process still reports failure with code 1.
                Environment.ExitCode = 1;
            }
        }
    }
}
