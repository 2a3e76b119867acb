using Autofac;

namespace Plugins.Mac
{
    /// <summary>The macOS tracker's services.</summary>
    public class MacPluginsModule : Module
    {
    }

    /// <summary>Used instead of MacPluginsModule when "fakePlugin.enabled" is true.</summary>
    public class FakeMacPluginsModule : Module
    {
    }
}
