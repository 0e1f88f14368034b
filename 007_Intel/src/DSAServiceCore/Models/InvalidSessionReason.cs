/*
 * Lists the reasons a session can be invalid. Members take implicit values from zero in declared
 * order.
 */
namespace DSAServiceCore.Models
{
    public enum InvalidSessionReason
    {
        WrongVersion,
        OsChanged,
        UserLanguageChanged,
        SourceEnvironmentChanged,
        OverrideIntelDetectionChanged,
        InvalidSessionState
    }
}
