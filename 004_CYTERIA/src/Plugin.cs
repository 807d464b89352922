using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CYTERIA
{
    /// <summary>
    /// Specifies how a type shall be registered for plugin use.
    /// </summary>
    public class PluginAttribute : Attribute
    {
        /// <summary>
        /// With no argument, the type is registered as a singleton under every interface it
        /// implements; with an argument, it is registered only as that type.
        /// </summary>
        public PluginAttribute(Type asInterface = null)
        {
            if (asInterface == null)
            {
                this.RegisterAllInterfaces = true;
                this.RegisterAs = null;
            }
            else
            {
                this.RegisterAllInterfaces = false;
                this.RegisterAs = asInterface;
            }
        }

        public bool RegisterAllInterfaces { get; set; }

        public Type RegisterAs { get; set; }
    }

    /// <summary>
    /// Utility functions for working with .NET reflection.
    /// </summary>
    public static class ReflectionUtils
    {
        /// <summary>
        /// Registers plugins in a .NET assembly.
        /// </summary>
        public static void RegisterAssemblyPlugins(Assembly assembly, NavigationSystem.Container container)
        {
            var pluginTypes = GetTypesWithAttribute<PluginAttribute>(assembly);

            foreach (var plugin in pluginTypes)
            {
                if (plugin.Item2.RegisterAllInterfaces)
                {
                    // Registered as a singleton under every interface it implements.
                    container.Register(plugin.Item1, registerAllInterfaces: true);
                }
                else
                {
                    container.Register(plugin.Item2.RegisterAs, plugin.Item1);
                }
            }
        }

        /// <summary>
        /// Gets all the types in an assembly with some attribute.
        /// </summary>
        public static List<Tuple<Type, T>> GetTypesWithAttribute<T>(Assembly assembly)
            where T : Attribute
        {
            // GetTypes throws ReflectionTypeLoadException if any type in the assembly fails to
            // load.
            return assembly
                .GetTypes()
                .Select(t => Tuple.Create(t, t.Attribute<T>()))
                .Where(t => t.Item2 != null)
                .ToList();
        }

        /// <summary>
        /// Gets an attribute defined on a type.
        /// </summary>
        public static TAttr Attribute<TAttr>(this Type t)
            where TAttr : Attribute
        {
            // If the attribute appears more than once, only the first one is returned; null means
            // the type does not have it.
            return t
                .GetCustomAttributes()
                .OfType<TAttr>()
                .FirstOrDefault();
        }

        /// <summary>
        /// Defines whether this type does implement an interface/class type or not.
        /// </summary>
        public static bool Implements<TType>(this Type t)
        {
            var type = typeof(TType);

            if (type.IsInterface)
                return t.GetInterfaces().Contains(type);
            // The type counts as implementing itself, and a class counts as implementing any of
            // its base classes.
            return t == type || t.IsSubclassOf(type);
        }
    }
}
