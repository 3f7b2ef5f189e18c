using System;
using System.IO;
using torneTec.Veos.Libraries.VeosCore.Logging;

namespace torneTec.Veos.Libraries.VeosCore.FileSystem
{
    public static class FileSystemHelper
    {
        /// <summary>
        /// Logs an error in reaching the file system and returns true; returns false for any other
        /// exception, which it leaves to the caller.
        /// </summary>
        public static bool LogFilesystemAccessException(Exception exception)
        {
            if (exception is UnauthorizedAccessException || exception is IOException)
            {
                LogFile.Default.Error($"File system access failed: {exception}");
                return true;
            }

            return false;
        }
    }
}
