/*
 * Declares the handler type for the RxAudioFrame event, which receives the sender and a
 * _DWisViewerEvents_RxAudioFrameEvent argument.
 */
namespace AxWISVIEWERLib
{
    public delegate void _DWisViewerEvents_RxAudioFrameEventHandler(object sender, _DWisViewerEvents_RxAudioFrameEvent e);
}
