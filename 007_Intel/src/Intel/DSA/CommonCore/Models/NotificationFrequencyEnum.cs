/*
 * Declares notification frequencies read through ISettingsRead; Never is 0, the default value.
 */
namespace Intel.DSA.CommonCore.Models
{
  public enum NotificationFrequencyEnum
  {
    Never,
    Immediate,
    Daily,
    Weekly
  }
}
