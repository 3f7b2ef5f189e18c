using System;

namespace torneTec.Veos.Libraries.SimulationCore
{
    /// <summary>
    /// Forwards the kernel's requests to the application that runs it.
    /// </summary>
    public sealed class KernelDataForwarder
    {
        private KernelDataForwarder()
        {
        }

        public static KernelDataForwarder Instance { get; } = new KernelDataForwarder();

        public event EventHandler SimulatorShutdownRequested;

        public void RequestSimulatorShutdown()
        {
            SimulatorShutdownRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
