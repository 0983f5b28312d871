// Stands in for the COM interop assembly DcsCliCtrlLib of the D-Link DCS-2121 client ActiveX
// control: its event source interface, implemented by AxDCSStrmControlEventMulticaster.
namespace DcsCliCtrlLib
{
    public interface _IDCSStrmControlEvents
    {
        void OnStreamOutNotify(int lResult);
        void OnNotifyMotionAreaChanged(int lResult);
    }
}
