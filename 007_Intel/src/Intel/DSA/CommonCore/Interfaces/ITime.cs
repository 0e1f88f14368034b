/*
 * Declares a source for the current UTC time, read through one property.
 */
using System;

namespace Intel.DSA.CommonCore.Interfaces
{
  public interface ITime
  {
    DateTime UtcNow { get; }
  }
}
