/*
 * Declares the handler type for OnNotifyStorageFull, which receives the sender and an
 * _IDCSNoitificationEvents_OnNotifyStorageFullEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSNoitificationEvents_OnNotifyStorageFullEventHandler(object sender, _IDCSNoitificationEvents_OnNotifyStorageFullEvent e);
}
