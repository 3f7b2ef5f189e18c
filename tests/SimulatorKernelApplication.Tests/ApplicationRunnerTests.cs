using System;
using System.Threading.Tasks;
using torneTec.Veos.Libraries.SimulationCore;
using Xunit;

namespace torneTec.Veos.Components.SimulatorKernelApplication.Tests
{
    public class ApplicationRunnerTests
    {
        [Fact]
        public async Task ShutdownRequestedByTheKernel_EndsRun()
        {
            using var runner = new ApplicationRunner();
            Task run = Task.Run(() => runner.Run(null));

            KernelDataForwarder.Instance.RequestSimulatorShutdown();

            await run.WaitAsync(TimeSpan.FromSeconds(30));
        }
    }
}
