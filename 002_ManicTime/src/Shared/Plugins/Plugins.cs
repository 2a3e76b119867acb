using System;

namespace Oblatix.ManicTime.Shared.Plugins
{
    /// <summary>Marks the class of a plug-in assembly that the plug-in loader builds.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }

    /// <summary>Where a plug-in registers the services it offers the host.</summary>
    public interface IServiceRegistry
    {
        void RegisterInstance<T>(T instance);
    }

    public class PluginContext
    {
        public PluginContext(string assemblyDir)
        {
            AssemblyDir = assemblyDir;
        }

        /// <summary>The plug-in's folder.</summary>
        public string AssemblyDir { get; }
    }
}
