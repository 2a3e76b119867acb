using System;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    /// <summary>A plug-in service that tells the tracker the state of the front application.</summary>
    public interface IApplicationStatusProvider
    {
        /// <summary>Null when the provider has no opinion.</summary>
        ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle);
    }

    public enum ApplicationStatus
    {
        None,
        Active,
        Moving,
        /// <summary>Nothing of the application is recorded.</summary>
        Private,
        PrivateMode = Private
    }

    public class ActiveProcess
    {
        public ActiveProcess(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }
    }
}
