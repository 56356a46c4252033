/*
 * Creates an FTP site, passing name, port, authentication flags, path, pool, access settings and
 * SSL policies either to the management service's CreateFTPSite call or to the configured
 * executable as switches. Unlike the web-site tasks, the command-line switch names use mixed case,
 * such as --anonymousAuthentication and --accessType. Before the executable starts, the argument
 * string is logged with the host password masked. Afterwards the tool's output is logged and a
 * nonzero exit code fails the build.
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
    [TaskName("ftpsitecreate")]
    public class CreateFTPSite : AuthenticatedIISCreationTask
    {
        [TaskAttribute("name", Required = true)]
        public string FTPSiteName { get; set; }

        [TaskAttribute("path", Required = true)]
        public string Path { get; set; }

        [TaskAttribute("apppoolname")]
        public string AppPoolName { get; set; }

        /// <summary>
        /// Bound as an int and written unquoted, e.g. --port 21.
        /// </summary>
        [TaskAttribute("port", Required = true)]
        public int Port { get; set; }

        [TaskAttribute("permissions")]
        public string Permissions { get; set; }

        [TaskAttribute("accesstype")]
        public string AccessType { get; set; }

        /// <summary>
        /// Users, permissions, access type and both SSL policies are passed unquoted on the command
        /// line, so in that mode each must be a single token without spaces.
        /// </summary>
        [TaskAttribute("users")]
        public string Users { get; set; }

        [TaskAttribute("sslcontrolchannelpolicy")]
        public string SSLControlChannelPolicy { get; set; }

        [TaskAttribute("sslDataChannelPolicy")]
        public string SSLDataChannelPolicy { get; set; }

        protected override void ExecuteTask()
        {
            if (!string.IsNullOrEmpty(ManagerServiceUrl))
            {
                using (var client = new ManagementClient(Settings.BINDING, new EndpointAddress(ManagerServiceUrl)))
                {
                    client.CreateFTPSite(FTPSiteName, Port, EnableAnonymousAuthentication, EnableBasicAuthentication, Path, AppPoolName, AccessType, Users, Permissions, SSLControlChannelPolicy, SSLDataChannelPolicy, ReplaceExisting);
                }
            }
            else
            {
                Process p = new Process();
                p.StartInfo = new ProcessStartInfo(Executable);
                StringBuilder b = new StringBuilder();
                if (!String.IsNullOrEmpty(Host))
                    b.Append(string.Format(" --host {0} ", Host));
                if (!String.IsNullOrEmpty(FTPSiteName))
                    b.Append(string.Format(" --name \"{0}\" ", FTPSiteName));
                if (!String.IsNullOrEmpty(FTPSiteName))
                    b.Append(string.Format(" --port {0} ", Port));
                // Both flags are written on every command-line run, as True or False, under the
                // mixed-case switch names this path uses.
                b.Append(string.Format(" --anonymousAuthentication {0} ", EnableAnonymousAuthentication));
                b.Append(string.Format(" --basicAuthentication {0} ", EnableBasicAuthentication));
                if (!String.IsNullOrEmpty(Path))
                    b.Append(string.Format(" --path \"{0}\" ", Path));
                if (!String.IsNullOrEmpty(AppPoolName))
                    b.Append(string.Format(" --apppoolname \"{0}\" ", AppPoolName));
                if (!String.IsNullOrEmpty(AccessType))
                    b.Append(string.Format(" --accessType {0} ", AccessType));
                if (!String.IsNullOrEmpty(Users))
                    b.Append(string.Format(" --users {0} ", Users));
                if (!String.IsNullOrEmpty(SSLControlChannelPolicy))
                    b.Append(string.Format(" --sslControlChannelPolicy {0} ", SSLControlChannelPolicy));
                if (!String.IsNullOrEmpty(SSLDataChannelPolicy))
                    b.Append(string.Format(" --sslDataChannelPolicy {0} ", SSLDataChannelPolicy));
                if (!String.IsNullOrEmpty(Permissions))
                    b.Append(string.Format(" --permissions {0} ", Permissions));
                if (!String.IsNullOrEmpty(HostUsername))
                    b.Append(string.Format(" --hostusername {0} ", HostUsername));
                if (!String.IsNullOrEmpty(HostPassword))
                    b.Append(string.Format(" --hostpassword {0} ", HostPassword));
                b.Append(string.Format(" --replaceexisting {0} ", ReplaceExisting));



                // The logged copy replaces every occurrence of HostPassword with ****, anywhere in
                // the string, e.g. --hostpassword pw becomes --hostpassword ****. The unmasked
                // string is what the process receives on the next line.
                Log(Level.Info, String.IsNullOrEmpty(HostPassword) ? b.ToString() : b.ToString().Replace(HostPassword, "****"));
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

                // The exit code is the only failure signal in this path. Output is logged first so
                // it is kept either way.
                if (p.ExitCode != 0)
                {
                    throw new BuildException("Error invoking " + Executable);
                }
            }
        }




    }

}
