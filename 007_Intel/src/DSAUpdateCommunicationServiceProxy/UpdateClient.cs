using System.ServiceModel;
using DSAUpdateCommunicationService;

namespace DSAUpdateCommunicationServiceProxy
{
    /// <summary>
    /// WCF client of the update service's IUpdate contract; its endpoint comes from the
    /// program's configuration.
    /// </summary>
    public class UpdateClient : ClientBase<IUpdate>
    {
        public void RestartLogging()
        {
            Channel.RestartLogging();
        }
    }
}
