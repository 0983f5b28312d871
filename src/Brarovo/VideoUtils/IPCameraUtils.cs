using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using log4net;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// HTTP requests to cameras, camera stream addresses, AVI lengths and other small helpers of the drivers.
    /// </summary>
    public static class IPCameraUtils
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IPCameraUtils));
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable,
                                                     out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        /// <summary>
        /// GET with HTTP basic authentication; returns the response body. Failures (401 among them) throw WebException.
        /// </summary>
        public static string SendGet(string url, string login, string password)
        {
            var request = CreateRequest(url, login, password);
            return ReadResponse(request);
        }

        /// <summary>
        /// Form POST with HTTP basic authentication carrying the given cookies in the Cookie header whatever their path;
        /// keepAlive sets the connection's keep-alive. Returns the response body.
        /// </summary>
        public static string SendPost(string url, string postData, string login, string password, List<Cookie> cookies, bool keepAlive)
        {
            var request = CreateRequest(url, login, password);
            request.Method = "POST";
            request.KeepAlive = keepAlive;
            request.ContentType = "application/x-www-form-urlencoded";
            if (cookies != null && cookies.Count > 0)
            {
                request.Headers[HttpRequestHeader.Cookie] = string.Join("; ", cookies.Select(c => c.Name + "=" + c.Value));
            }
            var data = Encoding.ASCII.GetBytes(postData);
            request.ContentLength = data.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return ReadResponse(request);
        }

        private static HttpWebRequest CreateRequest(string url, string login, string password)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (!string.IsNullOrEmpty(login))
            {
                request.Headers[HttpRequestHeader.Authorization] =
                    "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
            }
            return request;
        }

        private static string ReadResponse(HttpWebRequest request)
        {
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        public static FileSystemWatcher CreateFileWatcher(string path, string filter, FileSystemEventHandler handler)
        {
            var watcher = new FileSystemWatcher(path, filter);
            watcher.Created += handler;
            watcher.EnableRaisingEvents = true;
            return watcher;
        }

        /// <summary>
        /// Seconds of video from the AVI main header: total frames times microseconds per frame.
        /// NaN when the file can't be read as AVI.
        /// </summary>
        public static double GetAviFileLength(string fileName)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(fileName)))
                {
                    if (ReadFourCC(reader) != "RIFF")
                    {
                        return double.NaN;
                    }
                    reader.ReadUInt32();
                    if (ReadFourCC(reader) != "AVI ")
                    {
                        return double.NaN;
                    }
                    // The 'avih' chunk opens the 'hdrl' list.
                    if (ReadFourCC(reader) != "LIST")
                    {
                        return double.NaN;
                    }
                    reader.ReadUInt32();
                    if (ReadFourCC(reader) != "hdrl" || ReadFourCC(reader) != "avih")
                    {
                        return double.NaN;
                    }
                    reader.ReadUInt32();
                    var microSecPerFrame = reader.ReadUInt32();
                    reader.ReadBytes(12); // max bytes per sec, padding granularity, flags
                    var totalFrames = reader.ReadUInt32();
                    return totalFrames * (double)microSecPerFrame / 1000000.0;
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Can't read AVI header of " + fileName, ex);
                return double.NaN;
            }
        }

        private static string ReadFourCC(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        public static long ToUnixTime(DateTime date)
        {
            return (long)(date.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        /// <summary>
        /// The live stream address of a camera: RTSP for the MPEG streams of Axis models and the DCS-2121, otherwise the
        /// maker's MJPEG CGI; a generic MJPEG camera's address is taken as the whole stream address.
        /// Credentials go into the address where a login is set.
        /// </summary>
        public static string GetCameraUrl(IPCameraSettings cfg)
        {
            var mpeg = cfg.StreamType == VideoStreamType.Mpeg4 || cfg.StreamType == VideoStreamType.H264 ||
                       cfg.StreamType == VideoStreamType.Mpeg2;
            string path;
            if (cfg.DriverName == VideoDriverType.AxisCameraDriver)
            {
                if (mpeg)
                {
                    return AxisCameraUtils.GetRtspUrl(cfg);
                }
                path = "/axis-cgi/mjpg/video.cgi";
            }
            else if (cfg.ModelName == VideoDriverType.DLink_DCS2121.ModelName)
            {
                if (mpeg)
                {
                    return DLink2121Utils.GetRtspUrl(cfg);
                }
                path = "/video/mjpg.cgi";
            }
            else if (cfg.ModelName == VideoDriverType.DLink_DCS2130.ModelName)
            {
                path = "/video/mjpg.cgi";
            }
            else if (cfg.ModelName == VideoDriverType.DLink_DCS910.ModelName ||
                     cfg.ModelName == VideoDriverType.DLink_DCS950.ModelName)
            {
                path = "/video.cgi";
            }
            else if (cfg.ModelName == VideoDriverType.TRENDNET_TV110_MJpeg.ModelName)
            {
                path = "/cgi/mjpg/mjpg.cgi";
            }
            else
            {
                path = string.Empty;
            }

            var sb = new StringBuilder("http://");
            if (!string.IsNullOrEmpty(cfg.Login))
            {
                sb.Append(cfg.Login).Append(":").Append(cfg.Password).Append("@");
            }
            sb.Append(cfg.CameraIP).Append(path);
            return sb.ToString();
        }
    }
}
