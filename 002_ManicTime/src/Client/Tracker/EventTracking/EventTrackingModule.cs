using Autofac;

namespace ManicTime.Client.Tracker.EventTracking
{
    /// <summary>The services of event tracking; the app registers this assembly's modules through it.</summary>
    public class EventTrackingModule : Module
    {
    }
}
