/*
 * Reports a process as in private mode when its cached browser message says so, and as active
 * otherwise, including when no message is cached.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

[PublicAPI]
public class SocketStatusProvider : IApplicationStatusProvider
{
    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
        => DocumentSocketServer.IsPrivate(process.Name, process.Id)
            ? ApplicationStatus.PrivateMode
            : ApplicationStatus.Active;
}
