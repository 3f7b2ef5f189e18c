// Stand-in for the simulator kernel, the simulation engine that this application runs, which is
// not rebuilt here. It keeps the remote access setting in a small file and logs its start and
// stop; it simulates nothing.
using System;
using System.IO;
using torneTec.Veos.Libraries.VeosCore.Logging;

namespace torneTec.Veos.Components
{
    public class SimulatorKernel : ISimulatorKernel
    {
        private static readonly string SettingsPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            "torneTec",
            "VEOS",
            "SimulatorKernel.settings");

        private bool remoteAccessEnabled;

        /// <summary>
        /// Setting it stores the value in the settings file, where the next start reads it.
        /// </summary>
        public bool RemoteAccessEnabled
        {
            get => remoteAccessEnabled;
            set
            {
                remoteAccessEnabled = value;
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
                File.WriteAllText(SettingsPath, value.ToString());
            }
        }

        public void MinimalStartup()
        {
            remoteAccessEnabled = File.Exists(SettingsPath) && bool.Parse(File.ReadAllText(SettingsPath));
        }

        public void Startup()
        {
            MinimalStartup();
            LogFile.Default.Trace($"Simulator kernel started, remote access {(remoteAccessEnabled ? "on" : "off")}.");
        }

        public void Shutdown()
        {
            LogFile.Default.Trace("Simulator kernel stopped.");
        }
    }
}
