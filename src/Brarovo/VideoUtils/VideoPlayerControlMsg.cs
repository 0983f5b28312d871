namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Handler signature for window messages forwarded by a player's control.
    /// </summary>
    public delegate void VideoPlayerControlMsg(object sender, VideoPlayerMsg e);
}
