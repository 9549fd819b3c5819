/*
 * Loads options.json, prepares the working folders, then for each entry installs PyInstaller and
 * the listed packages into that entry's Python folder and runs PyInstaller, either one after
 * another or on thread-pool tasks. Afterwards it removes intermediate folders unless DebugMode is
 * set, and copies the extra files into the output.
 */
using ModsTagLib;
using ModsTagLib.NewtonsoftJson.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BuildTool
{
    internal partial class Program
    {
        internal static readonly GetTick TICK = new GetTick();
        internal static readonly string VERSION = "2.1.0";
        internal static readonly string DEFAULT;

        internal static Config Option;
        internal static Log Log;

        private static void Main()
        {
            double tick = TICK.D_Second();
            try
            {
                // Log must exist before TryGetOption, because building Config logs warnings.
                Log = new Log("");
                // False means a template options.json was just written for the user to edit, so
                // nothing is built this run.
                if (!TryGetOption())
                    return;
                InitDir();
                OS.System("chcp 65001");

                if (Option.Async)
                {
                    var tasks = new List<Task>();
                    foreach (var data in Option.Datas)
                        tasks.Add(ATaskProcess(data));
                    // TaskProcess catches its own exceptions, so these waits return only once
                    // every entry has finished, without throwing for a failed build.
                    foreach (var task in tasks)
                        task.Wait();

                }
                else
                    foreach (var data in Option.Datas)
                        TaskProcess(data);

                if (!Option.DebugMode)
                {
                    OS.TryRemoveDir("spec");
                    OS.TryRemoveDir("build");
                }
                // Each file keeps its relative path from main into compiled. File.Copy throws if
                // the target exists or its folder is absent, which ends in the outer catch.
                foreach (var path in Option.CopyFiles)
                    File.Copy(Path.Combine("main", path), Path.Combine("compiled", path));
                Log.Write($"main.Success, time({TICK.D_Second() - tick})", LogLevel.Debug);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        private static void InitDir()
        {
            OS.TryMakeDir("main");
            OS.TryMakeDir("icon");
            OS.TryMakeDir("spec");
            // Removing compiled gives each run empty output, so the later copies do not meet old
            // files.
            OS.TryRemoveDir("compiled");
        }
        private static void InstallPackages(List<string> packages, string path)
        {
            foreach (var package in packages)
                InstallPackage(package, path);
        }
        private static void InstallPackage(string package, string path)
        {
            // Only a site-packages folder named exactly as the given string counts as installed;
            // anything else is passed to pip.
            if (Directory.Exists(Path.Combine(path, "Lib\\site-packages", package)))
                return;//已经安装该包了
            try
            {
                using var process = OSSystem(Path.Combine(path,"Scripts\\pip.exe"), "install " + package);
                process.Start();
                process.WaitForExit();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        private static async Task ATaskProcess(Config.Data data)
        {
            await Task.Run(() => { TaskProcess(data); });
        }
        private static void TaskProcess(Config.Data data)
        {
            try
            {
                double tick = TICK.D_Second();
                // With ToolPath "" and the default PythonDir, this path is just "python", relative
                // to the working directory.
                var path = Path.Combine(Option.ToolPath, data.PythonDir);
                InstallPackage("pyinstaller", path);
                InstallPackages(Option.SitePackagesInstalls, path);
                using var process = OSSystem(Path.Combine(path,"Scripts\\pyinstaller.exe"), data.GetArgument());
                process.Start();
                process.WaitForExit();
                // A non-zero exit becomes an exception, so it is printed below and the success log
                // is skipped.
                if (process.ExitCode != 0)
                    throw new Exception($"pyinstaller exited with code {process.ExitCode}");
                Log.Write($"Task Success, time: {TICK.D_Second() - tick}", LogLevel.Debug);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }

        private static bool TryGetOption()
        {
            JObject obj = null;
            if (!File.Exists("options.json"))
            {
                File.WriteAllText("options.json", DEFAULT, System.Text.Encoding.UTF8);
                Option = default;
                return false;
            }
            else
                obj = JObject.Parse(File.ReadAllText("options.json", System.Text.Encoding.UTF8));
            Option = new Config(obj);
            // Config is built before this check, so an outdated file is still parsed. It is then
            // kept as options_old.json and replaced with the template.
            if (Option.Version != VERSION)
            {
                File.Copy("options.json", "options_old.json", true);
                File.WriteAllText("options.json", DEFAULT);
                Option = default;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns an unstarted process that runs the executable directly in the current console;
        /// callers start it, wait on it and dispose it.
        /// </summary>
        private static Process OSSystem(string fileName,string arguments)
        {
            var process = new Process();
            process.StartInfo = new ProcessStartInfo();
            process.StartInfo.FileName = fileName;
            process.StartInfo.Arguments = arguments;
            process.StartInfo.CreateNoWindow = false;
            process.StartInfo.UseShellExecute = false;
            return process;
        }
    }
}
