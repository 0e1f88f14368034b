namespace Intel.DSA.CommonCore.Resources
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The shared web links of the product, localized by the UI culture (Resources.resx).
    /// </summary>
    public class Resources
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager("Intel.DSA.CommonCore.Resources.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// The culture of the lookups; null follows the thread's UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string DsaUrl => ResourceManager.GetString("DsaUrl", Culture);

        public static string DsaBetaUrl => ResourceManager.GetString("DsaBetaUrl", Culture);

        public static string FAQUrl => ResourceManager.GetString("FAQUrl", Culture);

        public static string SupportUrl => ResourceManager.GetString("SupportUrl", Culture);

        public static string IcipLink => ResourceManager.GetString("IcipLink", Culture);
    }
}
