using System.ServiceModel;

namespace DSATray.TrayCommunicationService
{
    /// <summary>
    /// The one contract the tray hosts: control (stop) and settings support.
    /// </summary>
    [ServiceContract]
    public interface ITray : ITrayControl, ISettingsSupport
    {
    }
}
