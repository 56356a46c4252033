/*
 * Stops an IIS web site, named by the required name attribute. If a management service URL is set,
 * a ManagementClient on Settings.BINDING runs SetUp, StopWebSite and TearDown in sequence, then is
 * disposed. Otherwise the inherited Executable runs as a child process with quoted host, name and
 * credential options, and its standard output goes to the build log. A nonzero exit code from that
 * process raises a BuildException naming the executable.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Text;
using ConfigurationManagement.IIS.NAnt.Tasks;
using NAnt.Core;
using NAnt.Core.Attributes;
using Fenlalio.Practices.ConfigurationManagement.ManagementService;

namespace NAntTasks
{
    [TaskName("websitestop")]
    public class StopWebSiteTask : IISTask
    {
        [TaskAttribute("name", Required = true)]
        public string WebSiteName { set; get; }

        protected override void ExecuteTask()
        {
            if (!String.IsNullOrEmpty(ManagerServiceUrl))
            {
                using (var managementClient = new ManagementClient(Settings.BINDING,
                    new EndpointAddress(ManagerServiceUrl)))
                {
                    // The StopWebSite call sits between SetUp and TearDown on the same client
                    // instance.
                    managementClient.SetUp();
                    managementClient.StopWebSite(WebSiteName);
                    managementClient.TearDown();
                }
            }
            else
            {
                Process processor = new Process();
                processor.StartInfo = new ProcessStartInfo(this.Executable);

                StringBuilder arguments = new StringBuilder();
                // Options that have values are concatenated in a fixed order: host, name,
                // username, password.
                if (!string.IsNullOrEmpty(this.Host))
                {
                    arguments.Append(string.Format(" --host {0} ", QuoteArgument(this.Host)));
                }
                if (!string.IsNullOrEmpty(this.WebSiteName))
                {
                    arguments.Append(string.Format(" --name {0} ", QuoteArgument(this.WebSiteName)));
                }
                if (!string.IsNullOrEmpty(this.HostUsername))
                {
                    arguments.Append(string.Format(" --hostusername {0} ", QuoteArgument(this.HostUsername)));
                }
                if (!string.IsNullOrEmpty(this.HostPassword))
                {
                    arguments.Append(string.Format(" --hostpassword {0} ", QuoteArgument(this.HostPassword)));
                }


                processor.StartInfo.Arguments = arguments.ToString();
                processor.StartInfo.RedirectStandardOutput = true;
                processor.StartInfo.UseShellExecute = false;
                
                processor.Start();
                
                // Output is read before waiting so the child never stalls on a full redirected
                // pipe.
                string output = processor.StandardOutput.ReadToEnd();
                processor.WaitForExit();
                Log(Level.Info, output);

                // Only the exit code decides failure; the output is logged either way.
                if (processor.ExitCode != 0)
                {
                    throw new BuildException("Error invoking " + this.Executable);
                }
            }
        }

        /// <summary>
        /// Returns the value quoted so the child's command-line parser recovers it exactly.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value ?? string.Empty)
            {
                if (ch == '\\')
                {
                    // A run of backslashes is counted, not written, until a following character or
                    // the end of the value decides its length.
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                {
                    quoted.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    quoted.Append('\\', backslashes);
                }
                quoted.Append(ch);
                backslashes = 0;
            }
            // Backslashes at the end are doubled before the closing quote: share\\ ends with four
            // backslashes, then ".
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }
    }
}
