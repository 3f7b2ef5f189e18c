namespace torneTec.Veos.Components.ComponentFoundation.Enums
{
    /// <summary>
    /// NotifyAndEncapsulate logs an error of the component's start and throws it again wrapped in
    /// an exception that names the component.
    /// </summary>
    public enum ComponentFoundationErrorHandlingBehavior
    {
        NotifyAndEncapsulate
    }
}
