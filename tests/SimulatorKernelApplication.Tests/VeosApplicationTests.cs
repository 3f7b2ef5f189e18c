/*
 * Checks that under NotifyAndEncapsulate, Launch wraps a failure of ConnectRequiredInternal in an
 * exception naming the module and keeps the original as its inner exception.
 */
using System;
using torneTec.Veos.Components.ComponentFoundation.Attributes;
using torneTec.Veos.Components.ComponentFoundation.Base;
using torneTec.Veos.Components.ComponentFoundation.Enums;
using Xunit;

namespace torneTec.Veos.Components.SimulatorKernelApplication.Tests
{
    public class VeosApplicationTests
    {
        [Fact]
        public void Launch_WhenNothingProvidesAConsumedPort_FailsWithAWrapperThatNamesTheModule()
        {
            var component = new UnprovidedComponent();

            var exception = Assert.Throws<InvalidOperationException>(component.Launch);

            Assert.Contains("UnprovidedComponent", exception.Message);
            // "7.3" is mainModule 7 and subModule 3 as the wrapper's message joins them.
            Assert.Contains("7.3", exception.Message);
            Assert.Equal("No IUnprovidedPort.", exception.InnerException?.Message);
        }

        public interface IUnprovidedPort
        {
        }

        /// <summary>
        /// No class implements IUnprovidedPort, so the container holds no part for it.
        /// GetProvidedComponentPart therefore returns null, and ConnectRequiredInternal throws.
        /// </summary>
        [MultiPortConsumer(typeof(IUnprovidedPort))]
        private sealed class UnprovidedComponent : VeosApplication
        {
            /// <summary>
            /// False keeps Launch from taking a mutex, so the test needs no other process out of
            /// the way.
            /// </summary>
            protected override bool IsSingleInstanceProcess => false;

            protected override ComponentFoundationErrorHandlingBehavior ComponentContainerControlBehavior =>
                ComponentFoundationErrorHandlingBehavior.NotifyAndEncapsulate;

            protected override void ConnectRequiredInternal()
            {
                if (Container.GetProvidedComponentPart<IUnprovidedPort>() == null)
                {
                    throw new InvalidOperationException("No IUnprovidedPort.");
                }
            }

            protected override void PrepareToStartImpl()
            {
            }

            protected override void GetApplicationInternals(out byte mainModule, out ushort subModule, out string moduleName)
            {
                mainModule = 7;
                subModule = 3;
                moduleName = "UnprovidedComponent";
            }
        }
    }
}
