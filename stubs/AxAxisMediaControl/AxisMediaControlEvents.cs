// Stands in for the event payloads and handler delegates of AxAXISMEDIACONTROLLib, the Windows
// Forms wrapper of the Axis Media Control ActiveX (AxisMediaControl.dll): only the fields
// VideoPlayerAxis and AxisCamera read.
namespace AxAXISMEDIACONTROLLib
{
    public class _IAxisMediaControlEvents_OnStatusChangeEvent
    {
        /// <summary>Status bits before and after the change; 0x02 is set while playing.</summary>
        public int theOldStatus;
        public int theNewStatus;

        public _IAxisMediaControlEvents_OnStatusChangeEvent(int theOldStatus, int theNewStatus)
        {
            this.theOldStatus = theOldStatus;
            this.theNewStatus = theNewStatus;
        }
    }

    public class _IAxisMediaControlEvents_OnErrorEvent
    {
        public string theErrorInfo;

        public _IAxisMediaControlEvents_OnErrorEvent(string theErrorInfo)
        {
            this.theErrorInfo = theErrorInfo;
        }
    }

    public delegate void _IAxisMediaControlEvents_OnStatusChangeEventHandler(object sender, _IAxisMediaControlEvents_OnStatusChangeEvent e);

    public delegate void _IAxisMediaControlEvents_OnErrorEventHandler(object sender, _IAxisMediaControlEvents_OnErrorEvent e);
}
