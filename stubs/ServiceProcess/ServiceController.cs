// Stand-in for Windows' service control manager behind System.ServiceProcess.ServiceController
// (Mono's GetServices() throws NotImplementedException on Linux): the services of this machine,
// as `service --status-all` lists them ("[ + ]" running, else stopped).
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace System.ServiceProcess
{
    /// <summary>
    /// GetServices reads each output line whose ']' comes after the first character, names the
    /// service by the text after it, and reports Running only for "[ + ]".
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
    }

    public class ServiceController : IDisposable
    {
        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status { get; private set; }

        public static ServiceController[] GetServices()
        {
            ProcessStartInfo start = new ProcessStartInfo("service", "--status-all");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            List<ServiceController> services = new List<ServiceController>();
            using (Process process = Process.Start(start))
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    int end = line.IndexOf(']');
                    if (end > 0)
                    {
                        ServiceController service = new ServiceController();
                        service.ServiceName = line.Substring(end + 1).Trim();
                        service.Status = line.Contains("[ + ]") ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
                        services.Add(service);
                    }
                }
                process.WaitForExit();
            }
            return services.ToArray();
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
