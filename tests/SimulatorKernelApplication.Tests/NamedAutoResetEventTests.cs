/*
 * Checks the named event across two handles in one process. A Set through one handle wakes a wait
 * on the other, and a Set made while its handle is the only one open is lost once that handle is
 * disposed.
 */
using System;
using System.Threading.Tasks;
using torneTec.Veos.Libraries.SimulationCore.Interprocess;
using Xunit;

namespace torneTec.Veos.Components.SimulatorKernelApplication.Tests
{
    public class NamedAutoResetEventTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own event name.
        /// </summary>
        private readonly string name = "torneTec.Tests." + Guid.NewGuid().ToString("N");

        [Fact]
        public async Task SetThroughASecondHandle_WakesTheWaiter()
        {
            using var waitingEvent = new NamedAutoResetEvent(name);
            Task waiter = Task.Run(waitingEvent.WaitOne);

            using (var settingEvent = new NamedAutoResetEvent(name))
            {
                settingEvent.Set();
            }

            await waiter.WaitAsync(Timeout);
        }

        [Fact]
        public async Task SetWhileNoOtherHandleIsOpen_IsGoneOnceThatHandleIsDisposed()
        {
            using (var lonelyEvent = new NamedAutoResetEvent(name))
            {
                lonelyEvent.Set();
            }

            using var nextEvent = new NamedAutoResetEvent(name);
            Task waiter = Task.Run(nextEvent.WaitOne);
            // No wake within 500 ms shows that the earlier Set did not carry over to the new
            // handle.
            await Assert.ThrowsAsync<TimeoutException>(() => waiter.WaitAsync(TimeSpan.FromMilliseconds(500)));

            nextEvent.Set();
            await waiter.WaitAsync(Timeout);
        }
    }
}
