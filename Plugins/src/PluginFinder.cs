using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace SimHub.Plugins
{
    /// <summary>
    /// Finds plugin types (and other implementations, such as game discoveries) in the loaded
    /// assemblies and in the program folder's assemblies that reference the contract's assembly.
    /// </summary>
    public static class PluginFinder
    {
        /// <summary>
        /// The plugins a user can enable or disable: every plugin but the core ones, which the
        /// plugin manager always loads.
        /// </summary>
        public static Task<List<Type>> GetUserPluginsAsync() => Task.Run(() => FindTypes(typeof(IPlugin)).Except(PluginManager.CorePlugins).ToList());

        public static IEnumerable<Type> GetMainMenuPlugins() => FindTypes(typeof(IMainMenu));

        public static string GetName(Type type) => type.GetCustomAttribute<PluginNameAttribute>()?.Name ?? type.Name;

        public static string GetName(IPlugin plugin) => GetName(plugin.GetType());

        public static string GetAuthor(Type type) => type.GetCustomAttribute<PluginAuthorAttribute>()?.Author;

        public static string GetDescription(Type type) => type.GetCustomAttribute<PluginDescriptionAttribute>()?.Description;

        /// <summary>
        /// Certified plugins come from an assembly signed with the same key as this one.
        /// </summary>
        public static bool IsCertified(Type type) =>
            (type.Assembly.GetName().GetPublicKeyToken() ?? new byte[0]).SequenceEqual(typeof(PluginFinder).Assembly.GetName().GetPublicKeyToken() ?? new byte[0]);

        /// <summary>
        /// Public concrete classes with a parameterless constructor that implement contract.
        /// Assemblies or types that cannot load (here, WPF types under Mono) are skipped.
        /// </summary>
        internal static IEnumerable<Type> FindTypes(Type contract)
        {
            var contractAssembly = contract.Assembly.GetName().Name;
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                try { Assembly.LoadFrom(file); }
                catch { }
            }

            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && (a.GetName().Name == contractAssembly || a.GetReferencedAssemblies().Any(r => r.Name == contractAssembly)))
                .SelectMany(GetLoadableTypes)
                .Where(t => Implements(t, contract))
                .Distinct().ToList();
        }

        static bool Implements(Type type, Type contract)
        {
            try { return type.IsClass && type.IsPublic && !type.IsAbstract && contract.IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null; }
            catch { return false; }
        }

        static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            catch { return Enumerable.Empty<Type>(); }
        }
    }
}
