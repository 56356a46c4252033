/*
 * Starts an IIS application pool from the command line. Main parses the arguments into Options and
 * exits with code 1 if parsing fails, and doCore passes the host, pool name and credentials to
 * MWAMethods.StartAppPool. Any exception is printed with its messages and stack trace and sets
 * exit code 1.
 */
using System;
using CommandLine.Text;
using CommandLine;
using Fenlalio.CommonLibrary.Common;

namespace ConfigurationManagement.IIS.StartAppPool
{
    class Program
    {
        class Options
        {
            public Options()
            {
            }

            /// <summary>
            /// Optional; when omitted it stays null and is passed on as null, as are the two
            /// credential fields.
            /// </summary>
            [Option(null, "host",
                HelpText = "Host name or IP address")]
            public string host;


            /// <summary>
            /// Required, so a missing name makes parsing fail and Main exits before doCore runs.
            /// </summary>
            [Option(null, "name",
               Required = true, HelpText = "Name of the Application Pool to be started")]
            public string name;

            [Option(null, "hostusername",
             HelpText = "Username to be used to connect to the host machine.")]
            public string hostusername;

            [Option(null, "hostpassword",
             HelpText = "Password to be used to connect to the host machine.")]
            public string hostpassword;

            [HelpOption(HelpText = "Display this help screen.")]
            public string GetUsage()
            {
                var help = new HelpText("StartAppPool");

                help.AdditionalNewLineAfterOption = true;
                help.AddPreOptionsLine("Start an Application Pool in IIS");
                help.AddPreOptionsLine("By Ixrora");
                help.AddOptions(this);

                return help;
            }
        }

        private static void doCore(Options options)
        {
            NAntTasks.MWAMethods.StartAppPool(options.host, options.name, options.hostusername, options.hostpassword);
        }


        static void Main(string[] args)
        {
            var options = new Options();
            // Parser error messages go to standard error.
            var parser = new CommandLineParser(new CommandLineParserSettings(Console.Error));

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
                // Setting ExitCode lets Main return normally while still reporting failure; the
                // error text goes to standard output, not standard error.
                Environment.ExitCode = 1;
            }
        }
    }
}
