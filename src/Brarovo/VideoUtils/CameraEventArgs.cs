/*
 * Event-argument carriers for camera output: a decoded frame as a Bitmap, an error message with a
 * flag, and a raw byte segment.
 */
using System;
using System.Drawing;

namespace Brarovo.VideoUtils
{
    public class CameraEventArgs : EventArgs
    {
        private Bitmap bmp;

        public CameraEventArgs(Bitmap bmp)
        {
            this.bmp = bmp;
        }

        public Bitmap Bitmap { get { return bmp; } }
    }

    public class CameraErrorEventArgs : EventArgs
    {
        private string errorMessage;
        private bool bStop;

        public CameraErrorEventArgs(string errorMessage, bool bStop)
        {
            this.errorMessage = errorMessage;
            this.bStop = bStop;
        }

        public string ErrorMessage { get { return errorMessage; } }
        public bool BStop { get { return bStop; } }
    }

    /// <summary>
    /// The segment is data[offset, offset + length), exposed as public fields instead of
    /// properties.
    /// </summary>
    public class CameraRawEventArgs : EventArgs
    {
        public byte[] data;
        public Int32 offset;
        public Int32 length;

        public CameraRawEventArgs(byte[] data, Int32 offset, Int32 length)
        {
            this.data = data;
            this.offset = offset;
            this.length = length;
        }
    }

}
