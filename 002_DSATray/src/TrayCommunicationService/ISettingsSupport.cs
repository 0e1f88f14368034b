/*
 * WCF contract for settings actions that the tray performs on request: folder picking, language
 * reload and logging restart.
 */
using System.ServiceModel;

namespace DSATray.TrayCommunicationService
{
    [ServiceContract]
    public interface ISettingsSupport
    {
        [OperationContract]
        void OpenFolderDialog();

        [OperationContract]
        int UpdateLanguage();

        [OperationContract]
        void RestartLogging();
    }
}
