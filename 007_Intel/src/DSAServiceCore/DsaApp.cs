using DSAServiceCore.Controllers;
using DSAServiceCore.Controllers.DsaWebClient;
using DSAServiceCore.Controllers.Network;

namespace DSAServiceCore
{
    // This is a class that should help simplify accessing different functionality by singleton instances.
    // In an ideal world they can be teased apart further.
    public static class DsaApp
    {
        public static DownloadController Download { get; private set; }

        public static DownloadCacheController DownloadCache { get; private set; }

        /// <summary>
        /// The running WebSocket listener; the service sets it at start.
        /// </summary>
        public static WebSocketHttpListener WebSocketHttpListener { get; set; }

        public static ServiceHelperClient ServiceHelper { get; } = new ServiceHelperClient();

        /// <summary>
        /// The cache is created first because DownloadController takes it. Both then share one
        /// cache for the whole process.
        /// </summary>
        static DsaApp()
        {
            DownloadCache = new DownloadCacheController();
            Download = new DownloadController(DownloadCache);
        }
    }
}
