using System.ServiceModel;

namespace DSAServiceCore.Controllers
{
    /// <summary>
    /// Client of the tray's own endpoint, which the tray hosts at net.pipe://localhost/dsatray/tray
    /// (contract ITray, named pipe binding without security). Each call opens a channel and
    /// closes it; a tray that does not run makes the call throw.
    /// </summary>
    public class ServiceHelperClient
    {
        public const string TRAY_ADDRESS = "net.pipe://localhost/dsatray/tray";

        /// <summary>
        /// The operations of the tray's ITray contract (ITrayControl and ISettingsSupport) that
        /// the service calls, with the tray's action names.
        /// </summary>
        [ServiceContract(Name = "ITray")]
        public interface ITrayChannel
        {
            [OperationContract(Action = "http://tempuri.org/ITrayControl/Stop", ReplyAction = "http://tempuri.org/ITrayControl/StopResponse")]
            void Stop();

            [OperationContract(Action = "http://tempuri.org/ISettingsSupport/RestartLogging", ReplyAction = "http://tempuri.org/ISettingsSupport/RestartLoggingResponse")]
            void RestartLogging();
        }

        public void StopTray()
        {
            Call(tray => tray.Stop());
        }

        public void RestartTrayLogging()
        {
            Call(tray => tray.RestartLogging());
        }

        private static void Call(System.Action<ITrayChannel> operation)
        {
            var factory = new ChannelFactory<ITrayChannel>(new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), TRAY_ADDRESS);
            try
            {
                operation(factory.CreateChannel());
                factory.Close();
            }
            finally
            {
                factory.Abort();
            }
        }
    }
}
