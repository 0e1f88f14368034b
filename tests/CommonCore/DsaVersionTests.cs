/*
 * Tests DsaVersionController.IsUpToDate, which compares a latest version with the current one,
 * here 2.0.0.0. The result is changed by the build kind and by settings. Common.BuildKind is
 * static, so each test sets the assembly it needs. The xunit assembly counts as a release build
 * and the test assembly as a dev build.
 */
using System;
using DSAServiceCore.Controllers.SelfUpdate;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using Xunit;

namespace Tests.CommonCore
{
    public class DsaVersionTests : TestEnvironment
    {
        private static readonly Version Current = new Version(2, 0, 0, 0);

        [Fact]
        public void OnlyTheLatestVersionIsUpToDate()
        {
            // Sets the release build kind, where only an exact match with the current version
            // counts as up to date; both a newer and an older latest fail.
            Common.BuildKind.SetAssembly(typeof(Xunit.Assert).Assembly);
            var settings = new SettingsReadController();

            Assert.True(DsaVersionController.IsUpToDate(new Version(2, 0, 0, 0), Current, settings));
            Assert.False(DsaVersionController.IsUpToDate(new Version(2, 1, 0, 0), Current, settings));
            Assert.False(DsaVersionController.IsUpToDate(new Version(1, 9, 0, 0), Current, settings));
        }

        [Fact]
        public void DevBuildsNewerThanTheReleaseAreUpToDate()
        {
            Common.BuildKind.SetAssembly(typeof(DsaVersionTests).Assembly);
            // The finally restores the release build kind so the static setting does not leak into
            // other tests.
            try
            {
                Assert.True(Common.IsDevBuild());
                // In a dev build, a latest version of 1.9 that is older than the running 2.0
                // counts as up to date.
                Assert.True(DsaVersionController.IsUpToDate(new Version(1, 9, 0, 0), Current, new SettingsReadController()));
            }
            finally
            {
                Common.BuildKind.SetAssembly(typeof(Xunit.Assert).Assembly);
            }
        }

        [Fact]
        public void DisabledAutoUpdateOrAFailureCountsAsUpToDate()
        {
            Common.BuildKind.SetAssembly(typeof(Xunit.Assert).Assembly);
            // A null latest version, as from a failed query, counts as up to date.
            Assert.True(DsaVersionController.IsUpToDate(null, Current, new SettingsReadController()));

            // Disable-auto-update is read only while the data-environment flag is set, so both are
            // saved. After that, even a newer 3.0 counts as up to date.
            Settings.SaveFlagSetting(SettingsReadController.DATA_ENVIRONMENT_SETTING_NAME, true);
            Settings.SaveBoolSetting(SettingsReadController.DISABLE_AUTO_UPDATE_SETTING_NAME, true);
            Assert.True(DsaVersionController.IsUpToDate(new Version(3, 0, 0, 0), Current, new SettingsReadController()));
        }
    }
}
