/*
 * Converts a TrayState value into the path of the tray icon file for that state, for use as a WPF
 * binding converter. Unknown states and NoState get the plain icon. A value that cannot be unboxed
 * to TrayState, such as null or another type, throws inside the try and also gets the plain icon.
 * Conversion is one way only.
 */
using DSATray.ViewModels;
using System;
using System.Globalization;
using System.Windows.Data;

namespace DSATray
{
    public class IconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                switch ((TrayState)value)
                {
                    case TrayState.CriticalUpdatesAvailable:
                        return "/Icons/dsa-fullweb-icon-critical.ico";
                    case TrayState.UpdatesAvailable:
                        return "/Icons/dsa-fullweb-icon-updates-available.ico";
                    case TrayState.Downloading:
                        return "/Icons/dsa-fullweb-icon-downloading.ico";
                    case TrayState.Installing:
                        return "/Icons/dsa-fullweb-icon-installing.ico";
                    case TrayState.UpToDate:
                        return "/Icons/dsa-fullweb-icon-up-to-date.ico";
                    case TrayState.RestartRequired:
                        return "/Icons/dsa-fullweb-icon-restart-required.ico";
                    case TrayState.NoState:
                        return "/Icons/dsa-fullweb-icon.ico";
                    default:
                        return "/Icons/dsa-fullweb-icon.ico";
                }

            }
            catch
            {
                // The cast throws for null or a non-TrayState value, so the binding receives the
                // default icon path instead of an exception.
                return "/Icons/dsa-fullweb-icon.ico";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
