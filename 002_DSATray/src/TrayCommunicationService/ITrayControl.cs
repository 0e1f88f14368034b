using System.ServiceModel;

namespace DSATray.TrayCommunicationService
{
    /// <summary>
    /// WCF contract through which another process asks the tray app to shut down.
    /// </summary>
    [ServiceContract]
    public interface ITrayControl
    {
        /// <summary> Stop the DSATray application. </summary>
        [OperationContract]
        void Stop();
    }
}
