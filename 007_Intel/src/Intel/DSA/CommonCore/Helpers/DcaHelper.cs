using System.IO;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// The data collection client of the computing improvement program, installed beside the
    /// ICIP settings under Intel\SUR.
    /// </summary>
    public static class DcaHelper
    {
        public static string DcaExecutablePath()
        {
            return Path.Combine(Common.ProgramFilesDir, "Intel", "SUR", "ICIP", "Dca.exe");
        }

        public static bool IsDcaAvailable()
        {
            return File.Exists(DcaExecutablePath());
        }
    }
}
