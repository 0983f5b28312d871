// Stands in for the DirectShow Editing Services media detector (CLSID_MediaDet, qedit.dll): the
// frame of a file at a time, decoded and scaled by Debian's ffmpeg, as a BITMAPINFOHEADER
// followed by bottom-up 24-bit rows.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace Brarovo.VideoUtils.DirectShow
{
    public class MediaDet : ComClass
    {
        static MediaDet()
        {
            ComActivation.Register(() => new MediaDetImpl());
        }
    }

    internal class MediaDetImpl : IMediaDet
    {
        private const int HeaderSize = 40;
        private string fileName;

        public int put_Filename(string name)
        {
            if (MediaInfo.Probe(name) == null)
            {
                return HResult.Of(HResult.VFW_E_UNSUPPORTED_STREAM);
            }
            fileName = name;
            return HResult.S_OK;
        }

        /// <summary>
        /// With no buffer only the size is given. Rows are padded to 4 bytes as in a DIB.
        /// </summary>
        public int GetBitmapBits(double streamTime, out int bufferSize, IntPtr buffer, int width, int height)
        {
            var stride = (width * 3 + 3) & ~3;
            bufferSize = HeaderSize + stride * height;
            if (fileName == null || width <= 0 || height <= 0)
            {
                return HResult.Of(HResult.E_INVALIDARG);
            }
            if (buffer == IntPtr.Zero)
            {
                return HResult.S_OK;
            }
            var frame = Decode(streamTime, width, height);
            if (frame.Length < width * 3 * height)
            {
                return HResult.Of(HResult.E_FAIL);
            }
            var header = new[] { HeaderSize, width, height, 1 | 24 << 16, 0, stride * height, 0, 0, 0, 0 };
            Marshal.Copy(header, 0, buffer, header.Length);
            for (var row = 0; row < height; row++)
            {
                Marshal.Copy(frame, row * width * 3, buffer + HeaderSize + row * stride, width * 3);
            }
            return HResult.S_OK;
        }

        /// <summary>
        /// One frame as bottom-up BGR rows.
        /// </summary>
        private byte[] Decode(double streamTime, int width, int height)
        {
            var arguments = string.Format(CultureInfo.InvariantCulture,
                "-v error -ss {0} -i \"{1}\" -frames:v 1 -vf scale={2}:{3},vflip -pix_fmt bgr24 -f rawvideo -",
                streamTime, fileName, width, height);
            var info = new ProcessStartInfo("ffmpeg", arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(info))
            using (var frame = new MemoryStream())
            {
                process.ErrorDataReceived += (s, e) => { };
                process.BeginErrorReadLine();
                process.StandardOutput.BaseStream.CopyTo(frame);
                process.WaitForExit();
                return frame.ToArray();
            }
        }
    }
}
