/*
 * Creates a web site from a name, physical path, authentication flags, auto-start setting, pool,
 * bindings and enabled protocols. With svcurl set, the values go to the management service's
 * CreateWebSite call. Otherwise they become switches for the configured executable; the masked
 * argument string and then the tool's output are logged at Info, and a nonzero exit code fails the
 * build.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Text;
using NAnt.Core;
using NAnt.Core.Attributes;
using ConfigurationManagement.IIS.NAnt.Tasks;
using Fenlalio.Practices.ConfigurationManagement.ManagementService;

namespace NAntTasks
{
    [TaskName("websitecreate")]
    public class CreateWebSiteTask : AuthenticatedIISCreationTask
    {
        [TaskAttribute("name", Required = true)]
        public string WebSiteName { get; set; }

        [TaskAttribute("path", Required = true)]
        public string Path { get; set; }

        [TaskAttribute("serverautostart")]
        public string ServerAutoStart { get; set; }

        [TaskAttribute("apppoolname")]
        public string AppPoolName { get; set; }

        /// <summary>
        /// Passed as one unquoted token on the command line, so in that mode the bindings text must
        /// not contain spaces.
        /// </summary>
        [TaskAttribute("bindings")]
        public string Bindings { get; set; }

        /// <summary>
        /// Written last on the command line and quoted, unlike bindings.
        /// </summary>
        [TaskAttribute("enabledprotocols")]
        public string EnabledProtocols { get; set; }

        protected override void ExecuteTask()
        {
            if (!string.IsNullOrEmpty(ManagerServiceUrl))
            {
                using(var client = new ManagementClient(Settings.BINDING, new EndpointAddress(ManagerServiceUrl)))
                {
                     client.CreateWebSite(WebSiteName, Path, EnableAnonymousAuthentication, EnableBasicAuthentication, ServerAutoStart, AppPoolName, Bindings, ReplaceExisting, EnabledProtocols);
                }
            }
            else
            {
                Process p = new Process();
                p.StartInfo = new ProcessStartInfo(Executable);
                StringBuilder b = new StringBuilder();
                if (!String.IsNullOrEmpty(Host))
                    b.Append(string.Format(" --host {0} ", Host));
                if (!String.IsNullOrEmpty(WebSiteName))
                    b.Append(string.Format(" --name \"{0}\" ", WebSiteName));
                if (!String.IsNullOrEmpty(Path))
                    b.Append(string.Format(" --path \"{0}\" ", Path));
                // Both authentication flags are always present, as True or False, even when the
                // attributes are omitted and default to false.
                b.Append(string.Format(" --enableanonymousauthentication {0} ", EnableAnonymousAuthentication));
                b.Append(string.Format(" --enablebasicauthentication {0} ", EnableBasicAuthentication));
                if (!String.IsNullOrEmpty(ServerAutoStart))
                    b.Append(string.Format(" --serverautostart {0} ", ServerAutoStart));
                if (!String.IsNullOrEmpty(AppPoolName))
                    b.Append(string.Format(" --apppoolname \"{0}\" ",AppPoolName));
                if (!String.IsNullOrEmpty(Bindings))
                    b.Append(string.Format(" --bindings {0} ", Bindings));
                if (!String.IsNullOrEmpty(HostUsername))
                    b.Append(string.Format(" --hostusername {0} ", HostUsername));
                if (!String.IsNullOrEmpty(HostPassword))
                    b.Append(string.Format(" --hostpassword {0} ", HostPassword));
                b.Append(string.Format(" --replaceexisting {0} ", ReplaceExisting));
				if (!String.IsNullOrEmpty(EnabledProtocols))
                    b.Append(string.Format(" --enabledprotocols \"{0}\" ", EnabledProtocols));

                // String.Replace masks every occurrence of the host password before logging, e.g.
                // a password pw turns --hostpassword pw into --hostpassword ****. A null or empty
                // password skips the Replace call, since Replace rejects a null or empty search
                // string.
                this.Log(Level.Info, String.IsNullOrEmpty(HostPassword) ? b.ToString() : b.ToString().Replace(HostPassword, "****"));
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

                // A nonzero exit code becomes a BuildException naming the executable; the tool's
                // own messages are only in the log above.
                if (p.ExitCode != 0)
                {
                    throw new BuildException("Error invoking " + Executable);
                }
            }

        }

    }

}
