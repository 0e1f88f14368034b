using System.Text.Json;
using System.Threading.Tasks;
using DSAServiceCore.Models;

namespace DSAServiceCore.Controllers.DsaWebClient
{
    /// <summary>
    /// Tells the web client, over the running WebSocket listener, how the folder dialog ended.
    /// </summary>
    public class WebSocketController
    {
        public Task SendOpenDialogFolderResult(WebSocketErrorCode errorCode, string message)
        {
            return DsaApp.WebSocketHttpListener.Broadcast(JsonSerializer.Serialize(new
            {
                MessageType = WebSocketMessageType.OpenDialogFolderResult,
                ErrorCode = errorCode,
                Message = message
            }));
        }

        public Task SendOpenDialogFolderResult(string selectedFolder)
        {
            return DsaApp.WebSocketHttpListener.Broadcast(JsonSerializer.Serialize(new
            {
                MessageType = WebSocketMessageType.OpenDialogFolderResult,
                Folder = selectedFolder
            }));
        }
    }
}
