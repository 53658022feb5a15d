using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs the start (host/) as a player would, with typed commands, and returns what it printed.
    /// </summary>
    public static class Play
    {
        public static string Run(params string[] commands)
        {
            var testBin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var configuration = testBin.Parent.Name;
            var root = testBin;
            while (!File.Exists(Path.Combine(root.FullName, "Game.sln")))
            {
                root = root.Parent;
            }

            var host = Path.Combine(root.FullName, "host", "bin", configuration, testBin.Name, "Host.dll");
            var start = new ProcessStartInfo("dotnet", "\"" + host + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                process.StandardInput.Write(string.Join("\n", commands) + "\n");
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(300000), "the start did not end");
                return output.Result;
            }
        }

        /// <summary>
        /// The text after the last time the command was given, up to the next command.
        /// </summary>
        public static string After(this string output, string command)
        {
            var start = output.LastIndexOf("> " + command + "\n", StringComparison.Ordinal);
            Assert.True(start >= 0, "no command " + command);
            start += command.Length + 3;
            var end = output.IndexOf("\n> ", start - 1, StringComparison.Ordinal);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start + 1);
        }

        /// <summary>
        /// The text after the command was given for the time-th time (from 1), up to the next
        /// command.
        /// </summary>
        public static string After(this string output, string command, int time)
        {
            var parts = output.Split("> " + command + "\n");
            Assert.True(parts.Length > time, "no command " + command + " the " + time + ". time");
            var end = ("\n" + parts[time]).IndexOf("\n> ", StringComparison.Ordinal);
            return end < 0 ? parts[time] : parts[time].Substring(0, end);
        }
    }
}
