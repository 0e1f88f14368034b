/*
 * Declares localization lookups: the current culture, turning a LanguageSetting into a
 * UserLanguage given either a culture name or a default language, and a long-date pattern per
 * language.
 */
using Intel.DSA.CommonCore.Models;

namespace Intel.DSA.CommonCore.Interfaces
{
  public interface ILocalization
  {
    System.Globalization.CultureInfo GetCurrentCulture();
    UserLanguage GetUserLanguageFromLanguageSetting(LanguageSetting languageSetting, string currentCultureName);
    UserLanguage GetUserLanguageFromLanguageSetting(LanguageSetting languageSetting, UserLanguage systemDefaultLanguage);
    string CleanLongDatePattern(UserLanguage userLanguage);
  }
}
