/*
 * Creates an application pool through the management service when svcurl is set, or otherwise by
 * running the configured executable with switches built from the attributes. Both paths share the
 * idle-timeout parse done first in ExecuteTask, so a value that is missing, non-numeric or
 * negative is handled the same way in each. The command-line path logs the tool's output and fails
 * the build on a nonzero exit code.
 */
using ConfigurationManagement.IIS.NAnt.Tasks;
using System.Diagnostics;
using System.ServiceModel;
using System;
using System.Text;
using NAnt.Core;
using NAnt.Core.Attributes;
using Fenlalio.Practices.ConfigurationManagement.ManagementService;


namespace NAntTasks
{
    [TaskName("apppoolcreate")]
    public class AppPoolCreateTask : IISCreationTask
    {
        [TaskAttribute("name", Required = true)]
        public string AppPoolName { get; set; }

        [TaskAttribute("managedruntimeversion")]
        public string ManagedRuntimeVersion { get; set; }

        [TaskAttribute("managedpipelinemode")]
        public string ManagedPipelineMode { get; set; }

        [TaskAttribute("idletimeout")]
        public string idletimeout { get; set; }
        
        [TaskAttribute("autostart")]
        public string AutoStart { get; set; }

        [TaskAttribute("identitytype")]
        public string IdentityType { get; set; }

        [TaskAttribute("processmodelusername")]
        public string ProcessModelUsername { get; set; }

        [TaskAttribute("processmodelpassword")]
        public string ProcessModelPassword { get; set; }

        /// <summary>
        /// In service mode this must read hours:minutes:seconds with at least three integer parts,
        /// since ExecuteTask splits on colons and parses the first three. The command line receives
        /// the text unchanged.
        /// </summary>
        [TaskAttribute("recyclingregularinterval")]
        public string RecyclingRegularInterval { get; set; }

        [TaskAttribute("recyclingspecifictimes")]
        public string RecyclingSpecificTimes { get; set; }

        protected override void ExecuteTask()
        {
            // TryParse sets the out value to 0 on failure, so the boolean, not the number, decides
            // whether the timeout is usable: "20" gives true and 20, while "abc" or null gives
            // false.
            var idleTimeoutMinutes = -1;
            var isIdleTimeoutConverted = int.TryParse(idletimeout, out idleTimeoutMinutes);
            if (!string.IsNullOrEmpty(ManagerServiceUrl))
            {
                using (var client = new ManagementClient(Settings.BINDING, new EndpointAddress(ManagerServiceUrl)))
                {
                    // An omitted interval becomes 0:0:0, a zero TimeSpan. "1:30:0" splits into 1,
                    // 30 and 0 and yields one and a half hours, while fewer than three parts or a
                    // non-integer part throws before the service is called.
                    var time = (RecyclingRegularInterval ?? "0:0:0").Split(':');
                    // The timeout is sent as TimeSpan.FromMinutes when it parsed and is zero or
                    // more, e.g. 20 gives 20 minutes. Otherwise, as for -5, TimeSpan.Zero is sent.
                    client.CreateApplicationPool(AppPoolName, ManagedRuntimeVersion, ManagedPipelineMode, AutoStart, IdentityType, ProcessModelUsername, ProcessModelPassword, ReplaceExisting, isIdleTimeoutConverted && idleTimeoutMinutes >= 0 ? TimeSpan.FromMinutes(idleTimeoutMinutes) : TimeSpan.Zero, RecyclingSpecificTimes, new TimeSpan(int.Parse(time[0]), int.Parse(time[1]), int.Parse(time[2])));
                }
            }
            else
            {
                Process p = new Process();
                p.StartInfo = new ProcessStartInfo(Executable);
                StringBuilder b = new StringBuilder();
                if (!String.IsNullOrEmpty(Host))
                    b.Append(string.Format(" --host {0} ", Host));
                if (!String.IsNullOrEmpty(AppPoolName))
                    b.Append(string.Format(" --name \"{0}\" ", AppPoolName));
                if (!String.IsNullOrEmpty(ManagedRuntimeVersion))
                    b.Append(string.Format(" --managedruntimeversion {0} ", ManagedRuntimeVersion));
                if (!String.IsNullOrEmpty(ManagedPipelineMode))
                    b.Append(string.Format(" --managedpipelinemode {0} ", ManagedPipelineMode));
                // The switch is written only when the text is present and parses to zero or more,
                // so -5 or abc leaves it out entirely rather than sending a default.
                if (!String.IsNullOrEmpty(idletimeout))
                    if (isIdleTimeoutConverted && idleTimeoutMinutes >= 0)
                        b.Append(string.Format(" --idletimeout {0} ", idleTimeoutMinutes));
                if (!String.IsNullOrEmpty(AutoStart))
                    b.Append(string.Format(" --autostart {0} ", AutoStart));
                if (!String.IsNullOrEmpty(IdentityType))
                    b.Append(string.Format(" --identitytype {0} ", IdentityType));
                if (!String.IsNullOrEmpty(ProcessModelUsername))
                    b.Append(string.Format(" --processmodelusername {0} ", ProcessModelUsername));
                if (!String.IsNullOrEmpty(ProcessModelPassword))
                    b.Append(string.Format(" --processmodelpassword {0} ", ProcessModelPassword));
                if (!String.IsNullOrEmpty(RecyclingRegularInterval))
                    b.Append(string.Format(" --recyclingregularinterval {0} ", RecyclingRegularInterval));
                if (!String.IsNullOrEmpty(RecyclingSpecificTimes))
                    b.Append(string.Format(" --recyclingspecifictimes {0} ", RecyclingSpecificTimes));
                if (!String.IsNullOrEmpty(HostUsername))
                    b.Append(string.Format(" --hostusername {0} ", HostUsername));
                if (!String.IsNullOrEmpty(HostPassword))
                    b.Append(string.Format(" --hostpassword {0} ", HostPassword));
                // ReplaceExisting is always written, as True or False. There is no authentication
                // switch because this task does not take the authentication flags.
                b.Append(string.Format(" --replaceexisting {0} ", ReplaceExisting));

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

                if (p.ExitCode != 0)
                {
                    throw new BuildException("Error invoking " + Executable);
                }
            }
        }


    }
}
