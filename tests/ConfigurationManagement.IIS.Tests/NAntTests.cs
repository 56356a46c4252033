/*
 * End-to-end tests of the NAnt tasks. Each build file loads the task assembly from Bin and runs
 * through NAnt.exe on the shared fixture's config file. Tasks given svcurl call the running
 * WebManager service. Tasks given executable instead run the kit's command-line programs. The
 * constructor reseeds the file through Connect, so every test starts from Seed.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ConfigurationManagement.IIS.Tests
{
    public class NAntTests : IClassFixture<WebManagerService>
    {
        private readonly WebManagerService _service;

        public NAntTests(WebManagerService service)
        {
            _service = service;
            // Connect rewrites the file with Seed and calls SetUp. The client it returns is not
            // needed here.
            _service.Connect();
        }

        [Fact]
        public void TasksChangeIISThroughTheService()
        {
            // The service URL and password go into every task through the {0} placeholder.
            string service = string.Format("svcurl=\"{0}\" hostpassword=\"secret\"", _service.Url);
            // The expectations below show that idletimeout "15" is read as minutes and stored as
            // "00:15:00".
            Assert.Equal(0, RunBuild(@"
  <apppoolcreate {0} name=""P3"" recyclingregularinterval=""12:00:00"" />
  <apppoolcreate {0} name=""P4"" idletimeout=""15"" />
  <websitecreate {0} name=""S2"" path=""/srv/s2"" apppoolname=""P3"" />
  <appcreate {0} websitename=""S2"" name=""A2"" path=""/srv/a2"" />
  <ftpsitecreate {0} name=""F2"" port=""2121"" path=""/srv/f2"" />
  <apppoolstop {0} name=""P1"" />
  <apppoolstart {0} name=""P2"" />
  <websitestop {0} name=""S1"" />
  <websitestart {0} name=""F1"" />", service));
            Assert.Equal("Stopped Started", State("add", "P1") + " " + State("add", "P2"));
            Assert.Equal("Stopped Started", State("site", "S1") + " " + State("site", "F1"));
            Assert.Equal("00:15:00", (string)_service.Find("add", "P4").Element("processModel").Attribute("idleTimeout"));
            Assert.Equal("P3", (string)_service.Find("site", "S2").Element("application").Attribute("applicationPool"));
            // A2 is appended after the site's root application, so it is the last application
            // element.
            Assert.Equal("/A2", (string)_service.Find("site", "S2").Elements("application").Last().Attribute("path"));
            Assert.Equal("*:2121:", (string)_service.Find("site", "F2").Descendants("binding").Single().Attribute("bindingInformation"));

            // Children are removed before their parents: the application, then its site, and pool
            // P3 last, since S2 used it.
            Assert.Equal(0, RunBuild(@"
  <appremove {0} websitename=""S2"" name=""A2"" />
  <websiteremove {0} name=""S2"" />
  <ftpsiteremove {0} name=""F2"" />
  <apppoolremove {0} name=""P3"" />", service));
            Assert.Null(_service.Find("add", "P3"));
            Assert.Null(_service.Find("site", "S2"));
            Assert.Null(_service.Find("site", "F2"));
            Assert.Contains("BUILD SUCCEEDED", _service.Output);
        }

        [Fact]
        public void TasksRunTheKitsPrograms()
        {
            // Kit.Bin ends with a separator, so "{0}StartAppPool.exe" forms a full path. The names
            // and paths containing spaces check that arguments are passed through intact.
            Assert.Equal(0, RunBuild(@"
  <apppoolstart executable=""{0}StartAppPool.exe"" hostpassword=""secret"" name=""P2"" />
  <apppoolstop executable=""{0}StopAppPool.exe"" hostpassword=""secret"" name=""P1"" />
  <ftpsitecreate executable=""{0}CreateFTPSite.exe"" hostpassword=""secret"" name=""F 2"" port=""2121"" path=""/srv/f 2"" apppoolname=""P1"" />
  <appremove executable=""{0}RemoveApplication.exe"" hostpassword=""secret"" websitename=""S1"" name=""A1"" />
  <websiteremove executable=""{0}RemoveWebSite.exe"" hostpassword=""secret"" name=""S1"" />
  <ftpsiteremove executable=""{0}RemoveFTPSite.exe"" hostpassword=""secret"" name=""F1"" />", Kit.Bin));
            Assert.Equal("Stopped Started", State("add", "P1") + " " + State("add", "P2"));
            // At this point S1 and F1 have been removed, so the new FTP site is the only site
            // left.
            Assert.Equal("/srv/f 2", (string)_service.Config.Descendants("site").Single().Descendants("virtualDirectory").Single().Attribute("physicalPath"));

            Assert.Equal(0, RunBuild(@"
  <ftpsiteremove executable=""{0}RemoveFTPSite.exe"" hostpassword=""secret"" name=""F 2"" />
  <apppoolremove executable=""{0}RemoveAppPool.exe"" hostpassword=""secret"" name=""P2"" />", Kit.Bin));
            Assert.Empty(_service.Config.Descendants("site"));
            Assert.Null(_service.Find("add", "P2"));
        }

        [Theory]
        [InlineData(@"<apppoolstop executable=""{0}StopAppPool.exe"" hostpassword=""secret"" name=""P9"" />", "The application pool 'P9' does not exist.")]
        [InlineData(@"<websiteremove svcurl=""{1}"" hostpassword=""secret"" name=""S9"" />", "The web site 'S9' does not exist.")]
        [InlineData(@"<apppoolstop svcurl=""{1}"" name=""P1"" />", "'hostpassword' is a required attribute of <apppoolstop")]
        [InlineData(@"<websiteremove svcurl=""{1}"" hostpassword=""secret"" />", "'name' is a required attribute of <websiteremove")]
        public void FailingTaskFailsTheBuild(string task, string expected)
        {
            // Each case adds a removal of P1 after the failing task. P1 still existing afterwards
            // proves the build stopped at the first failure. In the cases, {0} is Bin and {1} is
            // the service URL.
            Assert.Equal(1, RunBuild(task + @"<apppoolremove svcurl=""{1}"" hostpassword=""secret"" name=""P1"" />", Kit.Bin, _service.Url));
            Assert.Contains(expected, _service.Output);
            Assert.Contains("BUILD FAILED", _service.Output);
            Assert.NotNull(_service.Find("add", "P1"));
        }

        private int RunBuild(string tasks, params object[] args)
        {
            string buildFile = Path.GetTempFileName();
            // tasks is formatted before it is embedded, so any literal brace in a task would break
            // string.Format.
            File.WriteAllText(buildFile, string.Format("<project><loadtasks assembly=\"{0}ConfigurationManagement.IIS.NAnt.Tasks.dll\" />{1}</project>", Kit.Bin, string.Format(tasks, args)));
            return _service.Run("NAnt.exe", buildFile);
        }

        private string State(string elementName, string name)
        {
            return (string)_service.Find(elementName, name).Attribute("state");
        }
    }
}
