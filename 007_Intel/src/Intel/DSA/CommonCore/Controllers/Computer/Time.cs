/*
 * Gives the current UTC time through a swappable function: the live clock until SetDateTime is
 * called, then the fixed instant passed to it on every read.
 */
using Intel.DSA.CommonCore.Interfaces;
using System;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    public class Time : ITime
    {
        private Func<DateTime> _currentUtcTime = () =>
        {
            return DateTime.UtcNow;
        };

        public void SetDateTime(DateTime utcNow)
        {
            this._currentUtcTime = () =>
            {
                return utcNow;
            };
        }

        public DateTime UtcNow
        {
            get
            {
                return this._currentUtcTime();
            }
        }
    }
}
