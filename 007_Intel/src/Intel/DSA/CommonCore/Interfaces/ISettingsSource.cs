/*
 * Declares a typed store of settings addressed by name. Read methods return nullable values, so
 * callers must handle null, while GetFlag returns a plain bool; each Read method and GetFlag has a
 * matching Save method.
 */
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;

namespace Intel.DSA.CommonCore.Interfaces
{
  public interface ISettingsSource
  {
    int? ReadIntSetting(string settingName);
    string ReadStringSetting(string settingName);
    bool? ReadBoolSetting(string settingName);
    bool GetFlag(string settingName);
    DateTime? ReadDateTimeSetting(string settingName);

    void SaveIntSetting(string settingName, int value);
    void SaveStringSetting(string settingName, string value);
    void SaveBoolSetting(string settingName, bool value);
    void SaveDateTimeSetting(string settingName, DateTime value);
    void SaveFlagSetting(string key, bool value);
  }
}
