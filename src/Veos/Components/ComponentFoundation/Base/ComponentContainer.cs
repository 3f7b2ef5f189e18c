using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Loader;

namespace torneTec.Veos.Components.ComponentFoundation.Base
{
    /// <summary>
    /// Provides, for each consumed interface, one instance of the concrete public class that
    /// implements it in the torneTec assemblies of the program's folder.
    /// </summary>
    public class ComponentContainer
    {
        private readonly Dictionary<Type, object> providedParts = new Dictionary<Type, object>();

        public ComponentContainer(IEnumerable<Type> consumedInterfaces)
        {
            List<Type> concreteTypes = Directory.GetFiles(AppContext.BaseDirectory, "torneTec.*.dll")
                .Select(AssemblyLoadContext.Default.LoadFromAssemblyPath)
                .SelectMany(assembly => assembly.GetExportedTypes())
                .Where(type => type.IsClass && !type.IsAbstract)
                .ToList();

            foreach (Type consumedInterface in consumedInterfaces)
            {
                Type providingType = concreteTypes.FirstOrDefault(consumedInterface.IsAssignableFrom);
                if (providingType != null)
                {
                    providedParts[consumedInterface] = Activator.CreateInstance(providingType);
                }
            }
        }

        /// <summary>
        /// Returns null where no assembly provides the interface.
        /// </summary>
        public T GetProvidedComponentPart<T>() where T : class
        {
            return providedParts.TryGetValue(typeof(T), out object part) ? (T)part : null;
        }
    }
}
