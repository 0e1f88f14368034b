/*
 * Install progress for one record: its id and integer status code.
 */
namespace DSARestService.ClientModels
{
    public class InstallStatus
    {
        public uint Id { get; set; }

        public int Status { get; set; }
    }
}
