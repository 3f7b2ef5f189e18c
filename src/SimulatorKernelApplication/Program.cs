/*
 * Entry point: Shutdown and Unknown are answered at once, before any single-instance claim is
 * made. Otherwise it takes the runner's mutex and launches the component. With no switch it
 * performs full startup and blocks in Run until stopped. With another switch it performs minimal
 * startup, applies that one action and returns. The finally block tears down the kernel and
 * component if they were launched, disposes the runner, and prints a Linux hint when startup never
 * finished. The result is 0, or -1 after an exception.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using torneTec.Veos.Components.SimulatorKernelApplication.Properties;
using torneTec.Veos.Libraries.SimulationCore;
using torneTec.Veos.Libraries.VeosCore.FileSystem;
using System.IO;
using System.Reflection;

namespace torneTec.Veos.Components.SimulatorKernelApplication
{
    internal static class Program
    {
        /// <summary>
        /// This is the main entry point of the application.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Sets invariant culture as the default for every thread created from here on.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;

            CommandLineSwitchType processFlag = CommandLineParser.ParseArguments(args);
            // Shutdown returns before an ApplicationRunner exists, so it never contends for the
            // mutex held by the running instance.
            if (processFlag != CommandLineSwitchType.Unknown)
            {
                if (processFlag == CommandLineSwitchType.Shutdown)
                {
                    ApplicationRunner.StopRunningSimulator();
                    Console.WriteLine(Resources.VeosSimulatorShutdownSignal);
                    return 0;
                }
            }
            else
            {
                Console.WriteLine(Resources.UnknownSwitch);
                return 0;
            }

            ApplicationRunner applicationRunner = null;
            SimulatorKernelApplicationComponent component = null;
            // Both flags steer the finally block: componentStarted decides whether kernel shutdown
            // and termination run, and startupCompleted decides whether the Linux hint is printed.
            bool componentStarted = false;
            bool startupCompleted = false;
            try
            {
                // Throws if another instance holds the mutex; the catch below returns -1, and
                // applicationRunner stays null, so it is not disposed.
                applicationRunner = new ApplicationRunner();
                component = new SimulatorKernelApplicationComponent();
                component.Launch();
                componentStarted = true;

                if (processFlag == CommandLineSwitchType.None)
                {
                    component.SimulatorKernel.Startup();
                    startupCompleted = true;

                    // Blocks until a stop signal arrives; teardown then happens in finally.
                    applicationRunner.Run(component);
                }
                else
                {
                    component.SimulatorKernel.MinimalStartup();
                    startupCompleted = true;

                    // For Register, the minimal startup itself is all the work; the case only
                    // prints a message.
                    switch (processFlag)
                    {
                        case CommandLineSwitchType.EnableRemote:
                            component.SimulatorKernel.RemoteAccessEnabled = true;
                            Console.WriteLine(Resources.RemoteAccessEnabledTitle);
                            break;
                        case CommandLineSwitchType.DisableRemote:
                            component.SimulatorKernel.RemoteAccessEnabled = false;
                            Console.WriteLine(Resources.RemoteAccessDisabledTitle);
                            break;
                        case CommandLineSwitchType.Register:
                            Console.WriteLine(Resources.VeosSimulatorRegistered);
                            break;
                    }
                }

                return 0;
            }
            catch (Exception exception)
            {
                CheckAndLogException(exception, "during startup of VEOS simulator");
                return -1;
            }
            finally
            {
                if (componentStarted)
                {
                    // Each step is wrapped separately, so a failure is logged without skipping the
                    // next step or the runner disposal.
                    SafeAction("shutting down component simulator kernel", () => component?.SimulatorKernel?.Shutdown());
                    SafeAction("terminating component simulator kernel", () => component?.Terminate());
                }

                applicationRunner?.Dispose();
                if (startupCompleted == false)
                {
                    // Linux Startup Error Handling
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        // CodeBase is a URI, so Uri.LocalPath turns it into a file path. The hint
                        // points to "veoskernel" in the same directory.
                        string assemblyLocation = Assembly.GetExecutingAssembly().CodeBase;
                        Uri uri = new Uri(assemblyLocation);
                        string currentExecutablePath = Path.GetDirectoryName(uri.LocalPath) ?? string.Empty;
                        string executablePath = Path.Combine(currentExecutablePath, "veoskernel");

                        Console.Error.WriteLine(
                            $"Could not start VEOS Simulator. Try to run \"sudo {executablePath} -c\"");
                    }
                }
            }
        }

        private static void SafeAction(string caption, Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex, caption);
            }
        }

        /// <summary>
        /// Recursion logs leaves first. An AggregateException is flattened and each inner exception
        /// is handled; a chained exception logs its inner one before itself. For example, A
        /// wrapping B logs B, then A.
        /// </summary>
        private static void CheckAndLogException(Exception exception, string description)
        {
            AggregateException aggregateException = exception as AggregateException;
            if (aggregateException != null)
            {
                aggregateException = aggregateException.Flatten();
                foreach (Exception innerException in aggregateException.InnerExceptions)
                {
                    CheckAndLogException(innerException, description);
                }
            }
            else
            {
                if (exception.InnerException != null)
                {
                    CheckAndLogException(exception.InnerException, description);

                    LogException(exception, description);
                }
                else
                {
                    LogException(exception, description);
                }
            }
        }

        private static void LogException(Exception exception, string description)
        {
            // When the file-system helper returns false, the exception goes to the generic logger
            // instead.
            if (FileSystemHelper.LogFilesystemAccessException(exception) == false)
            {
                LogHelper.Log(exception, description);
            }
        }
    }
}
