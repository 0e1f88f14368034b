namespace DSAServiceCore.Interfaces
{
    /// <summary>
    /// Writable settings of the service; reading goes through ISettingsRead.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Throws ArgumentException for a path that is empty or not absolute.
        /// </summary>
        void SetDsaDirectory(string directory);

        void SetDsaDirectoryFallback(bool value);

        /// <summary>
        /// -1 means no scan result yet.
        /// </summary>
        void SetNumberUpdatesAvailable(int count);

        /// <summary>
        /// The ids of the available updates, separated by ';'.
        /// </summary>
        void SetAvailableUpdateIds(string updateIds);
    }
}
