/*
 * Declares a WCF service contract with a single operation that performs a self-update and reports
 * a SelfUpdateResult.
 */
namespace DSAUpdateCommunicationService
{
    using System.ServiceModel;

    using DSAServiceCore.Models;

    [ServiceContract]
    public interface ISelfUpdate
    {
        [OperationContract]
        SelfUpdateResult SelfUpdate();
    }
}
