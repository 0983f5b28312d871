/*
 * Declares the handler type for the RxVideoFrame event, which receives the sender and a
 * _DWisViewerEvents_RxVideoFrameEvent argument.
 */
namespace AxWISVIEWERLib
{
    public delegate void _DWisViewerEvents_RxVideoFrameEventHandler(object sender, _DWisViewerEvents_RxVideoFrameEvent e);
}
