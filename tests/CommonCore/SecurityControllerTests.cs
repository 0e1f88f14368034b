/*
 * Tests the static checks in SecurityController: which URIs and download URLs are accepted, and
 * the hex format each hash function returns.
 */
using System;
using System.IO;
using System.Text;
using Intel.DSA.CommonCore.Controllers.Network;
using Intel.DSA.CommonCore.Models;
using Xunit;

namespace Tests.CommonCore
{
    public class SecurityControllerTests
    {
        [Theory]
        [InlineData("https://config.intel.com/data", true)]
        [InlineData("http://config.intel.com/data", false)]
        [InlineData("https://config.intel.com.evil.example/data", false)]
        public void OnlyHttpsIntelHostsAreValid(string uri, bool valid)
        {
            // The third case shows that the host must match exactly; a host that only begins with
            // the allowed name is refused.
            Assert.Equal(valid, SecurityController.ValidateUri(new Uri(uri)));
        }

        [Theory]
        [InlineData("https://downloadmirror.intel.com/a.exe", SourceEnvironment.Production, true)]
        [InlineData("https://abc.cloudfront.net/a.exe", SourceEnvironment.Production, false)]
        [InlineData("https://abc.cloudfront.net/a.exe", SourceEnvironment.Qa, true)]
        [InlineData("https://abc.cloudfront.net.evil.example/a.exe", SourceEnvironment.Qa, false)]
        [InlineData("http://downloadmirror.intel.com/a.exe", SourceEnvironment.Production, false)]
        [InlineData("/a.exe", SourceEnvironment.Production, false)]
        public void DownloadUrlsFollowTheEnvironment(string url, SourceEnvironment environment, bool valid)
        {
            // A CloudFront host is accepted only outside Production, here Qa. Plain http and
            // relative URLs are refused in any environment.
            Assert.Equal(valid, SecurityController.VerifyDownloadUrl(url, environment));
        }

        [Fact]
        public void HashesUseTheirFormats()
        {
            byte[] abc = Encoding.ASCII.GetBytes("abc");
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, abc);

            // The expected values are the SHA-1 digest of "abc", in uppercase for the DSA hashes
            // and lowercase for the download-center hash. The telemetry hash begins with the
            // SHA-512 digest of "abc".
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", SecurityController.CalculateDsaHash(abc));
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", SecurityController.CalculateDsaFileHash(file));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", SecurityController.CalculateDownloadCenterFileHash(file));
            Assert.StartsWith("ddaf35a193617aba", SecurityController.CalculateTelemetryHash("abc"));
        }
    }
}
