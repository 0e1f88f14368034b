/*
 * Copies the native driver's resizable BAR report into out values and returns the report's Success
 * flag. Callers read isSupported and isEnabled only when that flag is true, and otherwise read
 * errorCode.
 */
namespace DSAArcDetect64.Models
{
    public class IntelGraphicsDriver
    {
        protected DSACoreInterop.IntelGraphicsDriver GraphicsDriverNative { get; set; }

        public IntelGraphicsDriver()
        {
            this.GraphicsDriverNative = new DSACoreInterop.IntelGraphicsDriver();
        }

        public bool CheckResizableBarStatus(out bool isSupported, out bool isEnabled, out int errorCode)
        {
            var rebarDetails = GraphicsDriverNative.CheckResizableBarStatus();
            isSupported = rebarDetails.IsResizableBarSupported;
            isEnabled = rebarDetails.IsResizableBarEnabled;
            errorCode = rebarDetails.ErrorCode;
            return rebarDetails.Success;
        }
    }
}
