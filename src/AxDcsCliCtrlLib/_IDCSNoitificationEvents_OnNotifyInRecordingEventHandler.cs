/*
 * Declares the handler type for OnNotifyInRecording, which receives the sender and an
 * _IDCSNoitificationEvents_OnNotifyInRecordingEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSNoitificationEvents_OnNotifyInRecordingEventHandler(object sender, _IDCSNoitificationEvents_OnNotifyInRecordingEvent e);
}
