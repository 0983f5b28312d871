/*
 * Declares the handler type for the LBtnDown event, which receives the sender and a
 * _DWisViewerEvents_LBtnDownEvent argument.
 */
namespace AxWISVIEWERLib
{
    public delegate void _DWisViewerEvents_LBtnDownEventHandler(object sender, _DWisViewerEvents_LBtnDownEvent e);
}
