/*
 * Runs BuildTool end to end, once or twice per test, as a child process inside a temporary folder
 * that belongs to one test instance. Each test first lays out its inputs with Write, Options and
 * Python, then calls Run, then checks the combined console text and the files the tool leaves
 * behind. Every run must exit with code 0, so the error cases are checked by reading what the tool
 * prints rather than by expecting a failed process.
 */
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
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder, and
        /// Dispose deletes it along with everything inside.
        /// </summary>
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
            // Stderr is read asynchronously while stdout is read to the end; reading both pipes
            // one after the other could block if the child fills the stderr buffer first.
            var error = process.StandardError.ReadToEndAsync();
            // All of stderr comes after all of stdout in this text, so the position checks such as
            // the one in the entries test only compare text within stdout.
            string output = process.StandardOutput.ReadToEnd() + error.Result;
            process.WaitForExit();
            // This holds for every test, including the ones where the tool prints an exception or
            // a failing command.
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        private string Read(string path) => File.ReadAllText(Path.Combine(dir, path));

        private bool Exists(string path) => Path.Exists(Path.Combine(dir, path));

        private void Write(string path, string text)
        {
            // Creates any missing parent folders, such as main/ or compiled/, before the file is
            // written.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, path)));
            File.WriteAllText(Path.Combine(dir, path), text);
        }

        /// <summary>Writes options.json with ToolPath at the work folder and the given keys.</summary>
        private void Options(string keys) => Write("options.json", $$"""{"Version":"2.1.0","ToolPath":"{{dir}}",{{keys}}}""");

        /// <summary>
        /// Copies the Python stand-in to python/, the default PythonDir, and writes the scripts a
        /// and b and the file notes.txt into main/.
        /// </summary>
        private void Python()
        {
            // The folder is found five levels above the test output folder.
            var stub = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/python");
            Directory.CreateDirectory(Path.Combine(dir, "python"));
            foreach (var file in Directory.GetFiles(stub))
                File.Copy(file, Path.Combine(dir, "python", Path.GetFileName(file)));
            Write("main/a.py", "print('a')");
            Write("main/b.py", "print('b')");
            Write("main/notes.txt", "notes");
        }

        /// <summary>
        /// The two entries differ in Console, OneFile and Icon, so the spec files written in
        /// DebugMode show both sets of flags; pkg is the package to install and notes.txt the file
        /// to copy.
        /// </summary>
        private const string Entries = """
            "SitePackagesInstalls":["pkg"],"CopyFiles":["notes.txt"],"Datas":[
            {"Method":"PyInstaller","Name":"a","Console":true,"OneFile":true},
            {"Method":"PyInstaller","Name":"b","Icon":"b.ico"}]
            """;

        [Fact]
        public void FirstStartWritesDefaultAndBuildsNothing()
        {
            // The folder starts empty, so there is no options.json yet.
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
            // Lowering Version to 1.0.0 marks the file as outdated; the existing options_old.json
            // must be replaced by this outdated text.
            var outdated = Read("options.json").Replace("2.1.0", "1.0.0");
            Write("options.json", outdated);
            Write("options_old.json", "older");
            Run();
            Assert.Equal(outdated, Read("options_old.json"));
            Assert.Equal("2.1.0", (string)JObject.Parse(Read("options.json"))["Version"]);
            Assert.False(Exists("main"));
        }

        [Fact]
        public void BadMethodAndIconWarnWithTheirIndexAndStillBuild()
        {
            Python();
            // Both method spellings differ from PyInstaller, so each one warns and the warning
            // names its entry's index; only the icon of entry 1 is expected to warn.
            Options("""
                "SitePackagesInstalls":[],"CopyFiles":[],"Datas":[
                {"Method":"Nuitka","Name":"a","Icon":"a.exe"},
                {"Method":"nuitka","Name":"b","Icon":"b.png"}]
                """);
            var output = Run();
            Assert.Contains("""options.json:["Datas"][0]["Method"]""", output);
            Assert.Contains("""options.json:["Datas"][1]["Method"]""", output);
            Assert.Contains("""options.json:["Datas"][1]["Icon"]""", output);
            Assert.DoesNotContain("""[0]["Icon"]""", output);
            Assert.True(Exists("compiled/a/a") && Exists("compiled/b/b"));
        }

        [Fact]
        public void OptionsWithoutAListKeyPrintTheErrorAndBuildNothing()
        {
            // CopyFiles is left out on purpose.
            Options("""
                "SitePackagesInstalls":[],"Datas":[]
                """);
            var output = Run();
            // The printed text must include the null-reference message and a stack frame from
            // Config's constructor.
            Assert.Contains("Object reference not set", output);
            Assert.Contains("Config..ctor", output);
            Assert.False(Exists("main"));
        }
        [Fact]
        public void EntriesBuildOneAfterAnotherThenCleanUpAndCopy()
        {
            Python();
            // On Unix the backslash is part of the folder name itself; this folder makes
            // pyinstaller count as already installed.
            Directory.CreateDirectory(Path.Combine(dir, "python", "Lib\\site-packages", "pyinstaller"));
            Write("compiled/stale", "");
            Options(Entries);
            var output = Run();
            Assert.DoesNotContain("installed pyinstaller", output);
            // Splitting on a string that appears exactly once gives two parts, so pkg is installed
            // only once across both entries.
            Assert.Equal(2, output.Split("installed pkg").Length);
            // Entry a is OneFile and builds the single file compiled/a, while b builds the folder
            // compiled/b holding b; a must finish before b.
            Assert.True(output.IndexOf("built compiled/a") < output.IndexOf("built compiled/b/b"));
            Assert.Equal("print('a')", Read("compiled/a"));
            Assert.Equal("print('b')", Read("compiled/b/b"));
            Assert.Equal("notes", Read("compiled/notes.txt"));
            Assert.False(Exists("compiled/stale") || Exists("spec") || Exists("build"));
        }

        [Fact]
        public void AsyncBuildsEveryEntryBeforeTheCopy()
        {
            Python();
            // With Async the build order isn't fixed, so only the final files and the success line
            // are checked.
            Options("\"Async\":true," + Entries);
            var output = Run();
            Assert.True(Exists("compiled/a") && Exists("compiled/b/b") && Exists("compiled/notes.txt"));
            Assert.Contains("main.Success", output);
        }

        [Fact]
        public void DebugModeKeepsSpecAndBuild()
        {
            Python();
            Options("\"DebugMode\":true," + Entries);
            Run();
            Assert.True(Exists("build/a") && Exists("build/b"));
            // Each spec file records the arguments for its entry: the absent Console and OneFile
            // keys give --noconsole and --onedir, and the icon path points into ..\icon.
            Assert.Equal("main\\a.py --specpath spec --distpath compiled --log-level WARN --console --onefile\n", Read("spec/a.spec"));
            Assert.Equal("main\\b.py --specpath spec --distpath compiled --log-level WARN --noconsole --onedir --icon ..\\icon\\b.ico\n", Read("spec/b.spec"));
        }

        [Fact]
        public void FailingEntryAndMissingCopyFileArePrintedNotThrown()
        {
            Python();
            Options("""
                "SitePackagesInstalls":[],"CopyFiles":["missing.txt"],"Datas":[
                {"Method":"PyInstaller","Name":"a","PythonDir":"nopip"},
                {"Method":"PyInstaller","Name":"b"}]
                """);
            var output = Run();
            // Entry a's PythonDir nopip has neither pip nor pyinstaller, so both tool paths must
            // show up in the output, entry b must still build, and the missing copy file must be
            // reported.
            Assert.Contains("nopip/Scripts\\pip.exe", output);
            Assert.Contains("nopip/Scripts\\pyinstaller.exe", output);
            Assert.True(Exists("compiled/b/b"));
            Assert.Contains("missing.txt", output);
            Assert.DoesNotContain("main.Success", output);
        }
    }
}
