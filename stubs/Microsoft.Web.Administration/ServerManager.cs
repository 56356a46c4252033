// Stand-in for Microsoft.Web.Administration, which drives IIS on Windows and is served by no registry.
// The whole server is one XML file laid out like IIS's applicationHost.config: the environment
// variable APPLICATIONHOST_CONFIG names it, else applicationHost.config in the working folder.
using System;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        private readonly string _path;
        private readonly XDocument _document;

        public ServerManager()
        {
            _path = Environment.GetEnvironmentVariable("APPLICATIONHOST_CONFIG") ?? "applicationHost.config";
            _document = File.Exists(_path) ? XDocument.Load(_path) : new XDocument(new XElement("configuration"));
        }

        public static ServerManager OpenRemote(string serverName)
        {
            return new ServerManager();
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(ConfigurationElement.Child(_document.Root, "system.applicationHost/applicationPools")); }
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection(ConfigurationElement.Child(_document.Root, "system.applicationHost/sites")); }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(_document.Root);
        }

        public void CommitChanges()
        {
            _document.Save(_path);
        }

        public void Dispose()
        {
        }
    }
}
