namespace DSAArcDetect64.Models
{
	/// <summary>
	/// Form factor is inferred from the battery check alone.
	/// </summary>
	public class FormFactor
	{
        /// <summary>
        /// Assumptions:
        ///     - A system with a battery is a mobile device.
        /// </summary>
        public bool IsMobile()
        {
            var battery = new Battery();
            if (battery.DoesSystemHaveBattery())
            {
                return true;
            }

            return false;
        }
	}
}
