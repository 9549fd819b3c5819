using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BuildTool.Tests
{
    /// <summary>
    /// Runs the built BuildTool.dll with dotnet in a fresh temporary work folder, as a user does,
    /// and reads its output and the files it leaves.
    /// </summary>
    public class BuildToolTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("buildtool-").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private string Run()
        {
            var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "BuildTool.dll")}\"")
            {
                WorkingDirectory = dir,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using var process = Process.Start(info);
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd() + error.Result;
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        private string Read(string path) => File.ReadAllText(Path.Combine(dir, path));

        private bool Exists(string path) => Path.Exists(Path.Combine(dir, path));

        private void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, path)));
            File.WriteAllText(Path.Combine(dir, path), text);
        }

        /// <summary>Writes options.json with ToolPath at the work folder and the given keys.</summary>
        private void Options(string keys) => Write("options.json", $$"""{"Version":"2.1.0","ToolPath":"{{dir}}",{{keys}}}""");

        [Fact]
        public void FirstStartWritesDefaultAndBuildsNothing()
        {
            Run();
            var options = JObject.Parse(Read("options.json"));
            Assert.Equal("2.1.0", (string)options["Version"]);
            Assert.Equal("PyInstaller", (string)options["Datas"][0]["Method"]);
            Assert.False(Exists("main"));
        }

        [Fact]
        public void OutdatedOptionsAreKeptAsOldAndReplaced()
        {
            Run();
            var outdated = Read("options.json").Replace("2.1.0", "1.0.0");
            Write("options.json", outdated);
            Write("options_old.json", "older");
            Run();
            Assert.Equal(outdated, Read("options_old.json"));
            Assert.Equal("2.1.0", (string)JObject.Parse(Read("options.json"))["Version"]);
            Assert.False(Exists("main"));
        }

        [Fact]
        public void BadMethodAndIconWarnWithTheirIndex()
        {
            Options("""
                "SitePackagesInstalls":[],"CopyFiles":[],"Datas":[
                {"Method":"Nuitka","Name":"a"},
                {"Method":"PyInstaller","Name":"b","Icon":"b.png"},
                {"Method":"nuitka","Name":"c","Icon":"c.exe"}]
                """);
            var output = Run();
            Assert.Contains("""options.json:["Datas"][0]["Method"]""", output);
            Assert.Contains("""options.json:["Datas"][1]["Icon"]""", output);
            Assert.Contains("""options.json:["Datas"][2]["Method"]""", output);
            Assert.DoesNotContain("""[1]["Method"]""", output);
            Assert.DoesNotContain("""[2]["Icon"]""", output);
        }

        [Fact]
        public void OptionsWithoutAListKeyPrintTheErrorAndBuildNothing()
        {
            Options("""
                "SitePackagesInstalls":[],"Datas":[]
                """);
            var output = Run();
            Assert.Contains("Object reference not set", output);
            Assert.Contains("Config..ctor", output);
            Assert.False(Exists("main"));
        }
    }
}
