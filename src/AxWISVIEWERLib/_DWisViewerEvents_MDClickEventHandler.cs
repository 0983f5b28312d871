/*
 * Declares the handler type for the MDClick event, which receives the sender and a
 * _DWisViewerEvents_MDClickEvent argument.
 */
namespace AxWISVIEWERLib
{
    public delegate void _DWisViewerEvents_MDClickEventHandler(object sender, _DWisViewerEvents_MDClickEvent e);
}
