/*
 * Declares registry access: opening a hive's base key or a subkey, read-only and not forced to the
 * 32-bit view by default, and reading string values.
 */
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Interfaces
{
  public interface IRegistry
  {
    RegistryKey GetRegistryKey(RegistryHive hive, string key, bool force32Bit = false, bool writeAccess = false);
    string GetStringValue(RegistryKey key, string valueName);
    RegistryKey OpenBaseKey(RegistryHive hive);
  }
}
