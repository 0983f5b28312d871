/*
 * Declares the handler type for OnNotifySignal, which receives the sender and an
 * _IDCSNoitificationEvents_OnNotifySignalEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSNoitificationEvents_OnNotifySignalEventHandler(object sender, _IDCSNoitificationEvents_OnNotifySignalEvent e);
}
