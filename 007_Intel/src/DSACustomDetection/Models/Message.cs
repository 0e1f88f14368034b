using System.Collections.Generic;
using Intel.DSA.CommonCore.Models;

namespace DSACustomDetection.Models
{
    /// <summary>
    /// A message shown with the scan results. The title and description are HTML-encoded text;
    /// the UI looks a message up by its id when they are empty.
    /// </summary>
    public class Message
    {
        public MessageIds Id { get; set; }
        public MessageCategories Category { get; set; }
        public MessageTypes Type { get; set; }
        public string EncodedTitle { get; set; }
        public string EncodedDescription { get; set; }
        public MessageMappingTypes AppliesToType { get; set; }
        public List<string> AppliesToIds { get; set; } = new List<string>();
        public string ButtonText { get; set; }
        public string ButtonLink { get; set; }
        public bool CanBeHidden { get; set; }
        public bool IsHidden { get; set; }
        public string HiddenDuration { get; set; }
        public string HiddenUntil { get; set; }
    }
}
