using System;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Raised by a driver when it starts a new video file; the source is identified by its Guid.
    /// </summary>
    public delegate void NewFileEventHandler(Guid senderId, NewFileArg e);
}
