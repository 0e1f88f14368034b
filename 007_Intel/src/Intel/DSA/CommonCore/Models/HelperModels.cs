/*
 * Declares durations for hiding messages and for hiding updates, which have identical members and
 * numbers, and extra message kinds attached to updates, where None is 0, the default.
 */
namespace Intel.DSA.CommonCore.Models
{
  public enum HiddenMessageDurations
  {
    Month,
    Week,
    Forever
  }

  public enum HiddenUpdateDurations
  {
    Month,
    Week,
    Forever
  }


  public enum AdditionalUpdateMessages
  {
    None,
    Optane16,
    ToolboxEol,
    InstallToolbox,
    InstallToolboxFirmware,
    InstallImas,
    InstallImasFirmware,
    UseFut,
    ImasEol,
    InstallSolidigm,
    InstallSolidigmFirmware,
    ToolboxEolSolidigm,
    InstallToolboxSolidigm,
    InstallToolboxFirmwareSolidigm
  }
}
