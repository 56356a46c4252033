/*
 * Parses command-line options into an Options instance and passes its host, name and credentials
 * to NAntTasks.MWAMethods.RemoveFTPSite, whose integer result becomes the process exit code. If
 * parsing fails, the process exits with code 1 before that call is made.
 */
using System;
using System.Linq;
using CommandLine;
using CommandLine.Text;

namespace RemoveFTPSite
{
    class Program
    {
        class Options
        {
            [Option(null, "host", Required = false,
            HelpText = "Host name or IP address")]
            public string host;

            [Option(null, "name", Required = true,
            HelpText = "Name of the Application")]
            public string name;

            [Option(null, "hostusername", Required = false,
            HelpText = "Username to be used to connect to the host machine.")]
            public string hostusername;

            [Option(null, "hostpassword", Required = false,
            HelpText = "Password to be used to connect to the host machine.")]
            public string hostpassword;

            /// <summary>
            /// Builds the usage screen from the Option attributes on this instance.
            /// </summary>
            [HelpOption(HelpText = "Display this help screen.")]
            public string GetUsage()
            {
                var help = new HelpText("RemoveFTPSite");
                help.AdditionalNewLineAfterOption = true;
                help.AddPreOptionsLine("Remove an FTPSite from IIS");
                help.AddPreOptionsLine("By Jordan Hale");
                help.AddOptions(this);

                return help;
            }
        }

        private static int doCore(Options options)
        {

            // Host, hostusername and hostpassword are optional, so they may be null here; they are
            // passed on unchanged.
            return NAntTasks.MWAMethods.RemoveFTPSite(options.host, options.name, options.hostusername, options.hostpassword);

        }

        static void Main(string[] args)
        {

            Options options = new Options();
            // Parser messages and help go to standard error, not standard output.
            var parser = new CommandLineParser(new CommandLineParserSettings(Console.Error));

            if (!parser.ParseArguments(args, options))
                Environment.Exit(1);

            Environment.Exit(doCore(options));
        }

    }
}
