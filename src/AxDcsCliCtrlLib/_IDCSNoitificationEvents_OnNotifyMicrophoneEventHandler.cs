/*
 * Declares the handler type for OnNotifyMicrophone, which receives the sender and an
 * _IDCSNoitificationEvents_OnNotifyMicrophoneEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSNoitificationEvents_OnNotifyMicrophoneEventHandler(object sender, _IDCSNoitificationEvents_OnNotifyMicrophoneEvent e);
}
