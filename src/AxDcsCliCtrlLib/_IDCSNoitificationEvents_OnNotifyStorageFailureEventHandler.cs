/*
 * Declares the handler type for OnNotifyStorageFailure, which receives the sender and an
 * _IDCSNoitificationEvents_OnNotifyStorageFailureEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSNoitificationEvents_OnNotifyStorageFailureEventHandler(object sender, _IDCSNoitificationEvents_OnNotifyStorageFailureEvent e);
}
