/*
 * Progress of one download: its record id, total size, bytes received and status code.
 */
namespace DSARestService.ClientModels
{
    public class DownloadStatus
    {
        public uint Id { get; set; }

        public ulong Size { get; set; }

        public ulong BytesDownloaded { get; set; }

        public int Status { get; set; }
    }
}
