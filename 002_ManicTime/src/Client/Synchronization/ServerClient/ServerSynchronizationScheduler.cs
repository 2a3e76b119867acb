using System;

namespace ManicTime.Client.Synchronization.ServerClient
{
    /// <summary>Schedules the synchronization of a server's timelines.</summary>
    public class ServerSynchronizationScheduler
    {
        public void Schedule(Guid serverId, TimeSpan delay, bool periodic, bool userInitiated)
            => throw new NotImplementedException(Issues.Server);
    }
}
