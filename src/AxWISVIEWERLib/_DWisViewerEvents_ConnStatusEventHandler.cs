/*
 * Declares the handler type for the ConnStatus event, which receives the sender and a
 * _DWisViewerEvents_ConnStatusEvent argument.
 */
namespace AxWISVIEWERLib
{
    public delegate void _DWisViewerEvents_ConnStatusEventHandler(object sender, _DWisViewerEvents_ConnStatusEvent e);
}
