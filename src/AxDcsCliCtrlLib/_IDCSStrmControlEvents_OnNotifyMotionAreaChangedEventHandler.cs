/*
 * Declares the handler type for OnNotifyMotionAreaChanged, which receives the sender and an
 * _IDCSStrmControlEvents_OnNotifyMotionAreaChangedEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSStrmControlEvents_OnNotifyMotionAreaChangedEventHandler(object sender, _IDCSStrmControlEvents_OnNotifyMotionAreaChangedEvent e);
}
