/*
 * An application component that consumes the simulator kernel and core-services ports. It resolves
 * them from its container when connected, reads the product version before starting, and reports
 * fixed module identifiers. Program reaches SimulatorKernel only after Launch has connected it.
 */
using System;
using torneTec.Veos.Components.ComponentFoundation.Attributes;
using torneTec.Veos.Components.ComponentFoundation.Base;
using torneTec.Veos.Components.ComponentFoundation.Enums;

namespace torneTec.Veos.Components
{
    /// <summary>
    /// Declares the two interfaces that ConnectRequiredInternal later fetches from the container.
    /// </summary>
    [MultiPortConsumer(typeof(ISimulatorKernel))]
    [MultiPortConsumer(typeof(IApplicationCoreServices))]
    internal sealed class SimulatorKernelApplicationComponent : VeosApplication
    {
        /// <summary>
        /// Returned unchanged by GetApplicationInternals.
        /// </summary>
        private const byte MainModuleNumber = 99;
        private const ushort SubModuleNumber = 2;
        private const string ModuleName = "SimulatorKernelApplication";

        private IApplicationCoreServices applicationCoreServices;
        public ISimulatorKernel SimulatorKernel { get; private set; }
        public Version Version { get; private set; }

        protected override bool IsSingleInstanceProcess => true;

        /// <inheritdoc />
        protected override ComponentFoundationErrorHandlingBehavior ComponentContainerControlBehavior =>
            ComponentFoundationErrorHandlingBehavior.NotifyAndEncapsulate;

        /// <summary>
        /// Fails fast if either port is missing. SimulatorKernel is checked first, so
        /// applicationCoreServices is never fetched when the kernel is absent.
        /// </summary>
        protected override void ConnectRequiredInternal()
        {
            SimulatorKernel = Container.GetProvidedComponentPart<ISimulatorKernel>();
            if (SimulatorKernel == null)
            {
                throw new InvalidOperationException("Could not get the component for the following required interface: ISimulatorKernel.");
            }

            applicationCoreServices = Container.GetProvidedComponentPart<IApplicationCoreServices>();
            if (applicationCoreServices == null)
            {
                throw new InvalidOperationException("Could not get the component for the following required interface: IApplicationCoreServices.");
            }
        }

        /// <summary>
        /// Relies on applicationCoreServices having been assigned in ConnectRequiredInternal
        /// beforehand.
        /// </summary>
        protected override void PrepareToStartImpl()
        {
            Version = applicationCoreServices.ApplicationEnvironment.ProductVersion;
        }

        protected override void GetApplicationInternals(out byte mainModule, out ushort subModule, out string moduleName)
        {
            mainModule = MainModuleNumber;
            subModule = SubModuleNumber;
            moduleName = ModuleName;
        }
    }
}
