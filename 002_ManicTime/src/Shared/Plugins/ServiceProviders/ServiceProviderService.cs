using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace Oblatix.ManicTime.Shared.Plugins.ServiceProviders
{
    [Flags]
    public enum ServiceTypes
    {
        Tracker = 1
    }

    /// <summary>Published for each plug-in assembly the loader loads.</summary>
    public class PluginAssemblyLoaded
    {
        public PluginAssemblyLoaded(Assembly assembly)
        {
            Assembly = assembly;
        }

        public Assembly Assembly { get; }
    }

    /// <summary>A plug-in folder, before it is loaded.</summary>
    public class PluginDescriptor
    {
        public PluginDescriptor(string name, string directory)
        {
            Name = name;
            Directory = directory;
        }

        public string Name { get; }

        public string Directory { get; }
    }

    /// <summary>
    /// Loads the plug-ins, one folder each under the plug-ins directory, into the default load context and builds
    /// their [Plugin] classes, which register their services in the <see cref="ServiceRegistry"/>. An assembly the
    /// host already has is not loaded again: the plug-in uses the host's. A plug-in that fails is logged and skipped.
    /// </summary>
    public class ServiceProviderService
    {
        private readonly IObserver<PluginAssemblyLoaded> _assemblyLoaded;
        private readonly ServiceRegistry _registry;
        private readonly string _pluginsDir;

        public ServiceProviderService(IObserver<PluginAssemblyLoaded> assemblyLoaded, ServiceRegistry registry, string pluginsDir)
        {
            _assemblyLoaded = assemblyLoaded;
            _registry = registry;
            _pluginsDir = pluginsDir;
        }

        /// <summary>Every plug-in here offers tracker services, so <paramref name="types"/> selects them all.</summary>
        public void LoadAndRegisterServiceProviders(Func<PluginDescriptor, bool> filter, ServiceTypes types)
        {
            if (!Directory.Exists(_pluginsDir))
                return;
            // Ordinal name order makes the load order, and so the registration order, the same
            // whatever order the file system lists the folders in.
            foreach (var directory in Directory.GetDirectories(_pluginsDir).OrderBy(d => d, StringComparer.Ordinal))
            {
                var descriptor = new PluginDescriptor(Path.GetFileName(directory), directory);
                if (!filter(descriptor))
                    continue;
                // A failing folder is logged and the loop goes on; assemblies it already loaded
                // stay loaded, as the default context can't unload.
                try
                {
                    foreach (var assembly in LoadAssemblies(directory))
                        BuildPlugins(assembly, descriptor);
                }
                catch (Exception exception)
                {
                    ApplicationLog.WriteError($"Plug-in {descriptor.Name} could not be loaded: {exception}");
                }
            }
        }

        private List<Assembly> LoadAssemblies(string directory)
        {
            // Names the host already has: the runtime's trusted assemblies (the list may be
            // absent, hence the empty fallback) plus those loaded now, compared ignoring case.
            var host = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") ?? "").Split(Path.PathSeparator)
                .Select(Path.GetFileNameWithoutExtension)
                .Concat(AssemblyLoadContext.Default.Assemblies.Select(a => a.GetName().Name))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // A plug-in file named like a host assembly is skipped, so the plug-in binds to the
            // host's copy.
            var assemblies = Directory.GetFiles(directory, "*.dll")
                .Where(path => !host.Contains(Path.GetFileNameWithoutExtension(path)))
                .Select(AssemblyLoadContext.Default.LoadFromAssemblyPath)
                .ToList();
            // Published only after every file of the folder loaded; if one throws, nothing of that
            // folder is published or built.
            foreach (var assembly in assemblies)
                _assemblyLoaded.OnNext(new PluginAssemblyLoaded(assembly));
            return assemblies;
        }

        private void BuildPlugins(Assembly assembly, PluginDescriptor descriptor)
        {
            // Only public types are seen; a non-public [Plugin] class is never built.
            foreach (var type in assembly.GetExportedTypes().Where(t => t.IsDefined(typeof(PluginAttribute))))
            {
                try
                {
                    // A plug-in class needs exactly one public constructor; otherwise Single
                    // throws and the class is logged and skipped.
                    var constructor = type.GetConstructors().Single();
                    // Each parameter may be a PluginContext or the IServiceRegistry, in any order;
                    // any other type makes the class fail.
                    constructor.Invoke(constructor.GetParameters().Select(p =>
                        p.ParameterType == typeof(PluginContext) ? new PluginContext(descriptor.Directory)
                        : p.ParameterType == typeof(IServiceRegistry) ? (object)_registry
                        : throw new InvalidOperationException($"{type} asks for {p.ParameterType}, which plug-ins are not given")).ToArray());
                    ApplicationLog.WriteInfo($"Plug-in loaded: {type.FullName}");
                }
                catch (Exception exception)
                {
                    // Invoke wraps the constructor's own exception in TargetInvocationException;
                    // the inner one is logged because it says what went wrong.
                    ApplicationLog.WriteError($"Plug-in {type.FullName} could not be built: {(exception as TargetInvocationException)?.InnerException ?? exception}");
                }
            }
        }
    }
}
