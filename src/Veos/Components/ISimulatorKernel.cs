namespace torneTec.Veos.Components
{
    public interface ISimulatorKernel
    {
        bool RemoteAccessEnabled { get; set; }

        void Startup();

        /// <summary>
        /// Starts only as far as needed to read and change the kernel's settings.
        /// </summary>
        void MinimalStartup();

        void Shutdown();
    }
}
