/*
 * Declares the handler type for OnNotifyGPInput, which receives the sender and an
 * _IDCSNoitificationEvents_OnNotifyGPInputEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSNoitificationEvents_OnNotifyGPInputEventHandler(object sender, _IDCSNoitificationEvents_OnNotifyGPInputEvent e);
}
