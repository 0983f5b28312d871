/*
 * Wraps a Windows Forms Message as event data; the message is stored at construction and exposed
 * read-only.
 */
namespace Brarovo.VideoUtils
{
    using System;
    using System.Windows.Forms;

    public class VideoPlayerMsg : EventArgs
    {
        private readonly Message message;

        public VideoPlayerMsg(Message message)
        {
            this.message = message;
        }

        public Message Message
        {
            get { return this.message; }
        }
    }
}
