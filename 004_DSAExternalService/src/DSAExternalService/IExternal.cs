/*
 * Declares the service operations as four contracts, detection, download, install and
 * self-version, which IExternal combines into one. Download and install follow one pattern: start
 * with a list of record ids, read progress, cancel by record.
 */
using System.Collections.Generic;
using System.ServiceModel;
using DSARestService.ClientModels;
using DownloadStatus = DSARestService.ClientModels.DownloadStatus;

namespace DSAExternalService
{
    /// <summary>
    /// The one contract the External host exposes: detection, downloads, installs and self
    /// version.
    /// </summary>
    [ServiceContract]
    public interface IExternal : IDetection, IDownload, IInstall, ISelfUpdate
    {
    }

    [ServiceContract]
    public interface IDetection
    {
        /// <summary>
        /// Both detection operations are implemented by the same method and return identical
        /// results.
        /// </summary>
        [OperationContract]
        DetectionResult GetProductsAndDownloads(string language, string country);

        [OperationContract]
        DetectionResult GetDownloads(string language, string country);
    }

    [ServiceContract]
    public interface IDownload
    {
        [OperationContract]
        void StartDownload(ulong sessionId, List<uint> recordIds);

        [OperationContract]
        List<DownloadStatus> DownloadProgress(ulong sessionId);

        /// <summary>
        /// recordId is nullable; the implementation hands null through to the cancel worker
        /// unchanged.
        /// </summary>
        [OperationContract]
        void CancelDownload(ulong sessionId, uint? recordId);
    }

    [ServiceContract]
    public interface IInstall
    {
        [OperationContract]
        void StartInstall(ulong sessionId, List<uint> recordIds);

        [OperationContract]
        List<InstallStatus> InstallProgress(ulong sessionId);

        [OperationContract]
        void CancelInstall(ulong sessionId, uint? recordId);
    }

    [ServiceContract]
    public interface ISelfUpdate
    {
        [OperationContract]
        IsLatestResult IsLatest();
    }
}
