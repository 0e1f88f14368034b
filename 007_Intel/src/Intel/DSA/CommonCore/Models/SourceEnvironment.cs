/*
 * Declares the environments ISettingsRead reports; Production is 0, the default, and Qa2 is 4.
 */
namespace Intel.DSA.CommonCore.Models
{
  public enum SourceEnvironment
  {
    Production,
    Qa,
    Dev,
    Staging,
    Qa2
  }
}
