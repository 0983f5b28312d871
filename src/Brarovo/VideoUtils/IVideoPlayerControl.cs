namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Control that forwards its window messages to the player showing video in it.
    /// </summary>
    public interface IVideoPlayerControl
    {
        event VideoPlayerControlMsg MsgEvent;
    }
}
