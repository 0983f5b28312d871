/*
 * Declares the handler type for OnNotifyGPOutput, which receives the sender and an
 * _IDCSNoitificationEvents_OnNotifyGPOutputEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSNoitificationEvents_OnNotifyGPOutputEventHandler(object sender, _IDCSNoitificationEvents_OnNotifyGPOutputEvent e);
}
