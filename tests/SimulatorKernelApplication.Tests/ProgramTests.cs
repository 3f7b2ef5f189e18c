/*
 * Starts the built program as child processes and checks their exit codes, printed texts and log
 * lines. One copy runs until a second process sends -shutdown, and a copy started meanwhile is
 * refused. The remote access switches change what the next start logs. Test parallelization is off
 * for the assembly, because processes from different tests would refuse one another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using torneTec.Veos.Components.SimulatorKernelApplication.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torneTec.Veos.Components.SimulatorKernelApplication.Tests
{
    /// <summary>
    /// Runs the program through its apphost, with its own temp folder (where the log lies) and its
    /// own local application data (where the kernel keeps its setting).
    /// </summary>
    public sealed class ProgramTests : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Serves as both temp and data folder for every process this test starts. Each test
        /// instance gets its own.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("veos-tests").FullName;
        private readonly List<Process> processes = new List<Process>();

        [Fact]
        public void StartWithoutSwitch_RunsUntilShutdown_AndRefusesASecondCopy()
        {
            Process simulator = Start();
            WaitForLog("Simulator is running...");

            (int exitCode, _, string error) = Run();
            // A -1 exit code reads as 255 where exit codes run from 0 to 255. Casting to sbyte
            // turns 255 back into -1.
            Assert.Equal(-1, (sbyte)exitCode);
            Assert.Contains("Could not start VEOS Simulator.", error);

            AssertPrints(Resources.VeosSimulatorShutdownSignal, "-shutdown");
            Assert.True(simulator.WaitForExit(Timeout));
            Assert.Equal(0, simulator.ExitCode);
        }

        [Fact]
        public void Switches_PrintTheirTexts_AndTheRemoteSettingReachesTheNextStart()
        {
            AssertPrints(Resources.VeosSimulatorRegistered, "-register");
            AssertPrints(Resources.UnknownSwitch, "-start");

            AssertNextStartLogs("-enableremote", Resources.RemoteAccessEnabledTitle, "remote access on");
            AssertNextStartLogs("-disableremote", Resources.RemoteAccessDisabledTitle, "remote access off");
        }

        public void Dispose()
        {
            foreach (Process process in processes)
            {
                // A copy left running by a failed assertion would keep refusing later starts, so
                // it is killed before its folder is deleted.
                if (!process.HasExited)
                {
                    process.Kill();
                }

                process.Dispose();
            }

            Directory.Delete(folder, true);
        }

        private void AssertNextStartLogs(string remoteSwitch, string title, string kernelStart)
        {
            AssertPrints(title, remoteSwitch);

            Process simulator = Start();
            WaitForLog("Simulator kernel started, " + kernelStart);
            Run("-shutdown");
            Assert.True(simulator.WaitForExit(Timeout));
        }

        private void AssertPrints(string expected, params string[] args)
        {
            (int exitCode, string output, _) = Run(args);
            Assert.Equal((0, expected), (exitCode, output));
        }

        private Process Start(params string[] args)
        {
            // The apphost name without an extension, as it is built on Linux and macOS.
            var startInfo = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "SimulatorKernelApplication"))
            {
                RedirectStandardOutput = true, RedirectStandardError = true
            };
            foreach (string arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }

            // On Unix, .NET takes the temp folder from TMPDIR and local application data from
            // XDG_DATA_HOME.
            startInfo.Environment["TMPDIR"] = folder;
            startInfo.Environment["XDG_DATA_HOME"] = folder;
            Process process = Process.Start(startInfo);
            processes.Add(process);
            return process;
        }

        private (int ExitCode, string Output, string Error) Run(params string[] args)
        {
            Process process = Start(args);
            Assert.True(process.WaitForExit(Timeout));
            // Output is trimmed so a trailing newline does not upset the exact comparison in
            // AssertPrints. The error text is only searched.
            return (process.ExitCode, process.StandardOutput.ReadToEnd().Trim(), process.StandardError.ReadToEnd());
        }

        private void WaitForLog(string text)
        {
            string logPath = Path.Combine(folder, "VeosSimulator.log");
            var stopwatch = Stopwatch.StartNew();
            // The running simulator gives no exit to wait on, so the log is polled every 50 ms
            // until the text appears or the timeout fails the test.
            while (!(File.Exists(logPath) && File.ReadAllText(logPath).Contains(text)))
            {
                Assert.True(stopwatch.Elapsed < Timeout, $"The log never showed \"{text}\".");
                Thread.Sleep(50);
            }
        }
    }
}
