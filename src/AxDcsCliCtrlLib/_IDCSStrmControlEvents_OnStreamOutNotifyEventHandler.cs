/*
 * Declares the handler type for OnStreamOutNotify, which receives the sender and an
 * _IDCSStrmControlEvents_OnStreamOutNotifyEvent argument.
 */
namespace AxDcsCliCtrlLib
{
    public delegate void _IDCSStrmControlEvents_OnStreamOutNotifyEventHandler(object sender, _IDCSStrmControlEvents_OnStreamOutNotifyEvent e);
}
