namespace DSAServiceCore.Controllers.Computer
{
    using DSAServiceCore.Interfaces;
    using DSAServiceCore.WcfModels;
    using Intel.DSA.CommonCore.Controllers.Computer;
    using Intel.DSA.CommonCore.Interfaces;

    /// <summary>
    /// Reports the last scan that the session stored in the settings, for the tray's periodic
    /// check. The service hides no updates, so every available update is also not hidden.
    /// </summary>
    public class AutoCheckScanController
    {
        private readonly ISettingsRead _settingsRead = new SettingsReadController();

        /// <summary>
        /// The writable settings are those the scan stored its result in; they are read back
        /// through ISettingsRead.
        /// </summary>
        public AutoCheckScanController(ISettings settings)
        {
        }

        public AutoDetectDetails GetAutoDetectDetails()
        {
            string updateIds = _settingsRead.GetAvailableUpdateIds();
            return new AutoDetectDetails
            {
                AvailableUpdates = _settingsRead.GetNumberUpdatesAvailable(),
                AllUpdateIds = updateIds,
                NotHiddenUpdateIds = updateIds
            };
        }
    }
}
