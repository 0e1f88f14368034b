/*
 * Wraps the native battery query and turns any exception from it into false, so a failed query
 * looks the same as having no battery.
 */
using DSACoreInterop;

namespace DSAArcDetect64.Models
{
    public class Battery
    {
        protected global::DSACoreInterop.Battery BatteryInterop { get; set; }

        public Battery()
        {
            this.BatteryInterop = new global::DSACoreInterop.Battery();
        }

        public bool DoesSystemHaveBattery()
        {
            try
            {
                return BatteryInterop.DoesSystemHaveBattery();
            }
            catch
            {
            }

            return false;
        }
    }
}
