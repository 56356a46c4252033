/*
 * Parses host, pool name and credentials into an Options object and passes them to
 * MWAMethods.StopAppPool. A parse failure exits with code 1 before that call. An exception from
 * the call is printed to standard output and sets exit code 1, while success leaves the exit code
 * at 0.
 */
using CommandLine;
using CommandLine.Text;
using NAntTasks;
using Fenlalio.CommonLibrary.Common;
using System;
using System.Linq;

namespace ConfigurationManagement.IIS.StopAppPool
{
    class Program
    {
        // Define a class to receive parsed values
        class Options
        {
            [Option(null, "host", HelpText = "Host name or IP address")]
            public string host;

            /// <summary>
            /// Only this option is Required, so leaving it out makes ParseArguments return false;
            /// the other fields may stay null.
            /// </summary>
            [Option(null, "name", Required = true, HelpText = "Name of the Application Pool to be removed")]
            public string name;

            [Option(null, "hostusername", HelpText = "Username to be used to connect to the host machine.")]
            public string hostusername;

            [Option(null, "hostpassword", HelpText = "Password to be used to connect to the host machine.")]
            public string hostpassword;

            [HelpOption(HelpText = "Display this help screen.")]
            public string GetUsage()
            {
                HelpText help = new HelpText("StopAppPool");
                help.AdditionalNewLineAfterOption = true;
                help.AddPreOptionsLine("Stop an Application Pool from IIS");
                help.AddPreOptionsLine("By Sam Carter");
                help.AddOptions(this);
                return help;
            }

        }
        private static void doCore(Options options)
        {
            MWAMethods.StopAppPool(options.host, options.name, options.hostusername, options.hostpassword);
        }
        static void Main(string[] args)
        {
            Options options = new Options();
            // Parser errors and usage text are written to the standard error stream, not standard
            // output.
            ICommandLineParser parser = new CommandLineParser(new CommandLineParserSettings(
            Console.Error));

            if (!parser.ParseArguments(args, options))
            {
                Environment.Exit(1);
            }
            
            try
            {
                doCore(options);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.GetAllMessagesAndStackTrace());
                // Setting ExitCode instead of calling Exit lets Main return normally while still
                // reporting failure.
                Environment.ExitCode = 1;
            }
        }
    }
}
