/*
 * Declares the handler type for OnNotifyMotionDetection, which receives the sender and an
 * _IDCSNoitificationEvents_OnNotifyMotionDetectionEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSNoitificationEvents_OnNotifyMotionDetectionEventHandler(object sender, _IDCSNoitificationEvents_OnNotifyMotionDetectionEvent e);
}
