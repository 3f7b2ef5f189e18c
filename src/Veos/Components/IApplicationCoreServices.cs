/*
 * Exposes the program's ApplicationEnvironment to components through an interface.
 */
namespace torneTec.Veos.Components
{
    public interface IApplicationCoreServices
    {
        ApplicationEnvironment ApplicationEnvironment { get; }
    }
}
