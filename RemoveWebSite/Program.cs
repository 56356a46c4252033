/*
 * Reads command-line options into an Options object and exits with code 1 if parsing fails, with
 * the parser reporting to standard error. Otherwise it passes the host, site name and host
 * credentials to MWAMethods.RemoveWebSite and uses that call's integer result as the process exit
 * code.
 */
using System;
using CommandLine;
using CommandLine.Text;
using NAntTasks;

namespace RemoveWebSite
{
    class Program
    {
        private class Options
        {
            [Option(null, "host", HelpText = "Host name or IP address")]
            public string host;

            /// <summary>
            /// Only name is required, so parsing fails without it, while host and both credentials
            /// may stay null when omitted.
            /// </summary>
            [Option(null, "name", Required = true, HelpText = "Name of the WebSite to be removed")]
            public string name;

            [Option(null, "hostusername", HelpText = "Username to be used to connect to the host machine.")]
            public string hostusername;

            [Option(null, "hostpassword", HelpText = "Password to be used to connect to the host machine.")]
            public string hostpassword;

            [HelpOption(HelpText = "Display this help screen.")]
            public string GetUsage()
            {
                HelpText help = new HelpText("RemoveWebSite")
                {
                    AdditionalNewLineAfterOption = true,
                };
                help.AddPreOptionsLine("Remove a WebSite from IIS");
                help.AddPreOptionsLine("By Ixrora");
                help.AddOptions(this);
                // The HelpText object is returned where a string is declared, relying on its
                // conversion to string.
                return help;
            }
        }

        static int doCore(Options options)
        {
            // The result is returned unchanged, so Main's exit code is exactly what RemoveWebSite
            // reports.
            return MWAMethods.RemoveWebSite(options.host, options.name, options.hostusername, options.hostpassword);
        }

        static void Main(string[] args)
        {
            var options = new Options();

            var parser = new CommandLineParser(new CommandLineParserSettings(Console.Error));

            if (!parser.ParseArguments(args, options))
            {
                Environment.Exit(1);
            }

            Environment.Exit(doCore(options));
        }
    }
}
