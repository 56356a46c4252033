/*
 * Test helper that gives each instance its own temporary copy of Seed. It runs the built programs
 * under mono with APPLICATIONHOST_CONFIG pointing at that copy, so every change a program makes
 * lands in the copy. Afterwards it reads the file back for assertions. Config and Find reload the
 * file on every access, so they always see what a child process wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ConfigurationManagement.IIS.Tests
{
    public class Kit
    {
        /// <summary>
        /// The starting server contains pool P1 (started) and pool P2 (stopped). Site S1 has a root
        /// application and /A1 with an http binding on port 80. FTP site F1 is stopped, with its
        /// binding on port 21. Tests compare the whole file against this text to prove that a
        /// failed call wrote nothing.
        /// </summary>
        public const string Seed = @"<configuration>
  <system.applicationHost>
    <applicationPools>
      <add name=""P1"" state=""Started"" />
      <add name=""P2"" state=""Stopped"" />
    </applicationPools>
    <sites>
      <site name=""S1"" id=""1"" state=""Started"">
        <application path=""/"" applicationPool=""P1""><virtualDirectory path=""/"" physicalPath=""/srv/s1"" /></application>
        <application path=""/A1"" applicationPool=""P1""><virtualDirectory path=""/"" physicalPath=""/srv/a1"" /></application>
        <bindings><binding protocol=""http"" bindingInformation=""*:80:"" /></bindings>
      </site>
      <site name=""F1"" id=""2"" state=""Stopped"">
        <application path=""/"" applicationPool=""P1""><virtualDirectory path=""/"" physicalPath=""/srv/ftp"" /></application>
        <bindings><binding protocol=""ftp"" bindingInformation=""*:21:"" /></bindings>
      </site>
    </sites>
  </system.applicationHost>
</configuration>";

        public Kit()
        {
            ConfigPath = Path.GetTempFileName();
            File.WriteAllText(ConfigPath, Seed);
        }

        public string ConfigPath { get; private set; }

        public string Output { get; private set; }

        public static string Bin
        {
            // Trimming first and then appending guarantees exactly one trailing separator, so
            // callers can write Bin + "Prog.exe" or "{0}Prog.exe".
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar; }
        }

        public XDocument Config
        {
            get { return XDocument.Load(ConfigPath); }
        }

        public XElement Find(string elementName, string name)
        {
            // Returns null when no such element exists, and throws when two elements of that kind
            // carry the same name.
            return Config.Descendants(elementName).SingleOrDefault(element => (string)element.Attribute("name") == name);
        }

        public Process Start(string program, string arguments)
        {
            // The program path is quoted so that a folder containing spaces still reaches mono as
            // one argument. The arguments are passed through as they stand.
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", Path.Combine(Bin, program), arguments));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.EnvironmentVariables["APPLICATIONHOST_CONFIG"] = ConfigPath;
            return Process.Start(start);
        }

        public int Run(string program, string arguments)
        {
            using (Process process = Start(program, arguments))
            {
                // Output holds standard output followed by standard error, so assertions can
                // search messages from either stream. It only ever holds the latest run.
                Output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
