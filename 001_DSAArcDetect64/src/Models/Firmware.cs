namespace DSAArcDetect64.Models
{
    /// <summary>
    /// Thin wrapper over the native firmware queries.
    /// </summary>
    public class Firmware
    {
        protected DSACoreInterop.Firmware FirmwareInterop { get; set; }

        public Firmware()
        {
            FirmwareInterop = new DSACoreInterop.Firmware();
        }

        /// <summary>
        /// Is the system running in UEFI or legacy (BIOS) mode?
        /// </summary>
        public bool IsRunningInUefiMode() => FirmwareInterop.IsRunningInUefiMode();

        /// <summary>
        /// Used only in the verbose report.
        /// </summary>
        public uint GetPcieSlotCount() => FirmwareInterop.GetPcieSlotCount();
    }
}
