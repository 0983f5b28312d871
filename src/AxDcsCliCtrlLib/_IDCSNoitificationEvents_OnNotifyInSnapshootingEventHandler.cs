/*
 * Declares the handler type for OnNotifyInSnapshooting, which receives the sender and an
 * _IDCSNoitificationEvents_OnNotifyInSnapshootingEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSNoitificationEvents_OnNotifyInSnapshootingEventHandler(object sender, _IDCSNoitificationEvents_OnNotifyInSnapshootingEvent e);
}
