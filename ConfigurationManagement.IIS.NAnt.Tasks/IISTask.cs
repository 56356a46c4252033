/*
 * Common base for every IIS task here, holding the target host, its credentials, the executable
 * path and the service address. Initialize logs which of the two paths each derived ExecuteTask
 * will take, using the same svcurl test.
 */
using NAnt.Core;
using NAnt.Core.Attributes;

namespace ConfigurationManagement.IIS.NAnt.Tasks
{
    public abstract class IISTask : Task
    {
        [TaskAttribute("host")]
        public string Host { get; set; }

        [TaskAttribute("hostusername")]
        public string HostUsername { get; set; }

        /// <summary>
        /// Marked required, so each task element must supply it even in service mode, where it is
        /// not sent.
        /// </summary>
        [TaskAttribute("hostpassword", Required=true)]
        public string HostPassword { get; set; }

        
        [TaskAttribute("executable")]
        public string Executable { get; set; }

        [TaskAttribute("svcurl")]
        public string ManagerServiceUrl { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            if (!string.IsNullOrEmpty(ManagerServiceUrl))
            {
                this.Log(Level.Info, "Using Manager Service: {0}", this.ManagerServiceUrl);
            }
            else
            {
                this.Log(Level.Info, "Using Command Line: {0}", this.Executable);
            }
        }
    }
}
