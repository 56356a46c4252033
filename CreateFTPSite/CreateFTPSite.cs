/*
 * Parses command-line options into an Options instance and then passes every parsed value to
 * MWAMethods.CreateFTPSite. A failed parse ends the process with exit code 1. Otherwise the
 * integer that CreateFTPSite returns becomes the process exit code.
 */
using NAntTasks;
using System;
using CommandLine;
using CommandLine.Text;

namespace CreateFTPSite
{
    class Program
    {
        static int doCore(Options options)
        {
            // Convert.ToBoolean only accepts "true" or "false", ignoring case and surrounding
            // whitespace. Any other text, such as "yes", throws a FormatException here rather than
            // being read as false.
            return MWAMethods.CreateFTPSite(options.host, options.name, options.port, options.anonymousAuthentication, options.basicAuthentication, options.path, options.apppoolname, options.accessType, options.users, options.permissions, options.sslControlChannelPolicy, options.sslDataChannelPolicy, options.hostusername, options.hostpassword, Convert.ToBoolean(options.replaceExisting));
        }
        private static void Main(string[] args)
        {
            var options = new Options();


            // Passing Console.Error sends parser errors and usage text to standard error, which
            // keeps them out of standard output.
            ICommandLineParser parser = new CommandLineParser(new CommandLineParserSettings(Console.Error));

            // The parse fails when a Required option (name, port, path, apppoolname) is missing or
            // a value cannot be converted, such as a non-numeric port.
            if (!parser.ParseArguments(args, options))
            {
                Environment.Exit(1);
            }


            // Whatever doCore returns is passed to the calling process unchanged, so callers must
            // read the meaning of each code from CreateFTPSite.
            Environment.Exit(doCore(options));


        }

     
        /// <summary>
        /// Field initializers supply the defaults for any option that is absent from the command
        /// line.
        /// </summary>
        private class Options
        {
            [Option(null, "host", HelpText = "Host name or IP address")]
            public string host;

            [Option(null, "name", Required = true, HelpText = "Name of the Application")]
            public string name;

            [Option(null, "port", Required = true, HelpText = "Port of the FTP Site")]
            public int port;

            [Option(null, "anonymousAuthentication", HelpText = "Enable anonymous authentication")]
            public bool anonymousAuthentication = true;

            [Option(null, "basicAuthentication", HelpText = "Enable basic authentication")]
            public bool basicAuthentication = true;

            [Option(null, "path", Required = true, HelpText = "Path of the FTP Site")]
            public string path;
                        
            [Option(null, "apppoolname", Required = true, HelpText = "Application Pool to assign")]
            public string apppoolname;

            [Option(null, "accessType", HelpText = "Access type for the FTP")]
            public string accessType = "Allow";

            [Option(null, "users", HelpText = "Users in the FTP rules")]
            public string users = "*";

            [Option(null, "permissions", HelpText = "Permissions of the FTP Site")]
            public string permissions = "Read, Write";

            [Option(null, "sslControlChannelPolicy", HelpText = "SSL policy of the FTP Site")]
            public string sslControlChannelPolicy = "SslAllow";

            [Option(null, "sslDataChannelPolicy", HelpText = "SSL policy of the FTP Site")]
            public string sslDataChannelPolicy = "SslAllow";

            [Option(null, "hostusername", HelpText = "Username to be used to connect to the host machine.")]
            public string hostusername;

            [Option(null, "hostpassword", HelpText = "Password to be used to connect to the host machine.")]
            public string hostpassword;

            /// <summary>
            /// This is kept as text and only turned into a bool inside doCore, so an invalid value
            /// passes parsing and fails later.
            /// </summary>
            [Option(null, "replaceexisting", HelpText = "Indicates if it should replace the existing FTP Site or not." )]
            public string replaceExisting = "false";

            [HelpOption(HelpText = "Display this help screen.")]
            public string GetUsage()
            {
                var help = new HelpText("CreateFTPSite");
                help.AdditionalNewLineAfterOption = true;
                help.AddPreOptionsLine("Create a FTP Site in IIS");
                help.AddPreOptionsLine("By Example Corp");
                help.AddOptions(this);
                // The method is declared to return a string, so the HelpText object is converted
                // to its rendered text on return.
                return help;
            }
        }


    }
}
