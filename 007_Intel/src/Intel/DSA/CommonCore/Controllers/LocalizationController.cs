using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// Maps between culture names, the language setting and the supported user languages. A
    /// culture is matched by its full name first, then by its language alone.
    /// </summary>
    public class LocalizationController : ILocalization
    {
        private static readonly Dictionary<UserLanguage, string> _cultureNames = new Dictionary<UserLanguage, string>
        {
            { UserLanguage.Pig, "qps-ploc" },
            { UserLanguage.En, "en-US" },
            { UserLanguage.Fr, "fr-FR" },
            { UserLanguage.De, "de-DE" },
            { UserLanguage.Es, "es-ES" },
            { UserLanguage.It, "it-IT" },
            { UserLanguage.PtBr, "pt-BR" },
            { UserLanguage.Ja, "ja-JP" },
            { UserLanguage.Ru, "ru-RU" },
            { UserLanguage.Ko, "ko-KR" },
            { UserLanguage.ZhCn, "zh-CN" },
            { UserLanguage.ZhTw, "zh-TW" },
            { UserLanguage.Id, "id-ID" },
            { UserLanguage.Pl, "pl-PL" },
            { UserLanguage.Th, "th-TH" },
            { UserLanguage.Tr, "tr-TR" },
            { UserLanguage.Vi, "vi-VN" }
        };

        public CultureInfo GetCurrentCulture()
        {
            return CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// The lower-case culture name, the last path segment of the configuration data URL.
        /// </summary>
        public static string GetLanguageString(UserLanguage userLanguage)
        {
            return _cultureNames[userLanguage].ToLowerInvariant();
        }

        /// <summary>
        /// Throws ArgumentException for a culture that no supported language matches.
        /// </summary>
        public UserLanguage GetUserLanguageFromCultureName(string cultureName)
        {
            string name = (cultureName ?? string.Empty).Trim();
            foreach (var pair in _cultureNames.Where(p => string.Equals(p.Value, name, StringComparison.OrdinalIgnoreCase)))
            {
                return pair.Key;
            }

            string language = name.Split('-', '_')[0];
            if (language.Equals("zh", StringComparison.OrdinalIgnoreCase))
            {
                bool traditional = Regex.IsMatch(name, "-(TW|HK|MO|Hant)", RegexOptions.IgnoreCase);
                return traditional ? UserLanguage.ZhTw : UserLanguage.ZhCn;
            }
            foreach (var pair in _cultureNames.Where(p => p.Key != UserLanguage.Pig && p.Value.StartsWith(language + "-", StringComparison.OrdinalIgnoreCase)))
            {
                return pair.Key;
            }
            throw new ArgumentException($"{cultureName} is not a supported culture", nameof(cultureName));
        }

        /// <summary>
        /// The system's UI culture, or English when it is not supported.
        /// </summary>
        public UserLanguage GetUserLanguageFromSystemDefault()
        {
            return GetUserLanguageOrEnglish(CultureInfo.InstalledUICulture.Name);
        }

        /// <summary>
        /// A URL names the language and country apart ("fr", "fr"); English when unsupported.
        /// </summary>
        public UserLanguage GetUserLanguageFromUriPath(string language, string country)
        {
            return GetUserLanguageOrEnglish(string.IsNullOrWhiteSpace(country) ? language : language + "-" + country);
        }

        public UserLanguage GetUserLanguageFromLanguageSetting(LanguageSetting languageSetting, string currentCultureName)
        {
            return languageSetting == LanguageSetting.SystemDefault ? GetUserLanguageOrEnglish(currentCultureName) : (UserLanguage)languageSetting;
        }

        public UserLanguage GetUserLanguageFromLanguageSetting(LanguageSetting languageSetting, UserLanguage systemDefaultLanguage)
        {
            return languageSetting == LanguageSetting.SystemDefault ? systemDefaultLanguage : (UserLanguage)languageSetting;
        }

        public string GetCultureFromLanguageSetting(LanguageSetting languageSetting, UserLanguage systemDefaultLanguage)
        {
            return _cultureNames[GetUserLanguageFromLanguageSetting(languageSetting, systemDefaultLanguage)];
        }

        public void SetThreadCulture(UserLanguage userLanguage)
        {
            CultureInfo culture = CultureInfo.GetCultureInfo(_cultureNames[userLanguage]);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// The language's long date pattern without the day of the week.
        /// </summary>
        public string CleanLongDatePattern(UserLanguage userLanguage)
        {
            string pattern = CultureInfo.GetCultureInfo(_cultureNames[userLanguage]).DateTimeFormat.LongDatePattern;
            return Regex.Replace(pattern, @"d{4}[,.]?\s*", string.Empty).Trim(' ', ',');
        }

        /// <summary>
        /// The culture's language, or English when it is not supported.
        /// </summary>
        private UserLanguage GetUserLanguageOrEnglish(string cultureName)
        {
            try
            {
                return GetUserLanguageFromCultureName(cultureName);
            }
            catch (ArgumentException)
            {
                return UserLanguage.En;
            }
        }
    }
}
