namespace AxDcsCliCtrlLib
{
    /// <summary>
    /// Handler signature for OnNotifyInMotionDetecting.
    /// </summary>
    public delegate void _IDCSNoitificationEvents_OnNotifyInMotionDetectingEventHandler(object sender, _IDCSNoitificationEvents_OnNotifyInMotionDetectingEvent e);
}
