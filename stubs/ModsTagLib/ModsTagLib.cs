// Stand-in for the maker's library ModsTagLib, which no registry serves: only the members
// BuildTool calls, doing the real work (console log, monotonic clock, shell, folders).
using System;
using System.Diagnostics;
using System.IO;

namespace ModsTagLib
{
    public enum LogLevel
    {
        Debug,
        Warn
    }

    public class Log
    {
        private readonly string name;
        public Log(string name) => this.name = name;

        /// <summary>Prints the entry with its level to the console.</summary>
        public void Write(string message, LogLevel level) => Console.WriteLine($"[{level}]{name} {message}");
    }

    public class GetTick
    {
        /// <summary>Seconds from a monotonic clock.</summary>
        public double D_Second() => Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;
    }

    public static class OS
    {
        /// <summary>Runs the command line through the system shell and waits for it.</summary>
        public static void System(string commandLine)
        {
            var info = new ProcessStartInfo("/bin/sh") { UseShellExecute = false };
            info.ArgumentList.Add("-c");
            info.ArgumentList.Add(commandLine);
            using var process = Process.Start(info);
            process.WaitForExit();
        }

        public static void TryMakeDir(string path) => Directory.CreateDirectory(path);

        public static void TryRemoveDir(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }
    }
}
