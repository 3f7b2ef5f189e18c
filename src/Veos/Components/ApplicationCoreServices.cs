/*
 * Gives each instance one ApplicationEnvironment, created with it and returned on every read.
 */
namespace torneTec.Veos.Components
{
    public class ApplicationCoreServices : IApplicationCoreServices
    {
        public ApplicationEnvironment ApplicationEnvironment { get; } = new ApplicationEnvironment();
    }
}
