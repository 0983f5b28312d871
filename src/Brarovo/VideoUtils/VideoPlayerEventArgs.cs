/*
 * Event data for the video player: one of four event kinds plus a message, both fixed at
 * construction, with FatalError as a shortcut test for the FatalError kind.
 */
namespace Brarovo.VideoUtils
{
    using System;

    public class VideoPlayerEventArgs : EventArgs
    {
        private readonly EvType type;
        private readonly string message;

        public enum EvType
        {
            Error,
            FatalError,
            Pause,
            ContinuePlaying
        }

        public VideoPlayerEventArgs(EvType type, string message)
        {
            this.type = type;
            this.message = message;
        }

        public bool FatalError
        {
            get { return this.type == EvType.FatalError; }
        }

        public EvType EventType
        {
            get { return this.type; }
        }

        public string Message
        {
            get { return this.message; }
        }
    }
}
