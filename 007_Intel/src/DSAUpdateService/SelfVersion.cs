/*
 * Reads this assembly's version once and keeps it and its string form, which Service uses as the
 * shared version and download user agent.
 */
using System;
using System.Reflection;

namespace DSAUpdateService
{
    public class SelfVersion
    {
        private static Version _dsaUpdateServiceVersion;
        private static string _dsaUpdateServiceVersionString;

        public static string DsaUpdateServiceVersionString => _dsaUpdateServiceVersionString ?? (_dsaUpdateServiceVersionString = DsaUpdateServiceVersion.ToString());

        public static Version DsaUpdateServiceVersion => _dsaUpdateServiceVersion ?? (_dsaUpdateServiceVersion = Assembly.GetExecutingAssembly().GetName().Version);
    }
}
