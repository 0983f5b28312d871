using System;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Raised by a player when the clip has been played to its end.
    /// </summary>
    public delegate void VideoPlayerEndClip(object sender, EventArgs e);
}
