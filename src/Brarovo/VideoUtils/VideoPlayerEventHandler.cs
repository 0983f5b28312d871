namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Handler signature for player errors and state changes.
    /// </summary>
    public delegate void VideoPlayerEventHandler(object sender, VideoPlayerEventArgs e);
}
