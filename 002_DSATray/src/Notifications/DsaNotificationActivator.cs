/*
 * Handles activation of a Windows toast notification through COM. The argument string is acted on
 * only if it is an absolute http or https URI, and it is then opened with Process.Start on the WPF
 * UI thread. Any other argument is ignored without logging.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using static Intel.DSA.CommonCore.Global;

namespace DSATray.Notifications
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(NotificationActivator.INotificationActivationCallback))]
    [Guid("233525E0-5434-46EF-B464-FD7E45E2E145")]
    [ComVisible(true)]
    public class DsaNotificationActivator : NotificationActivator
    {
        public override void OnActivated(string arguments, NotificationUserInput userInput, string appUserModelId)
        {
            Uri uri;
            // Both the well-formedness check and the scheme check must pass; a file path or a
            // custom scheme is rejected here.
            if (Uri.IsWellFormedUriString(arguments, UriKind.Absolute)
                && Uri.TryCreate(arguments, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp))
            {
                Logging.TraceInformation("Notification handler triggered", GetType(), "OnActivated");
                // Invoke blocks the COM callback thread until the process start and the log call
                // finish on the UI thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Process.Start(arguments);
                    Logging.TraceInformation("Started scan from notification", GetType(), "OnActivated");
                });
            }
        }
    }
}
