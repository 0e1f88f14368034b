/*
 * One detected component paired with its update record; External sets Id to the component's update
 * id.
 */
namespace DSAExternalService.ClientModels
{
    public class Device
    {
        public uint Id { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        public string CurrentDriverVersion { get; set; }

        public string UnmodifiedCurrentDriverVersion { get; set; }

        public AvailableUpdate UpdatedDriver { get; set; }
    }
}
