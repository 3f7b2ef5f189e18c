using System;
using System.IO;

namespace torneTec.Veos.Libraries.VeosCore.Logging
{
    /// <summary>
    /// Appends one line for each entry, with the time, the level and the text.
    /// </summary>
    public class LogFile
    {
        private readonly object writeLock = new object();
        private readonly string path;

        private LogFile(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The simulator's log file, VeosSimulator.log in the temp folder.
        /// </summary>
        public static LogFile Default { get; } = new LogFile(Path.Combine(Path.GetTempPath(), "VeosSimulator.log"));

        public void Trace(string text)
        {
            Write("TRACE", text);
        }

        public void Error(string text)
        {
            Write("ERROR", text);
        }

        private void Write(string level, string text)
        {
            lock (writeLock)
            {
                File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {text}{Environment.NewLine}");
            }
        }
    }
}
