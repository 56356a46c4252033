/*
 * Holds the single binding that every service-mode task uses: a plain HTTP BasicHttpBinding with
 * security mode None.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ConfigurationManagement.IIS.NAnt.Tasks
{
    public static class Settings
    {
        public static readonly Binding BINDING = new BasicHttpBinding(BasicHttpSecurityMode.None);
    }
}
