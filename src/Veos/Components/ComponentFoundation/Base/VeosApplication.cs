/*
 * Base for a component process. Launch reads the module's identity from the subclass and takes a
 * named single-instance mutex where the subclass asks for one. It then builds a ComponentContainer
 * from the MultiPortConsumer attributes on the runtime type and calls ConnectRequiredInternal and
 * PrepareToStartImpl, in that order. The container is set before the two hooks run, so they can
 * read it. Terminate releases the mutex that Launch took.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using torneTec.Veos.Components.ComponentFoundation.Attributes;
using torneTec.Veos.Components.ComponentFoundation.Enums;
using torneTec.Veos.Libraries.VeosCore.Logging;

namespace torneTec.Veos.Components.ComponentFoundation.Base
{
    public abstract class VeosApplication
    {
        /// <summary>
        /// Holds the mutex only while this process owns it. It is null otherwise, so Terminate then
        /// has nothing to release.
        /// </summary>
        private Mutex instanceMutex;

        protected ComponentContainer Container { get; private set; }

        protected abstract bool IsSingleInstanceProcess { get; }

        protected abstract ComponentFoundationErrorHandlingBehavior ComponentContainerControlBehavior { get; }

        protected abstract void ConnectRequiredInternal();

        protected abstract void PrepareToStartImpl();

        protected abstract void GetApplicationInternals(out byte mainModule, out ushort subModule, out string moduleName);

        /// <summary>
        /// Takes the module's single-instance mutex where the component asks for one, provides the
        /// consumed ports, then connects and prepares the component.
        /// </summary>
        public void Launch()
        {
            // Called before the try, so its values are ready for the catch's messages and its own
            // exceptions leave unwrapped.
            GetApplicationInternals(out byte mainModule, out ushort subModule, out string moduleName);
            try
            {
                if (IsSingleInstanceProcess)
                {
                    // The mutex is not owned on creation. WaitOne(0) then tries to take it without
                    // blocking, and false means another holder of the same module name, such as a
                    // second copy of the program.
                    instanceMutex = new Mutex(false, "torneTec.Veos.Application." + moduleName);
                    if (!instanceMutex.WaitOne(0))
                    {
                        // Disposed and cleared before throwing, so a later Terminate does not
                        // release a mutex this process never took.
                        instanceMutex.Dispose();
                        instanceMutex = null;
                        throw new InvalidOperationException($"Another process already runs {moduleName}.");
                    }
                }

                // GetType() gives the runtime subclass, so the attributes placed on the derived
                // component decide which ports are provided.
                Container = new ComponentContainer(GetType()
                    .GetCustomAttributes<MultiPortConsumerAttribute>()
                    .Select(attribute => attribute.ConsumedInterface));
                ConnectRequiredInternal();
                PrepareToStartImpl();
            }
            catch (Exception exception) when (ComponentContainerControlBehavior == ComponentFoundationErrorHandlingBehavior.NotifyAndEncapsulate)
            {
                // The filter lets only NotifyAndEncapsulate log and wrap. Under any other value
                // the original exception leaves Launch unchanged.
                LogFile.Default.Error($"Launching {moduleName} failed: {exception}");
                throw new InvalidOperationException(
                    $"Could not launch {moduleName} (module {mainModule}.{subModule}).", exception);
            }
        }

        public void Terminate()
        {
            if (instanceMutex != null)
            {
                // ReleaseMutex succeeds only on the thread that took the mutex, so Terminate
                // belongs on the thread that called Launch.
                instanceMutex.ReleaseMutex();
                instanceMutex.Dispose();
                instanceMutex = null;
            }
        }
    }
}
