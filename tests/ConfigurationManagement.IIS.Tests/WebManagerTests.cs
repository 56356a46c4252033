/*
 * WebManagerService starts WebManager.exe once for the test class on a free loopback port and
 * shares the Kit's temporary config file with it. Each WebManagerTests constructor calls Connect.
 * Connect rewrites the file with Seed and calls SetUp on a new channel, so every test starts from
 * the same server. The tests call IManagement operations directly and assert on the file, on fault
 * messages and on status results. Dispose kills the service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Xml.Linq;
using ConfigurationManagement.WebManager;
using Xunit;

namespace ConfigurationManagement.IIS.Tests
{
    public class WebManagerService : Kit, IDisposable
    {
        private readonly Process _process;

        public WebManagerService()
        {
            // Binding to port 0 lets the OS choose a free port. The port is read and released so
            // the service can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = string.Format("http://localhost:{0}/Management", ((IPEndPoint)listener.LocalEndpoint).Port);
            listener.Stop();
            _process = Start("WebManager.exe", Url);
            // Blocks until the first line of output appears. Program prints it only after
            // host.Open, so the endpoint is accepting calls by then.
            Assert.Contains("listening at " + Url, _process.StandardOutput.ReadLine());
        }

        public string Url { get; private set; }

        public IManagement Connect()
        {
            File.WriteAllText(ConfigPath, Seed);
            // A new factory and channel are made on every call and are never closed.
            IManagement client = new ChannelFactory<IManagement>(new BasicHttpBinding(BasicHttpSecurityMode.None), Url).CreateChannel();
            client.SetUp();
            return client;
        }

        public void Dispose()
        {
            // Kill is needed because the service sleeps forever and never exits by itself.
            _process.Kill();
        }
    }

    public class WebManagerTests : IClassFixture<WebManagerService>
    {
        private readonly WebManagerService _service;
        private readonly IManagement _client;

        public WebManagerTests(WebManagerService service)
        {
            _service = service;
            _client = service.Connect();
        }

        [Fact]
        public void SetUpReadsTheServerAgainAfterTearDown()
        {
            // The file now names P9 instead of P1. Yet P1 is still reported Running, because the
            // service keeps the server it already read. Only after TearDown does the next call see
            // the rewritten file.
            File.WriteAllText(_service.ConfigPath, Kit.Seed.Replace("\"P1\"", "\"P9\""));
            Assert.Equal(ObjectState.Running, _client.GetStatus(new List<string> { "P1" }, null, null, null).ApplicationPools[0].State);
            _client.TearDown();
            Assert.Equal(ObjectState.NonExistent, _client.GetStatus(new List<string> { "P1" }, null, null, null).ApplicationPools[0].State);
        }

        [Fact]
        public void StartAndStopChangeTheState()
        {
            _client.StopApplicationPool("P1");
            _client.StartApplicationPool("P2");
            _client.StopWebSite("S1");
            _client.StartWebSite("F1");
            Assert.Equal("Stopped Started", State("add", "P1") + " " + State("add", "P2"));
            Assert.Equal("Stopped Started", State("site", "S1") + " " + State("site", "F1"));
        }

        [Fact]
        public void CreateApplicationPoolSetsWhatItIsGiven()
        {
            _client.CreateApplicationPool("P3", "v4.0", "Classic", "false", "SpecificUser", "bob", "secret", false, TimeSpan.FromMinutes(5), "03:00,15:30", TimeSpan.FromHours(12));
            XElement pool = _service.Find("add", "P3");
            // Expected attribute order: name, state, runtime version, pipeline mode, autoStart. A
            // new pool starts out Started.
            Assert.Equal("P3 Started v4.0 Classic false", string.Join(" ", pool.Attributes().Select(attribute => attribute.Value)));
            Assert.Equal("SpecificUser bob secret 00:05:00", string.Join(" ", pool.Element("processModel").Attributes().Select(attribute => attribute.Value)));
            Assert.Equal("12:00:00", (string)pool.Descendants("periodicRestart").Single().Attribute("time"));
            Assert.Equal(new[] { "03:00:00", "15:30:00" }, pool.Descendants("schedule").Elements().Select(time => (string)time.Attribute("value")));
        }

        [Fact]
        public void CreateWebSiteSetsWhatItIsGiven()
        {
            _client.CreateWebSite("S2", "/srv/s2", false, true, "false", "P2", "http/*:8080:,https/*:443:www.example.com", false, "http,https");
            XElement site = _service.Find("site", "S2");
            Assert.Equal("false", (string)site.Attribute("serverAutoStart"));
            // Application returns the pool, the protocols and the physical path, in that order.
            Assert.Equal("P2 http,https /srv/s2", Application(site, "/"));
            Assert.Equal(new[] { "http *:8080:", "https *:443:www.example.com" }, site.Descendants("binding").Select(binding => string.Join(" ", binding.Attributes().Select(attribute => attribute.Value))));
            Assert.Equal("false true", Authentication("S2"));
        }

        [Fact]
        public void CreateApplicationUnderASiteAndUnderAParentApplication()
        {
            _client.CreateApplication("S1", "A2", null, "/srv/a2", true, false, "P2", false, "http");
            // A null pool and null protocols leave only the virtual directory's physical path
            // after the path attribute.
            _client.CreateApplication("S1", "A3", "A2", "/srv/a3", false, true, null, false, null);
            XElement site = _service.Find("site", "S1");
            Assert.Equal("P2 http /srv/a2", Application(site, "/A2"));
            Assert.Equal("/srv/a3", Application(site, "/A2/A3"));
            Assert.Equal("true false", Authentication("S1/A2"));
            Assert.Equal("false true", Authentication("S1/A2/A3"));
        }

        [Fact]
        public void CreateFTPSiteSetsWhatItIsGiven()
        {
            _client.CreateFTPSite("F2", 2121, true, false, "/srv/f2", "P2", "Deny", "eve", "Write", "SslRequire", "SslAllow", false);
            XElement site = _service.Find("site", "F2");
            Assert.Equal("ftp *:2121:", string.Join(" ", site.Descendants("binding").Single().Attributes().Select(attribute => attribute.Value)));
            Assert.Equal("SslRequire SslAllow", string.Join(" ", site.Descendants("ssl").Single().Attributes().Select(attribute => attribute.Value)));
            Assert.Equal("Deny eve Write", string.Join(" ", _service.Config.Descendants("authorization").Single().Elements().Single().Attributes().Select(attribute => attribute.Value)));
        }

        [Fact]
        public void RemoveRemovesExactlyThatObject()
        {
            _client.RemoveApplicationPool("P2");
            _client.RemoveApplication("S1", "A1");
            _client.RemoveFTPSite("F1");
            Assert.Equal(new[] { "P1" }, _service.Config.Descendants("applicationPools").Elements().Select(pool => (string)pool.Attribute("name")));
            Assert.Equal(new[] { "/" }, _service.Find("site", "S1").Elements("application").Select(app => (string)app.Attribute("path")));
            Assert.Null(_service.Find("site", "F1"));
            _client.RemoveWebSite("S1");
            Assert.Empty(_service.Config.Descendants("site"));
        }

        [Fact]
        public void ReplaceExistingReplacesTheObject()
        {
            _client.CreateApplicationPool("P1", "v2.0", null, null, null, null, null, true, TimeSpan.Zero, null, TimeSpan.Zero);
            _client.CreateWebSite("S1", "/srv/new", true, true, null, null, null, true, null);
            _client.CreateApplication("S1", "A1", null, "/srv/new-a1", true, true, null, true, null);
            Assert.Equal("v2.0", (string)_service.Find("add", "P1").Attribute("managedRuntimeVersion"));
            // The replaced site, created with null bindings, still has a single http binding on
            // "*:80:".
            Assert.Equal("http *:80:", string.Join(" ", _service.Find("site", "S1").Descendants("binding").Single().Attributes().Select(attribute => attribute.Value)));
            Assert.Equal("/srv/new-a1", Application(_service.Find("site", "S1"), "/A1"));
        }

        [Fact]
        public void FaultsNameTheObject()
        {
            Assert.Contains("The application pool 'P1' already exists.", Fault(() => _client.CreateApplicationPool("P1", null, null, null, null, null, null, false, TimeSpan.Zero, null, TimeSpan.Zero)));
            Assert.Contains("The web site 'S1' already exists.", Fault(() => _client.CreateWebSite("S1", "/srv", true, true, null, null, null, false, null)));
            // An existing application is named by its path, '/A1', while a missing one is named by
            // its bare name, 'A9'.
            Assert.Contains("The application '/A1' already exists.", Fault(() => _client.CreateApplication("S1", "A1", null, "/srv", true, true, null, false, null)));
            Assert.Contains("The FTP site 'F1' already exists.", Fault(() => _client.CreateFTPSite("F1", 21, true, true, "/srv", null, null, null, null, null, null, false)));
            Assert.Contains("The application pool 'P9' does not exist.", Fault(() => _client.RemoveApplicationPool("P9")));
            Assert.Contains("The web site 'S9' does not exist.", Fault(() => _client.StartWebSite("S9")));
            Assert.Contains("The application 'A9' does not exist in the web site 'S1'.", Fault(() => _client.RemoveApplication("S1", "A9")));
            // None of the faulting calls changed the file.
            Assert.Equal(XDocument.Parse(Kit.Seed).ToString(), _service.Config.ToString());
        }

        [Fact]
        public void SymLinksResolveToTheirTargets()
        {
            // A unique folder keeps repeated runs from colliding on the link names.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "target.txt"), "linked");
            _client.CreateSymLinks(new List<SymLinkInfo> { new SymLinkInfo { LinkPath = Path.Combine(folder, "file-link"), TargetPath = Path.Combine(folder, "target.txt") } });
            _client.CreateFolderSymLinks(new List<SymLinkInfo> { new SymLinkInfo { LinkPath = Path.Combine(folder, "folder-link"), TargetPath = folder } });
            // A null list and an empty list are both accepted without a fault.
            _client.CreateSymLinks(null);
            _client.CreateFolderSymLinks(new List<SymLinkInfo>());
            Assert.Equal("linked", File.ReadAllText(Path.Combine(folder, "file-link")));
            Assert.Equal("linked", File.ReadAllText(Path.Combine(folder, "folder-link", "target.txt")));
            // Creating a link where one already exists faults, and the message carries the OS
            // error text.
            Assert.Contains("File exists", Fault(() => _client.CreateSymLinks(new List<SymLinkInfo> { new SymLinkInfo { LinkPath = Path.Combine(folder, "file-link"), TargetPath = folder } })));
        }

        [Fact]
        public void GetStatusReportsWhatIsThere()
        {
            _client.StopApplicationPool("P2");
            ProcessStartInfo start = new ProcessStartInfo("service", "--status-all");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // The first line of "service --status-all" looks like "[ + ]  name". Splitting at the
            // first ']' separates the status marker from the service name.
            string[] service = Process.Start(start).StandardOutput.ReadLine().Split(new[] { ']' }, 2);
            StatusResult status = _client.GetStatus(new List<string> { "P1", "P2", "P9" }, new List<string> { "S1", "F1", "S9" }, new List<ApplicationName> { new ApplicationName { WebSiteName = "S1", Name = "A1" }, new ApplicationName { WebSiteName = "S9", Name = "A1" } }, new List<string> { service[1].Trim(), "no-such-service" });
            Assert.Equal("Running Stopped NonExistent", string.Join(" ", status.ApplicationPools.Select(item => item.State)));
            Assert.Equal("Running Stopped NonExistent", string.Join(" ", status.WebSites.Select(item => item.State)));
            Assert.Equal("Existent NonExistent", string.Join(" ", status.Applications.Select(item => item.State)));
            // A "+" inside the marker means the service is running.
            Assert.Equal(service[0].Contains("+") ? ObjectState.Running : ObjectState.Stopped, status.WindowsServices[0].State);
            Assert.Equal(ObjectState.NonExistent, status.WindowsServices[1].State);
        }

        private string State(string elementName, string name)
        {
            return (string)_service.Find(elementName, name).Attribute("state");
        }

        private static string Application(XElement site, string path)
        {
            XElement application = site.Elements("application").Single(app => (string)app.Attribute("path") == path);
            // Skip(1) drops the path attribute of both the application and its virtual directory.
            // This relies on path being the first attribute of each element.
            return string.Join(" ", application.Attributes().Skip(1).Concat(application.Element("virtualDirectory").Attributes().Skip(1)).Select(attribute => attribute.Value));
        }

        private string Authentication(string locationPath)
        {
            // Authentication settings live in top-level location elements keyed by "site" or
            // "site/app/..." paths.
            XElement authentication = _service.Config.Root.Elements("location").Single(location => (string)location.Attribute("path") == locationPath).Descendants("authentication").Single();
            return string.Join(" ", authentication.Elements().Select(element => (string)element.Attribute("enabled")));
        }

        private static string Fault(Action call)
        {
            // The fault arrives as FaultException<ExceptionDetail> because Program turns on
            // IncludeExceptionDetailInFaults.
            return Assert.Throws<FaultException<ExceptionDetail>>(call).Message;
        }
    }
}
