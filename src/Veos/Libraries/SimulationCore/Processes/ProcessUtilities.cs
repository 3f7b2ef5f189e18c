/*
 * Builds named auto-reset events from a fixed prefix, a process name and a role suffix, so callers
 * that pass the same process name get the same event names; CurrentProcessName gives that name for
 * the running process.
 */
using System;
using System.IO;
using torneTec.Veos.Libraries.SimulationCore.Interprocess;

namespace torneTec.Veos.Libraries.SimulationCore.Processes
{
    public static class ProcessUtilities
    {
        /// <summary>
        /// The name of the current process's executable, without its path, extension or arguments.
        /// </summary>
        public static string CurrentProcessName => Path.GetFileNameWithoutExtension(Environment.ProcessPath);

        public static NamedAutoResetEvent CreateLocalProcessStopEvent(string processName)
        {
            // For example, processName "Kernel" gives the name torneTec.VEOS.Kernel.LocalStop.
            return new NamedAutoResetEvent($"torneTec.VEOS.{processName}.LocalStop");
        }

        public static NamedAutoResetEvent CreateProcessStartedEvent(string processName)
        {
            return new NamedAutoResetEvent($"torneTec.VEOS.{processName}.Started");
        }
    }
}
