/*
 * Creates an application under a web site, either through a remote management service or by
 * running a command-line executable. ExecuteTask chooses by svcurl: when it is set, all attributes
 * go to the client's CreateApplication call. Otherwise they become switches in one argument
 * string, the executable runs with its standard output captured, that output is logged at Info,
 * and a nonzero exit code fails the build.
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
    [TaskName("appcreate")]
    public class AppCreateTask : AuthenticatedIISCreationTask
    {
        [TaskAttribute("name", Required = true)]
        public string AppName { get; set; }

        [TaskAttribute("parentApp")]
        public string parentApp { get; set; }

        [TaskAttribute("websitename", Required = true)]
        public string  WebsiteName { get; set; }
		
		[TaskAttribute("path", Required = true)]
        public string  Path { get; set; }

        [TaskAttribute("apppoolname")]
        public string AppPoolName { get; set; }
		
		[TaskAttribute("enabledprotocols")]
        public string EnabledProtocols { get; set; }

        protected override void ExecuteTask()
        {

            if (!string.IsNullOrEmpty(ManagerServiceUrl))
            {
                using (var client = new ManagementClient(Settings.BINDING, new EndpointAddress(ManagerServiceUrl)))
                {
                    // Authentication flags and ReplaceExisting come from the base classes, so any
                    // that are omitted arrive here as false.
                    client.CreateApplication(WebsiteName, AppName, parentApp, Path, EnableAnonymousAuthentication, EnableBasicAuthentication, AppPoolName, ReplaceExisting, EnabledProtocols);
                }
            }
            else
            {
                Process p = new Process();
                p.StartInfo = new ProcessStartInfo(Executable);
                StringBuilder b = new StringBuilder();
                // Every switch is padded with spaces so appends never run together. Optional
                // values are skipped when null or empty, and names and paths are quoted so a value
                // with spaces stays one argument, e.g. AppName My App gives --name "My App".
                if (!String.IsNullOrEmpty(Host))
                    b.Append(string.Format(" --host {0} ", Host));
                if (!String.IsNullOrEmpty(AppName))
                    b.Append(string.Format(" --name \"{0}\" ", AppName));
                if (!String.IsNullOrEmpty(parentApp))
                    b.Append(string.Format(" --parentApp \"{0}\" ", parentApp));
                if (!String.IsNullOrEmpty(WebsiteName))
                    b.Append(string.Format(" --websitename \"{0}\" ", WebsiteName));
                if (!String.IsNullOrEmpty(Path))
                    b.Append(string.Format(" --path \"{0}\" ", Path));
                // The two booleans are always written, formatted as True or False.
                b.Append(string.Format(" --enableanonymousauthentication {0} ", EnableAnonymousAuthentication));
                b.Append(string.Format(" --enablebasicauthentication {0} ", EnableBasicAuthentication));
                if (!String.IsNullOrEmpty(AppPoolName))
                    b.Append(string.Format(" --apppoolname \"{0}\" ", AppPoolName));
                if (!String.IsNullOrEmpty(HostUsername))
                    b.Append(string.Format(" --hostusername {0} ", HostUsername));
                if (!String.IsNullOrEmpty(HostPassword))
                    b.Append(string.Format(" --hostpassword {0} ", HostPassword));
                b.Append(string.Format(" --replaceexisting {0} ", ReplaceExisting));
				if (!String.IsNullOrEmpty(EnabledProtocols))
                    b.Append(string.Format(" --enabledprotocols \"{0}\" ", EnabledProtocols));
                p.StartInfo.Arguments = b.ToString();
                p.StartInfo.RedirectStandardOutput = true;
                // Redirecting standard output requires UseShellExecute to be false.
                p.StartInfo.UseShellExecute = false;
                p.Start();

                string outputString = "";
                while (!p.HasExited)
                {
                    outputString += p.StandardOutput.ReadToEnd();

                }

                this.Log(Level.Info, outputString);

                // The exit code is checked after the output is logged, so the tool's messages
                // reach the build log even when the task then fails.
                if (p.ExitCode != 0)
                {
                    throw new BuildException("Error invoking " + Executable);
                }
            }
        }

    }

}
