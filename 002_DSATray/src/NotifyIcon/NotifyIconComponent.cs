using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;

namespace NotifyIcon.Wpf
{
    /// <summary>
    /// A tray icon declared in XAML: a WPF element (for its data context and bindings) over a
    /// Windows Forms NotifyIcon. IconSource is the pack path of the icon; a right click opens
    /// the element's ContextMenu with the same data context.
    /// </summary>
    public class NotifyIconComponent : FrameworkElement, IDisposable
    {
        /// <summary>
        /// NotifyIcon.Text holds at most 63 characters.
        /// </summary>
        private const int MAX_TOOLTIP_LENGTH = 63;

        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
            nameof(IconSource), typeof(string), typeof(NotifyIconComponent), new PropertyMetadata(null, OnIconSourceChanged));

        private readonly System.Windows.Forms.NotifyIcon _notifyIcon = new System.Windows.Forms.NotifyIcon();
        private Exception _lastException;

        public NotifyIconComponent()
        {
            _notifyIcon.MouseUp += OnMouseUp;
        }

        public string IconSource
        {
            get => (string)GetValue(IconSourceProperty);
            set => SetValue(IconSourceProperty, value);
        }

        public new string ToolTip
        {
            get => _notifyIcon.Text;
            set => _notifyIcon.Text = value == null || value.Length <= MAX_TOOLTIP_LENGTH ? value : value.Substring(0, MAX_TOOLTIP_LENGTH);
        }

        /// <summary>
        /// Shows the icon in the notification area; false, with the reason kept for
        /// GetLastException, when the shell does not take it yet.
        /// </summary>
        public bool ShowIcon()
        {
            try
            {
                _notifyIcon.Visible = true;
                return true;
            }
            catch (Exception ex)
            {
                _lastException = ex;
                return false;
            }
        }

        public Exception GetLastException()
        {
            return _lastException;
        }

        public void Dispose()
        {
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }

        private static void OnIconSourceChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            var component = (NotifyIconComponent)element;
            try
            {
                var resource = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,," + (string)e.NewValue));
                using (resource.Stream)
                {
                    component._notifyIcon.Icon = new Icon(resource.Stream);
                }
            }
            catch (Exception ex)
            {
                component._lastException = ex;
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && ContextMenu != null)
            {
                ContextMenu.DataContext = DataContext;
                ContextMenu.IsOpen = true;
            }
        }
    }
}
