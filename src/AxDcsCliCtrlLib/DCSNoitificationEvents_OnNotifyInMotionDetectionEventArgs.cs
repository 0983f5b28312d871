namespace AxDcsCliCtrlLib
{
    /// <summary>
    /// Handler signature for OnNotifyInMotionDetecting; the name differs from its file name.
    /// </summary>
    public delegate void _IDCSNoitificationEvents_OnNotifyInMotionDetectingEventHandler(object sender, _IDCSNoitificationEvents_OnNotifyInMotionDetectingEvent e);
}
