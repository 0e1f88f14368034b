namespace DSAUpdateCommunicationService
{
    using System.ServiceModel;

    /// <summary>
    /// The one contract the update service host exposes: self update and logging restart.
    /// </summary>
    [ServiceContract]
    public interface IUpdate : ISelfUpdate, ISettingsSupport
    {
    }
}
