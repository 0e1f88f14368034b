// STAND-IN: replaces the Microsoft.Toolkit.Uwp.Notifications content builder, whose package does
// not restore for net48 here. It builds the toast XML of a title, texts and buttons.
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public interface IToastBindingGenericChild
    {
        XElement ToXml();
    }

    public interface IToastActions
    {
        XElement ToXml();
    }

    public interface IToastButton
    {
        XElement ToXml();
    }

    /// <summary>
    /// Only the text itself is kept. The toolkit's AdaptiveText also carries style, wrapping,
    /// alignment and language hints, which this stub neither has nor writes into the XML.
    /// </summary>
    public class AdaptiveText : IToastBindingGenericChild
    {
        public string Text { get; set; }

        public XElement ToXml() => new XElement("text", Text);
    }

    public class ToastBindingGeneric
    {
        public IList<IToastBindingGenericChild> Children { get; } = new List<IToastBindingGenericChild>();
    }

    public class ToastVisual
    {
        public ToastBindingGeneric BindingGeneric { get; set; }
    }

    public class ToastButton : IToastButton
    {
        private readonly string _content;
        private readonly string _arguments;

        public ToastButton(string content, string arguments)
        {
            _content = content;
            _arguments = arguments;
        }

        public XElement ToXml() => new XElement("action", new XAttribute("content", _content ?? string.Empty), new XAttribute("arguments", _arguments ?? string.Empty));
    }

    public class ToastActionsCustom : IToastActions
    {
        public IList<IToastButton> Buttons { get; } = new List<IToastButton>();

        public XElement ToXml()
        {
            var actions = new XElement("actions");
            foreach (IToastButton button in Buttons)
            {
                actions.Add(button.ToXml());
            }
            return actions;
        }
    }

    public class ToastContent
    {
        public ToastVisual Visual { get; set; }

        public IToastActions Actions { get; set; }

        /// <summary>
        /// The toast as XML: &lt;toast&gt;&lt;visual&gt;&lt;binding template="ToastGeneric"&gt;
        /// texts, then the actions.
        /// </summary>
        public string GetContent()
        {
            var binding = new XElement("binding", new XAttribute("template", "ToastGeneric"));
            foreach (IToastBindingGenericChild child in Visual?.BindingGeneric?.Children ?? new List<IToastBindingGenericChild>())
            {
                binding.Add(child.ToXml());
            }
            var toast = new XElement("toast", new XElement("visual", binding));
            if (Actions != null)
            {
                toast.Add(Actions.ToXml());
            }
            return toast.ToString(SaveOptions.DisableFormatting);
        }
    }
}
