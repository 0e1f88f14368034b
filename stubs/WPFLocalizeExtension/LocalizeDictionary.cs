// STAND-IN: replaces the WPFLocalizeExtension package (not served here). Only the culture of the
// localization engine is kept; it also becomes the UI culture of the thread that sets it.
using System.Globalization;
using System.Threading;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        private CultureInfo _culture = CultureInfo.CurrentUICulture;

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public CultureInfo Culture
        {
            get => _culture;
            set
            {
                _culture = value;
                Thread.CurrentThread.CurrentUICulture = value;
            }
        }
    }
}
