/*
 * Reports a window as out of focus when the cached browser message for its process marks it
 * private, and as in focus when it is marked not private. It returns no status when no message or
 * flag is known, reading the static caches that the DocumentSocketServer constructor creates.
 */
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ActivityTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.WindowEventTracker;
using System;

namespace Plugins.Socket;

[ApplicationStatusProvider(ApplicationStatusPriority = ApplicationStatusPriority.AboveAverage)]
public class SocketStatusProvider : IApplicationStatusProvider
{
    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
    {
        var isPrivate = DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId);
        if (isPrivate != null)
            return isPrivate.Value
                ? ApplicationStatus.OutOfFocus
                : ApplicationStatus.InFocus;

        return null;
    }

}
