/*
 * Declares the handler type for OnNotifySpeaker, which receives the sender and an
 * _IDCSNoitificationEvents_OnNotifySpeakerEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSNoitificationEvents_OnNotifySpeakerEventHandler(object sender, _IDCSNoitificationEvents_OnNotifySpeakerEvent e);
}
