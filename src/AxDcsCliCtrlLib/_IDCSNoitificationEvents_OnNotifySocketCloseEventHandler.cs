/*
 * Declares the handler type for OnNotifySocketClose, which receives the sender and an
 * _IDCSNoitificationEvents_OnNotifySocketCloseEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSNoitificationEvents_OnNotifySocketCloseEventHandler(object sender, _IDCSNoitificationEvents_OnNotifySocketCloseEvent e);
}
