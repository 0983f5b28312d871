/*
 * Declares the handler type for the AVIPath event, which receives the sender and a
 * _DWisViewerEvents_AVIPathEvent argument.
 */
namespace AxWISVIEWERLib
{
    public delegate void _DWisViewerEvents_AVIPathEventHandler(object sender, _DWisViewerEvents_AVIPathEvent e);
}
