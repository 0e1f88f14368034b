/*
 * Carries one settable version string, which is not parsed here.
 */
namespace DSAServiceCore.Models
{
    public class ClientVersion
    {
        public string LatestClientVersion { get; set; }
    }
}
