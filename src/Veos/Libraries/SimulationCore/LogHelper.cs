/*
 * Writes an exception to the simulator's log as an error line, after a description of what was
 * being done.
 */
using System;
using torneTec.Veos.Libraries.VeosCore.Logging;

namespace torneTec.Veos.Libraries.SimulationCore
{
    public static class LogHelper
    {
        public static void Log(Exception exception, string description)
        {
            LogFile.Default.Error($"Error {description}: {exception}");
        }
    }
}
