using System;

namespace torneTec.Veos.Components.ComponentFoundation.Attributes
{
    /// <summary>
    /// Names an interface that the component consumes; the component container provides an
    /// implementation of it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MultiPortConsumerAttribute : Attribute
    {
        public MultiPortConsumerAttribute(Type consumedInterface)
        {
            ConsumedInterface = consumedInterface;
        }

        public Type ConsumedInterface { get; }
    }
}
