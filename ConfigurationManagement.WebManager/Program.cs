/*
 * Hosts a single Management instance as IManagement over plain HTTP without security, at the
 * address given as the first argument. Exception details are included in faults, so callers see
 * the service's messages. The listening line is printed only after Open, which lets the tests know
 * the service is ready. The thread then sleeps forever, so the host stays up until the process is
 * killed.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;

namespace ConfigurationManagement.WebManager
{
    class Program
    {
        static void Main(string[] args)
        {
            using (ServiceHost host = new ServiceHost(new Management(), new Uri(args[0])))
            {
                host.AddServiceEndpoint(typeof(IManagement), new BasicHttpBinding(BasicHttpSecurityMode.None), string.Empty);
                host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
                host.Open();
                Console.WriteLine("WebManager listening at {0}", args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
