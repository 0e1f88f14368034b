/*
 * Supplies the web addresses that the tray menu opens, taken from the shared core resources. Each
 * getter first refreshes the thread culture from the stored settings, so localized resource
 * lookups follow the current setting. It then returns the resource. GetDsaUrl returns the beta
 * address when the build is not a production build.
 */
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using static Intel.DSA.CommonCore.Global;
using CoreResources = Intel.DSA.CommonCore.Resources.Resources;

namespace DSATray
{
    public class UrlController
    {
        public static string GetDsaUrl()
        {
            UpdateCulture();
            if (!Common.IsProdBuild())
            {
                return CoreResources.DsaBetaUrl;
            }
            return CoreResources.DsaUrl;
        }

        public static string GetFaqUrl()
        {
            UpdateCulture();
            return CoreResources.FAQUrl;
        }

        public static string GetSupportUrl()
        {
            UpdateCulture();
            return CoreResources.SupportUrl;
        }

        public static string GetIcipUrl()
        {
            UpdateCulture();
            return CoreResources.IcipLink;
        }

        private static void UpdateCulture()
        {
            ISettingsRead settingsController = new SettingsReadController();
            LanguageSetting languageSetting = settingsController.GetLanguageSetting();
            UserLanguage defaultLanguage = settingsController.GetSystemDefaultLanguage();
            // The thread culture changes only for SystemDefault; an explicit language setting
            // leaves the current thread culture as it is. The settings are read again on every
            // call.
            if (languageSetting == LanguageSetting.SystemDefault)
            {
                var userLanguage = Localization.GetUserLanguageFromLanguageSetting(languageSetting, defaultLanguage);
                Localization.SetThreadCulture(userLanguage);
            }
        }
    }
}
