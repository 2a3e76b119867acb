using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Script
{
    public class ScriptStatusProvider: IApplicationStatusProvider
    {
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
        {
            // Processes without a script report None rather than null.
            return ScriptDocumentProvider.IsPrivate(process.Name) ? ApplicationStatus.Private : ApplicationStatus.None;
        }
    }
}
