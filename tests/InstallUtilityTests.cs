/*
 * Tests the built program end to end by launching it under Mono with HOME set to a per-instance
 * temporary folder, so Mono's file-based registry is written beneath that folder. Each test first
 * creates version keys with Register, or seeds an Include list with WriteValues. It then runs the
 * program with command-line arguments and reads the resulting values.xml files back through Values
 * and KeyFolder. Tests that expect a message box start the program without waiting, close the box
 * through xdotool, and only then wait for the program to exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace OGImportAPXInstallUtility.Tests
{
    /// <summary>
    /// Starts the built selbevik.exe as its users do, under Mono with its own registry in a fresh
    /// HOME, and reads what it wrote from that registry's values.xml files.
    /// </summary>
    public class InstallUtilityTests
    {
        /// <summary>
        /// The quotes stay inside the argument because the path contains a space; OwnPath is that
        /// directory plus Add-Ons\OrthoGraphImport.apx, the entry the tests expect.
        /// </summary>
        const string InstallDir = "-installdir=\"C:\\Program Files\\OG\"";
        const string OwnPath = "C:\\Program Files\\OG\\Add-Ons\\OrthoGraphImport.apx";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own registry and none
        /// sees another's keys.
        /// </summary>
        readonly string home = Path.Combine(Path.GetTempPath(), "selbevik-" + Guid.NewGuid().ToString("N"));

        string KeyFolder(string key)
        {
            // Mirrors Mono's registry layout, where key names become lowercase folders and
            // backslashes become slashes; for example, key "A\\B C" maps to folder "a/b c".
            return Path.Combine(home, ".mono/registry/CurrentUser/software/graphisoft/archicad", key.ToLower().Replace('\\', '/'));
        }

        string RunTool(string file, string arguments)
        {
            Process process = Start(file, arguments, true);
            // Output is read to the end before waiting, because waiting first could block on a
            // full pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // A nonzero exit from any helper fails the test at this point.
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        Process Start(string file, string arguments, bool readOutput)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, arguments);
            info.UseShellExecute = false;
            // The program under test is started with readOutput false, so its output is not piped
            // and cannot stall it.
            info.RedirectStandardOutput = readOutput;
            info.EnvironmentVariables["HOME"] = home;
            // Lets Mono resolve the program's Windows-style paths with backslashes and any letter
            // case.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        /// <summary>Registers the versions through the stand-in in stubs/.</summary>
        void Register(params string[] versions)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs up from the test output folder until it reaches the one that holds stubs.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir);
            // Each version is quoted separately, so "V1","V2" becomes "…sh" "V1" "V2" and names
            // with spaces stay whole.
            RunTool("bash", "\"" + Path.Combine(dir, "stubs", "register-archicad.sh") + "\" \"" + string.Join("\" \"", versions) + "\"");
        }

        Process StartProgram(string arguments)
        {
            return Start("mono", "\"" + typeof(MainForm).Assembly.Location + "\" " + arguments, false);
        }

        void RunProgram(string arguments)
        {
            Process program = StartProgram(arguments);
            // The 60-second bound turns a program stuck on an unexpected box into a failure
            // instead of a hang.
            Assert.True(program.WaitForExit(60000), "selbevik.exe did not end");
        }

        /// <summary>Closes the message box with this title, as a user would with Enter.</summary>
        void CloseBox(string title)
        {
            // The pattern matches only the exact title, and --sync waits for that window to
            // appear. If it never appears, timeout ends the search after 30 seconds with a nonzero
            // code and RunTool fails the test.
            string id = RunTool("timeout", "30 xdotool search --sync --name ^" + title + "$").Split('\n')[0];
            RunTool("xdotool", "key --window " + id + " Return");
        }

        Dictionary<string, string> Values(string key)
        {
            // Throws if the key has no values.xml or if two values share a name.
            return XDocument.Load(Path.Combine(KeyFolder(key), "values.xml")).Root.Elements("value").ToDictionary(v => (string)v.Attribute("name"), v => v.Value);
        }

        void WriteValues(string key, params string[] namesAndValues)
        {
            XElement values = new XElement("values");
            // Names and values alternate, so an odd count throws when the last name looks for its
            // value.
            for (int i = 0; i < namesAndValues.Length; i += 2)
                values.Add(new XElement("value", new XAttribute("name", namesAndValues[i]), new XAttribute("type", "string"), namesAndValues[i + 1]));
            // Creates the whole key path, so a list can be seeded before the program has ever run.
            Directory.CreateDirectory(KeyFolder(key));
            values.Save(Path.Combine(KeyFolder(key), "values.xml"));
        }

        [Fact]
        public void InstallWritesTheAddOnIntoTheVersionAndLanguageAsked()
        {
            // Two keys share version 13, so only the language choice decides which one is written.
            Register("ArchiCAD 13 INT", "ArchiCAD 13 HUN", "ArchiCAD 12 GER");

            RunProgram("-i " + InstallDir + " -version=13 -lang=HUN");

            Dictionary<string, string> manager = Values("ArchiCAD 13 HUN\\Add-On Manager");
            Assert.Equal("%DEFAULT%", manager["Default Location"]);
            Assert.EndsWith("\\Kiegészítök", manager["Actual Path"]);
            Assert.Equal("1", manager["Use Default Location"]);
            Dictionary<string, string> include = Values("ArchiCAD 13 HUN\\Add-On Manager\\Include");
            Assert.Equal(OwnPath, include["#1."]);
            Assert.Equal("1", include["Include Number"]);
            // Only the version 13 HUN key may gain an Add-On Manager.
            Assert.False(Directory.Exists(KeyFolder("ArchiCAD 13 INT\\Add-On Manager")));
            Assert.False(Directory.Exists(KeyFolder("ArchiCAD 12 GER\\Add-On Manager")));
        }

        [Fact]
        public void UninstallRemovesTheAddOnAndClosesTheGap()
        {
            Register("ArchiCAD 13 INT");
            // Entry #2 names the add-on as a lan.flat URL with forward slashes, and uninstall must
            // still match it.
            WriteValues("ArchiCAD 13 INT\\Add-On Manager\\Include",
                "#1.", "C:\\Other\\Other.apx",
                "#2.", "lan.flat:///C:/Program Files/OG/Add-Ons/OrthoGraphImport.apx",
                "#3.", "C:\\Third\\Third.apx",
                "Include Number", "3");

            RunProgram("-u " + InstallDir);

            Dictionary<string, string> include = Values("ArchiCAD 13 INT\\Add-On Manager\\Include");
            Assert.Equal("C:\\Other\\Other.apx", include["#1."]);
            Assert.Equal("C:\\Third\\Third.apx", include["#2."]);
            Assert.False(include.ContainsKey("#3."));
            Assert.Equal("2", include["Include Number"]);
        }

        [Fact]
        public void HelpShowsABoxAndEndsOnceItIsClosed()
        {
            // The program blocks on its box, so it is started without waiting.
            Process program = StartProgram("-?");

            CloseBox("Help");

            Assert.True(program.WaitForExit(60000), "selbevik.exe did not end");
        }

        [Fact]
        public void InstallFallsBackToTheFirstEntryOfTheVersionWhenNoLanguageMatches()
        {
            Register("ArchiCAD 13 INT", "ArchiCAD 12 GER");

            // GER exists only for version 12, so the only version 13 key is expected to receive
            // the entry.
            RunProgram("-i " + InstallDir + " -version=13 -lang=GER");

            Assert.Equal(OwnPath, Values("ArchiCAD 13 INT\\Add-On Manager\\Include")["#1."]);
            Assert.False(Directory.Exists(KeyFolder("ArchiCAD 12 GER\\Add-On Manager")));
        }

        [Fact]
        public void InstallAppendsToAnExistingListAndRepointsAnExistingEntry()
        {
            Register("ArchiCAD 13 INT");
            WriteValues("ArchiCAD 13 INT\\Add-On Manager\\Include",
                "#1.", "C:\\Other\\Other.apx",
                "#2.", "C:\\Third\\Third.apx",
                "Include Number", "2");

            // No -version is given, and the entry is appended after the two seeded ones.
            RunProgram("-i " + InstallDir);

            Dictionary<string, string> include = Values("ArchiCAD 13 INT\\Add-On Manager\\Include");
            Assert.Equal(OwnPath, include["#3."]);
            Assert.Equal("3", include["Include Number"]);

            // A second install from a new directory must overwrite #3 rather than add #4.
            RunProgram("-i -installdir=\"D:\\Moved\\OG\"");

            include = Values("ArchiCAD 13 INT\\Add-On Manager\\Include");
            Assert.Equal("D:\\Moved\\OG\\Add-Ons\\OrthoGraphImport.apx", include["#3."]);
            Assert.Equal("C:\\Other\\Other.apx", include["#1."]);
            Assert.False(include.ContainsKey("#4."));
            Assert.Equal("3", include["Include Number"]);
        }

        [Fact]
        public void WrongVersionShowsAnErrorAndInstallsForVersion13()
        {
            Register("ArchiCAD 12 INT", "ArchiCAD 13 INT");

            // A version that does not parse shows the Error box. After it is closed, version 13 is
            // used even though version 12 is registered first.
            Process program = StartProgram("-i " + InstallDir + " -version=abc");
            CloseBox("Error");

            Assert.True(program.WaitForExit(60000), "selbevik.exe did not end");
            Assert.Equal(OwnPath, Values("ArchiCAD 13 INT\\Add-On Manager\\Include")["#1."]);
            Assert.False(Directory.Exists(KeyFolder("ArchiCAD 12 INT\\Add-On Manager")));
        }
    }
}
