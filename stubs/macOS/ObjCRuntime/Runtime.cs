// Stand-in for the ObjCRuntime namespace of the macOS bindings: handles, selectors, the registry of
// [Register] types that the nib loader creates, and the mapping of the framework libraries that the code
// P/Invokes (/System/Library/Frameworks/...) to the C stand-in libmacosstub.so.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using CoreFoundation;
using Foundation;

namespace ObjCRuntime
{
    public readonly struct NativeHandle
    {
        private readonly IntPtr _handle;

        public NativeHandle(IntPtr handle) => _handle = handle;

        public static implicit operator NativeHandle(IntPtr handle) => new(handle);

        public static implicit operator IntPtr(NativeHandle handle) => handle._handle;
    }

    public class Selector
    {
        public Selector(string name) => Name = name;

        public string Name { get; }
    }

    public static class Runtime
    {
        private static readonly List<Assembly> _assemblies = new();
        private static readonly HashSet<AssemblyLoadContext> _hookedContexts = new();
        private static readonly ConcurrentDictionary<string, Type> _registeredTypes = new();

        /// <summary>Records the assembly, so that the nib loader finds its [Register] types.</summary>
        public static void RegisterAssembly(Assembly assembly)
        {
            lock (_assemblies)
            {
                if (!_assemblies.Contains(assembly))
                    _assemblies.Add(assembly);
            }
        }

        /// <summary>
        /// Finds a [Register] type by name: registered assemblies first, then the entry assembly and
        /// this one, then every loaded assembly.
        /// </summary>
        internal static Type FindRegisteredType(string name)
        {
            if (_registeredTypes.TryGetValue(name, out var found))
                return found;
            List<Assembly> assemblies;
            lock (_assemblies)
                assemblies = _assemblies.ToList();
            assemblies.Add(Assembly.GetEntryAssembly());
            assemblies.Add(typeof(Runtime).Assembly);
            assemblies.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            foreach (var assembly in assemblies.Where(a => a != null && !a.IsDynamic).Distinct())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }

                var type = types.FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == name);
                if (type != null)
                    return _registeredTypes[name] = type;
            }

            return null;
        }

        [ModuleInitializer]
        internal static void MapFrameworkLibraries()
        {
            Hook(AssemblyLoadContext.Default);
            AppDomain.CurrentDomain.AssemblyLoad += (_, e) => Hook(AssemblyLoadContext.GetLoadContext(e.LoadedAssembly));
        }

        private static void Hook(AssemblyLoadContext context)
        {
            lock (_hookedContexts)
            {
                if (context != null && _hookedContexts.Add(context))
                    context.ResolvingUnmanagedDll += ResolveFramework;
            }
        }

        private static IntPtr ResolveFramework(Assembly assembly, string name)
        {
            if (!name.StartsWith("/System/Library/Frameworks/") && name != Native.Library)
                return IntPtr.Zero;
            foreach (var folder in new[] { Path.GetDirectoryName(typeof(Runtime).Assembly.Location), AppContext.BaseDirectory })
            {
                if (!string.IsNullOrEmpty(folder) && NativeLibrary.TryLoad(Path.Combine(folder, "libmacosstub.so"), out var handle))
                    return handle;
            }

            return IntPtr.Zero;
        }
    }
}
