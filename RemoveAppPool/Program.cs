/*
 * Command-line tool that removes an IIS application pool, optionally on another host using
 * supplied credentials. Main parses the arguments into Options, then doCore passes the four option
 * values unchanged to a shared removal method. A parse failure exits with code 1 before any
 * removal runs; a thrown exception is printed and also yields exit code 1.
 */
using CommandLine;
using CommandLine.Text;
using System;
using Fenlalio.CommonLibrary.Common;

namespace RemoveAppPool
{
    class Program
    {
        private class Options
        {
            [Option(null, "host", HelpText = "Host name or IP address")]
            public String host;

            /// <summary>
            /// Marked required, so omitting --name makes parsing fail and Main exits without
            /// removing anything.
            /// </summary>
            [Option(null, "name", HelpText = "Name of the Application Pool to be removed", Required = true)]
            public String name;

            [Option(null, "hostusername", HelpText = "Username to be used to connect to the host machine.")]
            public String hostusername;

            [Option(null, "hostpassword", HelpText = "Password to be used to connect to the host machine.")]
            public String hostpassword;

            [HelpOption(HelpText = "Display this help screen.")]
            public string GetUsage()
            {
                var usage = new HelpText("RemoveAppPool");
                usage.AdditionalNewLineAfterOption = true;
                usage.AddPreOptionsLine("Remove an Application Pool from IIS");
                usage.AddPreOptionsLine("By Jordan Lee");
                usage.AddOptions(this);
                return usage;
            }

        }

        private static void doCore(Options options)
        {
            NAntTasks.MWAMethods.RemoveAppPool(options.host, options.name, options.hostusername, options.hostpassword);
        }

        static void Main(string[] args)
        {
            Options options = new Options();
            // Parser errors and help text go to standard error.
            ICommandLineParser parser = new CommandLineParser(new CommandLineParserSettings(Console.Error));
            if (!parser.ParseArguments(args, options))
            {
                Environment.Exit(1);
            }
            try
            {
                doCore(options);
            }
            catch (Exception e)
            {
                // Unlike parse errors, removal failures are written to standard output.
                Console.WriteLine(e.GetAllMessagesAndStackTrace());
                // Setting ExitCode instead of calling Exit lets Main return normally while still
                // reporting failure.
                Environment.ExitCode = 1;
            }
        }
    }
}
