using System;
using System.Reflection;

namespace torneTec.Veos.Components
{
    public class ApplicationEnvironment
    {
        /// <summary>
        /// The version of the program, taken from its entry assembly.
        /// </summary>
        public Version ProductVersion => Assembly.GetEntryAssembly()?.GetName().Version;
    }
}
