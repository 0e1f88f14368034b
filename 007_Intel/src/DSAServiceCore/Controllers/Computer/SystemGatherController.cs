namespace DSAServiceCore.Controllers.Computer
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Names under which the scan records component facts, localized by the thread's UI culture.
    /// </summary>
    public static class SystemGatherController
    {
        private static readonly ResourceManager _resources = new ResourceManager("DSAServiceCore.Resources.SystemGather", typeof(SystemGatherController).Assembly);

        /// <summary>
        /// The text of a resource key, such as the driver version attribute name; null for an
        /// unknown key.
        /// </summary>
        public static string ExecuteResourcesQuery(string resourceName)
        {
            return _resources.GetString(resourceName, CultureInfo.CurrentUICulture);
        }
    }
}
