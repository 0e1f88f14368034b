namespace DSARestService.ClientModels
{
    using System.Collections.Generic;
    using DSACustomDetection.Models;
    using Intel.DSA.CommonCore.Models;

    /// <summary>
    /// Represents the UI visible message output.
    /// This can be any type of message, but generally called out as
    /// something the user should pay attention to from an informational
    /// perspective.
    /// </summary>
    public class UiMessage
    {
        /// <summary>
        /// Creates an empty instance, for the deserializer.
        /// </summary>
        public UiMessage()
        {
        }

        /// <summary>
        /// Creates an instance of the UiMessage class.
        /// </summary>
        /// <param name="message">The message details.</param>
        public UiMessage(Message message)
        {
            // The encoded title and description are passed through unchanged, so the UI is
            // responsible for decoding them.
            this.Id = message.Id;
            this.Category = message.Category;
            this.Type = message.Type;
            this.Title = message.EncodedTitle;
            this.AppliesToType = message.AppliesToType;
            // The id list is shared by reference with the source message rather than copied.
            this.AppliesToIds = message.AppliesToIds;
            this.Description = message.EncodedDescription;
            this.ButtonText = message.ButtonText;
            this.ButtonLink = message.ButtonLink;
            this.IsHidden = message.IsHidden;
            this.HiddenDuration = message.HiddenDuration;
            this.HiddenUntil = message.HiddenUntil;
            this.CanBeHidden = message.CanBeHidden;
        }

        /// <summary>
        /// Gets the id of the message.
        /// </summary>
        public MessageIds Id { get; set; }

        /// <summary>
        /// Gets the category of the message.
        /// </summary>
        public MessageCategories Category { get; set; }

        /// <summary>
        /// Gets the type of the message.
        /// </summary>
        public MessageTypes Type { get; set; }

        /// <summary>
        /// Gets the title of the message.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets the applies to the message.
        /// </summary>
        public MessageMappingTypes AppliesToType { get; set; }

        /// <summary>
        /// Gets the message to Applies to specific driver or general mesage.
        /// </summary>
        public List<string> AppliesToIds { get; set; }

        /// <summary>
        /// Gets the description of the message.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets the button text of the message.
        /// </summary>
        public string ButtonText { get; set; }

        /// <summary>
        /// Gets the button link of the message.
        /// </summary>
        public string ButtonLink { get; set; }

        /// <summary>
        /// Gets the message is hidden or not.
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Gets the hidden duration of the message.
        /// </summary>
        public string HiddenDuration { get; set; }

        /// <summary>
        /// Gets the time until which the message is hidden.
        /// </summary>
        public string HiddenUntil { get; set; }

        /// <summary>
        /// Gets the message is allow to hide or not.
        /// </summary>
        public bool CanBeHidden { get; set; }
    }
}
