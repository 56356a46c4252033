/*
 * Each test runs one command-line program against the file of a fresh Kit. xUnit creates a new
 * instance of the class for every test, so _kit never carries state from one test to the next.
 * Each test checks the exit code, the program's output and the resulting XML.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ConfigurationManagement.IIS.Tests
{
    public class ProgramTests
    {
        private readonly Kit _kit = new Kit();

        [Fact]
        public void StopAppPoolStopsThePool()
        {
            Assert.Equal(0, _kit.Run("StopAppPool.exe", "--name P1"));
            Assert.Equal("Stopped", (string)_kit.Find("add", "P1").Attribute("state"));
        }

        [Fact]
        public void StartAppPoolStartsThePoolOnTheRemoteHost()
        {
            // Even with host arguments given, the change still lands in the kit's file.
            Assert.Equal(0, _kit.Run("StartAppPool.exe", "--name P2 --host localhost --hostusername u --hostpassword p"));
            Assert.Equal("Started", (string)_kit.Find("add", "P2").Attribute("state"));
        }

        [Fact]
        public void RemoveAppPoolRemovesOnlyThatPool()
        {
            Assert.Equal(0, _kit.Run("RemoveAppPool.exe", "--name P1"));
            Assert.Null(_kit.Find("add", "P1"));
            Assert.NotNull(_kit.Find("add", "P2"));
        }

        [Fact]
        public void RemoveApplicationRemovesOnlyThatApplication()
        {
            Assert.Equal(0, _kit.Run("RemoveApplication.exe", "--websitename S1 --name A1"));
            // Only the root application "/" remains under S1.
            Assert.Equal(new[] { "/" }, _kit.Find("site", "S1").Elements("application").Select(app => (string)app.Attribute("path")));
        }

        [Fact]
        public void RemoveWebSiteRemovesOnlyThatSite()
        {
            Assert.Equal(0, _kit.Run("RemoveWebSite.exe", "--name S1"));
            Assert.Null(_kit.Find("site", "S1"));
            Assert.NotNull(_kit.Find("site", "F1"));
        }

        [Fact]
        public void RemoveFTPSiteRemovesOnlyThatSite()
        {
            Assert.Equal(0, _kit.Run("RemoveFTPSite.exe", "--name F1"));
            Assert.Null(_kit.Find("site", "F1"));
            Assert.NotNull(_kit.Find("site", "S1"));
        }

        [Fact]
        public void CreateFTPSiteCreatesReplacesOrRefuses()
        {
            // Anonymous authentication is set to false and no basic flag is given. The
            // expectations show basic authentication enabled and the data channel policy at
            // SslAllow.
            const string create = "--name F2 --port 2121 --path /srv/ftp2 --apppoolname P1 --anonymousAuthentication False --permissions Read --users alice";
            Assert.Equal(0, _kit.Run("CreateFTPSite.exe", create));
            XElement site = _kit.Find("site", "F2");
            Assert.Equal("*:2121:", (string)site.Descendants("binding").Single().Attribute("bindingInformation"));
            Assert.Equal("P1", (string)site.Element("application").Attribute("applicationPool"));
            Assert.Equal("false", (string)site.Descendants("anonymousAuthentication").Single().Attribute("enabled"));
            Assert.Equal("true", (string)site.Descendants("basicAuthentication").Single().Attribute("enabled"));
            Assert.Equal("SslAllow", (string)site.Descendants("ssl").Single().Attribute("dataChannelPolicy"));
            XElement rule = _kit.Config.Descendants("authorization").Single().Elements("add").Single();
            // The rule's attributes, in order, are the access type, the users and the permissions.
            Assert.Equal("Allow alice Read", string.Join(" ", rule.Attributes().Select(attribute => attribute.Value)));

            // The same name with a different port and no replace flag must exit 1 and leave the
            // original binding on port 2121.
            Assert.Equal(1, _kit.Run("CreateFTPSite.exe", create.Replace("2121", "2122")));
            Assert.Contains("'F2' already exists", _kit.Output);
            Assert.Equal("*:2121:", (string)_kit.Find("site", "F2").Descendants("binding").Single().Attribute("bindingInformation"));

            // Replacing updates the binding and leaves exactly one authorization rule rather than
            // adding a second one.
            Assert.Equal(0, _kit.Run("CreateFTPSite.exe", create.Replace("2121", "2122") + " --replaceexisting true"));
            Assert.Equal("*:2122:", (string)_kit.Find("site", "F2").Descendants("binding").Single().Attribute("bindingInformation"));
            Assert.Single(_kit.Config.Descendants("authorization").Single().Elements());
        }

        /// <summary>
        /// The first three cases are usage errors: a missing required name, a port that is not a
        /// number, and --help. Each prints usage text. The last three name an object that does not
        /// exist. All six exit 1.
        /// </summary>
        [Theory]
        [InlineData("StopAppPool.exe", "", "Required. Name of the Application Pool")]
        [InlineData("CreateFTPSite.exe", "--name F2 --port many --path /srv --apppoolname P1", "Create a FTP Site in IIS")]
        [InlineData("RemoveWebSite.exe", "--help", "Remove a WebSite from IIS")]
        [InlineData("RemoveAppPool.exe", "--name P9", "The application pool 'P9' does not exist.")]
        [InlineData("RemoveApplication.exe", "--websitename S1 --name A9", "The application 'A9' does not exist in the web site 'S1'.")]
        [InlineData("RemoveFTPSite.exe", "--name F9", "The web site 'F9' does not exist.")]
        public void ProgramReportsUsageOrMissingObjectAndExitsOne(string program, string arguments, string expected)
        {
            Assert.Equal(1, _kit.Run(program, arguments));
            Assert.Contains(expected, _kit.Output);
            // Comparing against Seed proves that nothing was written on failure.
            Assert.Equal(XDocument.Parse(Kit.Seed).ToString(), _kit.Config.ToString());
        }
    }
}
