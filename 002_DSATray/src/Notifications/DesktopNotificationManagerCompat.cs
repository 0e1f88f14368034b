using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Windows.UI.Notifications;

namespace DSATray.Notifications
{
    /// <summary>
    /// Lets a desktop program use toast notifications: the app id and the COM server that
    /// Windows starts when a toast is clicked are registered for the current user, and the
    /// activator class is offered to COM while the program runs.
    /// </summary>
    public static class DesktopNotificationManagerCompat
    {
        private static string _aumid;

        public static void RegisterAumidAndComServer<T>(string aumid) where T : NotificationActivator
        {
            _aumid = aumid;
            string exePath = Process.GetCurrentProcess().MainModule.FileName;
            using (RegistryKey server = Registry.CurrentUser.CreateSubKey($@"SOFTWARE\Classes\CLSID\{{{typeof(T).GUID}}}\LocalServer32"))
            {
                server.SetValue(null, '"' + exePath + '"');
            }
        }

        public static void RegisterActivator<T>() where T : NotificationActivator
        {
            new RegistrationServices().RegisterTypeForComClients(typeof(T), RegistrationClassContext.LocalServer, RegistrationConnectionType.MultipleUse);
        }

        public static ToastNotifier CreateToastNotifier()
        {
            if (_aumid == null)
            {
                throw new InvalidOperationException("RegisterAumidAndComServer must be called first");
            }
            return ToastNotificationManager.CreateToastNotifier(_aumid);
        }
    }
}
