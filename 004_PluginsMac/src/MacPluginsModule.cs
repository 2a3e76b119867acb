using Autofac;

namespace Plugins.Mac
{
    /// <summary>The macOS tracker's services.</summary>
    public class MacPluginsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MacTracker.Screenshots.MacScreenshotCapture>().As<ManicTime.Client.Tracker.Screenshots.Capture.IScreenshotCapture>().SingleInstance();
        }
    }

    /// <summary>Used instead of MacPluginsModule when "fakePlugin.enabled" is true.</summary>
    public class FakeMacPluginsModule : Module
    {
    }
}
