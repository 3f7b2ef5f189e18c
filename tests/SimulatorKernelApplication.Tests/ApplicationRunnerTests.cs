/*
 * Checks that a shutdown requested through the kernel's forwarder makes ApplicationRunner.Run
 * return.
 */
using System;
using System.Threading.Tasks;
using torneTec.Veos.Libraries.SimulationCore;
using Xunit;

namespace torneTec.Veos.Components.SimulatorKernelApplication.Tests
{
    public class ApplicationRunnerTests
    {
        [Fact]
        public void ShutdownRequestedByTheKernel_EndsRun()
        {
            using var runner = new ApplicationRunner();
            // Run goes to a pool thread so the test thread stays free to send the request.
            Task run = Task.Run(() => runner.Run(null));

            KernelDataForwarder.Instance.RequestSimulatorShutdown();

            // Wait returns false, failing the test, if Run has not ended within 30 seconds.
            Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
        }
    }
}
