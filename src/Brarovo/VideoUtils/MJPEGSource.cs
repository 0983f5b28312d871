/*
 * Pulls JPEG frames out of an HTTP multipart stream. Start runs WorkerThread on a background
 * thread, which connects, takes the boundary from the Content-Type and hands the body to
 * ReadFrames. ReadFrames scans a growing buffer for a JPEG start marker and the next boundary, and
 * passes each frame to OnFrame, which counts it and raises the events. Stop sets stopping and
 * aborts the shared request so a blocked read fails; errors raised through RaiseError after that
 * are dropped.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using log4net;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Reads a multipart JPEG stream (multipart/x-mixed-replace) over HTTP with basic auth on its
    /// own thread. Each frame is raised raw, and decoded only when NewFrame has subscribers; a
    /// lost or refused connection ends the thread with a CameraError whose BStop is true.
    /// </summary>
    internal class MJPEGSource
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(MJPEGSource));

        /// <summary>
        /// Starting size; ReadFrames doubles it when an unfinished frame fills the buffer.
        /// </summary>
        private const int BufferSize = 512 * 1024;
        /// <summary>
        /// Serves as the connect and read timeout, and as Stop's wait for the thread.
        /// </summary>
        private const int TimeoutMs = 10000;
        private static readonly byte[] JpegStart = { 0xFF, 0xD8, 0xFF };

        private readonly Uri uri;
        private readonly string login;
        private readonly string password;
        private Thread thread;
        /// <summary>
        /// Kept in a field so that Stop, on another thread, can abort the connection.
        /// </summary>
        private HttpWebRequest request;
        private volatile bool stopping;
        private int framesReceived;

        public event CameraEventHandler NewFrame;
        public event CameraRawEventHandler NewRawFrame;
        public event CameraErrorEventHandler CameraError;

        public MJPEGSource(string url, string login, string password)
        {
            uri = new Uri(url);
            this.login = login ?? string.Empty;
            this.password = password ?? string.Empty;
        }

        /// <summary>
        /// Running total of frames, for FPSCounter.
        /// </summary>
        public int FramesReceived
        {
            get { return framesReceived; }
        }

        public bool IsRunning
        {
            get { return thread != null && thread.IsAlive; }
        }

        public void Start()
        {
            // Prevents a second reader thread on the same source.
            if (IsRunning)
            {
                return;
            }
            stopping = false;
            // Background, so a running reader does not keep the process alive.
            thread = new Thread(WorkerThread) { IsBackground = true, Name = "MJPEGSource " + uri.Authority };
            thread.Start();
        }

        /// <summary>
        /// Aborts the request so a blocked read returns, then waits for the thread; no events are
        /// raised after this returns.
        /// </summary>
        public void Stop()
        {
            stopping = true;
            var req = request;
            if (req != null)
            {
                req.Abort();
            }
            // A handler on the worker thread may call Stop; joining itself would only wait out the
            // timeout.
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join(TimeoutMs);
            }
        }

        private void WorkerThread()
        {
            WebResponse response;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(uri);
                // Timeout bounds GetResponse and ReadWriteTimeout bounds each stream read, so a
                // stalled camera ends the thread with a no-connection error after 10 s.
                request.Timeout = TimeoutMs;
                request.ReadWriteTimeout = TimeoutMs;
                // The header is sent even with an empty login, as the base64 of ":".
                request.Headers[HttpRequestHeader.Authorization] =
                    "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
                response = request.GetResponse();
            }
            catch (Exception ex)
            {
                Log.Error("Failed to connect " + uri.Authority, ex);
                RaiseError(String.Format(global::VideoUtils.Properties.Resources.MJPEGSourceFailedToConnectCamera, uri.Authority));
                return;
            }

            try
            {
                using (response)
                using (var stream = response.GetResponseStream())
                {
                    // e.g. "multipart/x-mixed-replace; boundary=--myboundary"
                    int b = response.ContentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
                    if (!response.ContentType.StartsWith("multipart", StringComparison.OrdinalIgnoreCase) || b < 0)
                    {
                        Log.Error("Unsupported content type " + response.ContentType);
                        RaiseError(global::VideoUtils.Properties.Resources.IPStreamCameraUnsupportedCodec);
                        return;
                    }
                    // The boundary is everything after "boundary=" (9 chars), with quotes and
                    // spaces trimmed: "boundary=--myboundary" gives "--myboundary".
                    ReadFrames(stream, Encoding.ASCII.GetBytes(response.ContentType.Substring(b + 9).Trim('"', ' ')));
                }
            }
            catch (Exception ex)
            {
                // After Stop, the abort itself throws here; it is not logged, and RaiseError drops
                // the event.
                if (!stopping)
                {
                    Log.Error("Stream lost " + uri.Authority, ex);
                }
                RaiseError(global::VideoUtils.Properties.Resources.IPStreamCameraNoConnectionWithCamera);
            }
        }

        /// <summary>
        /// A frame runs from the JPEG start marker to the next boundary, less the line breaks and
        /// dashes before that boundary. Consumed bytes are moved out of the buffer after each read.
        /// </summary>
        private void ReadFrames(Stream stream, byte[] boundary)
        {
            var buffer = new byte[BufferSize];
            int total = 0, pos = 0, start = -1;

            while (!stopping)
            {
                // Only reached when the bytes kept from an unfinished frame fill the buffer, for
                // example when 512 KB becomes 1 MB.
                if (total == buffer.Length)
                {
                    Array.Resize(ref buffer, buffer.Length * 2);
                }
                int read = stream.Read(buffer, total, buffer.Length - total);
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }
                total += read;

                while (true)
                {
                    if (start < 0)
                    {
                        start = ByteArrayUtils.Find(buffer, JpegStart, pos, total - pos);
                        if (start < 0)
                        {
                            // Leaves the last two bytes unscanned so a marker split across reads
                            // is still found: with total 100, the next search starts at 98.
                            pos = Math.Max(pos, total - JpegStart.Length + 1);
                            break;
                        }
                        pos = start + JpegStart.Length;
                    }
                    int end = ByteArrayUtils.Find(buffer, boundary, pos, total - pos);
                    if (end < 0)
                    {
                        pos = Math.Max(pos, total - boundary.Length + 1);
                        break;
                    }
                    int length = end - start;
                    // Strips the CRLF and dashes before the boundary. With boundary "myboundary",
                    // "...FF D9\r\n--myboundary" leaves the frame ending at FF D9.
                    while (length > 0 && (buffer[start + length - 1] == '\r' || buffer[start + length - 1] == '\n' || buffer[start + length - 1] == '-'))
                    {
                        length--;
                    }
                    OnFrame(buffer, start, length);
                    pos = end + boundary.Length;
                    start = -1;
                }

                // Compaction: with no frame open, start -1, pos 98 and total 100 keep 2 bytes,
                // leaving total 2 and pos 0. An open frame is kept from its start.
                int keep = start >= 0 ? start : pos;
                Buffer.BlockCopy(buffer, keep, buffer, 0, total - keep);
                total -= keep;
                pos -= keep;
                if (start >= 0)
                {
                    start -= keep;
                }
            }
        }

        private void OnFrame(byte[] buffer, int offset, int length)
        {
            if (stopping)
            {
                return;
            }
            Interlocked.Increment(ref framesReceived);
            // The event points into the read buffer, which the next compaction overwrites, so
            // handlers must use the bytes before returning.
            NewRawFrame?.Invoke(this, new CameraRawEventArgs(buffer, offset, length));
            if (NewFrame != null)
            {
                // Decoded only when NewFrame has subscribers; the bitmap is disposed once the
                // handler returns, so handlers must not keep it.
                using (var ms = new MemoryStream(buffer, offset, length))
                using (var bmp = new Bitmap(ms))
                {
                    NewFrame(this, new CameraEventArgs(bmp));
                }
            }
        }

        /// <summary>
        /// Errors after Stop (an aborted request) are not raised.
        /// </summary>
        private void RaiseError(string message)
        {
            if (!stopping)
            {
                CameraError?.Invoke(this, new CameraErrorEventArgs(message, true));
            }
        }
    }
}
