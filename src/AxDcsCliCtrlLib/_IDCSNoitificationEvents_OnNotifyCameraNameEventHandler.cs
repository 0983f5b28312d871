/*
 * Declares the handler type for OnNotifyCameraName, which receives the sender and an
 * _IDCSNoitificationEvents_OnNotifyCameraNameEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSNoitificationEvents_OnNotifyCameraNameEventHandler(object sender, _IDCSNoitificationEvents_OnNotifyCameraNameEvent e);
}
