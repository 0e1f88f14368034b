/*
 * Declares a WCF service contract with a single operation that restarts logging.
 */
namespace DSAUpdateCommunicationService
{
    using System.ServiceModel;

    [ServiceContract]
    public interface ISettingsSupport
    {
        [OperationContract]
        void RestartLogging();
    }
}
