/*
 * Removes a web site by name. When svcurl is set it calls the management service's RemoveWebSite;
 * otherwise it runs the configured executable with host, quoted name and credential switches. In
 * the command-line path the tool's standard output is logged at Info after it finishes, and a
 * nonzero exit code fails the build with a BuildException.
 */
using ConfigurationManagement.IIS.NAnt.Tasks;
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Text;
using NAnt.Core;
using NAnt.Core.Attributes;
using Fenlalio.Practices.ConfigurationManagement.ManagementService;

namespace NAntTasks
{
    [TaskName("websiteremove")]
    public class WebSiteRemoveTaskIIS7 : IISTask
    {
        [TaskAttribute("name", Required = true)]
        public string WebSiteName { get; set; }

        protected override void ExecuteTask()
        {
            if (!string.IsNullOrEmpty(ManagerServiceUrl))
            {
                using(var client = new ManagementClient(Settings.BINDING, new EndpointAddress(ManagerServiceUrl)))
                {
                    client.RemoveWebSite(WebSiteName);
                }
            }
            else
            {
                Process p = new Process();
                p.StartInfo = new ProcessStartInfo(Executable);
                StringBuilder b = new StringBuilder();
                if (!String.IsNullOrEmpty(Host))
                    b.Append(string.Format(" --host {0} ", Host));
                // Quoting keeps a site name with spaces as one argument, e.g. --name "Default Web
                // Site". The name is required, so this check only guards against an empty value.
                if (!String.IsNullOrEmpty(WebSiteName))
                    b.Append(string.Format(" --name \"{0}\" ", WebSiteName));
                if (!String.IsNullOrEmpty(HostUsername))
                    b.Append(string.Format(" --hostusername {0} ", HostUsername));
                if (!String.IsNullOrEmpty(HostPassword))
                    b.Append(string.Format(" --hostpassword {0} ", HostPassword));
                p.StartInfo.Arguments = b.ToString();
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.UseShellExecute = false;
                p.Start();

                string outputString = "";
                while (!p.HasExited)
                {
                    outputString += p.StandardOutput.ReadToEnd();

                }

                this.Log(Level.Info, outputString);

                // Only the exit code decides success; the output text is logged but not inspected.
                if (p.ExitCode != 0)
                {
                    throw new BuildException("Error invoking " + Executable);
                }
            }

        }

    }

}
