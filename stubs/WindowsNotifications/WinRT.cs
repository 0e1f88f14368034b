// STAND-IN: replaces the WinRT toast platform (Windows.Data.Xml.Dom, Windows.UI.Notifications),
// which is not available here. A notifier keeps the toasts it was asked to show; nothing is
// displayed.
using System.Collections.Generic;

namespace Windows.Data.Xml.Dom
{
    public class XmlDocument
    {
        private readonly System.Xml.XmlDocument _document = new System.Xml.XmlDocument();

        public void LoadXml(string xml)
        {
            _document.LoadXml(xml);
        }

        public string GetXml() => _document.OuterXml;
    }
}

namespace Windows.UI.Notifications
{
    using Windows.Data.Xml.Dom;

    public class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        public XmlDocument Content { get; }
    }

    public class ToastNotifier
    {
        internal ToastNotifier(string applicationId)
        {
            ApplicationId = applicationId;
        }

        public string ApplicationId { get; }

        /// <summary>
        /// Windows' ToastNotifier has no such list. Here Show only appends to it, so the toasts it
        /// was given can be read back in order.
        /// </summary>
        public List<ToastNotification> Shown { get; } = new List<ToastNotification>();

        public void Show(ToastNotification notification)
        {
            Shown.Add(notification);
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier(applicationId);
        }
    }
}
