/*
 * Generates a 20-second 160x120 test clip with ffmpeg, serves it over RTSP with VLC on a free
 * loopback port, and records it with RtspMencoderDriver for about three seconds. Each test has its
 * own temporary directory, camera id and event queues, and the event handlers fill those queues.
 * The error test first uses a port with no server, which gives an ErrorEvent and a stopped camera.
 * It then uses a second model on port 80, where StartSaveFile returns null with one error and no
 * file.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;
using Xunit;

namespace VideoUtils.Tests
{
    /// <summary>
    /// RtspMencoderDriver against VLC serving a generated clip as an RTSP camera on 127.0.0.1.
    /// </summary>
    public class RtspMencoderTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own directory, queues
        /// and id; Dispose deletes the directory afterwards.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "rtsp-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The queues are concurrent because the driver's events may be raised on a thread other
        /// than the test's.
        /// </summary>
        private readonly ConcurrentQueue<string> files = new ConcurrentQueue<string>();
        private readonly ConcurrentQueue<ErrorArg> errors = new ConcurrentQueue<ErrorArg>();
        private readonly Guid id = Guid.NewGuid();

        public RtspMencoderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void RecordsRtspStreamIntoAvi()
        {
            var clip = Path.Combine(dir, "clip.mp4");
            // The clip is H.264 with a keyframe every 25 frames, which is one per second at 25
            // fps. It lasts 20 s, longer than the recording.
            TestUi.RunTool("ffmpeg", "-y -loglevel error -f lavfi -i testsrc=duration=20:size=160x120:rate=25 -c:v libx264 -preset ultrafast -pix_fmt yuv420p -g 25 \"" + clip + "\"");
            var port = FreePort();
            // VLC refuses to run as root: as root it is started as nobody.
            var root = Environment.UserName == "root";
            // The doubled braces are string.Format escapes that produce literal braces in the sout
            // chain.
            var vlcArgs = string.Format("-q --no-audio \"{0}\" --sout \"#rtp{{sdp=rtsp://127.0.0.1:{1}/play1.sdp}}\"", clip, port);
            var info = new ProcessStartInfo(root ? "setpriv" : "cvlc", root ? "--reuid=nobody --regid=nogroup --clear-groups cvlc " + vlcArgs : vlcArgs)
            {
                UseShellExecute = false
            };
            info.EnvironmentVariables["HOME"] = dir;
            using (var server = Process.Start(info))
            {
                try
                {
                    // The server counts as started once a TCP connect to its port succeeds.
                    Assert.True(TestUi.WaitFor(() => Listens(port), 10000), "RTSP server did not start");
                    var camera = Create(VideoDriverType.DLink_DCS2121.ModelName, port);

                    var file = camera.StartSaveFile(dir, "rec");
                    Assert.True(TestUi.WaitFor(() => files.Count > 0, 10000), "no NewFileEvent");
                    Assert.False(camera.IsCameraStopped());
                    // The condition is never true, so WaitFor acts as a plain three-second wait.
                    TestUi.WaitFor(() => false, 3000);
                    camera.StopSaveFile();

                    Assert.True(camera.IsCameraStopped());
                    Assert.Equal(new[] { file }, files.ToArray());
                    Assert.Equal(Path.Combine(dir, "rec.avi"), file);
                    // The 2 to 6 s range surrounds the roughly 3 s between NewFileEvent and
                    // StopSaveFile.
                    Assert.InRange(camera.GetEncodingTime(file), 2.0, 6.0);
                    Assert.Empty(errors);
                }
                finally
                {
                    // Kill and WaitForExit sit in finally so VLC does not outlive the test, even
                    // when an assertion fails.
                    server.Kill();
                    server.WaitForExit();
                }
            }
        }

        [Fact]
        public void ReportsErrorWithoutServerOrRtspAddress()
        {
            // Nothing listens on the freed port, so recording fails: an ErrorEvent arrives, the
            // camera stops and no file is announced.
            var camera = Create(VideoDriverType.DLink_DCS2121.ModelName, FreePort());
            camera.StartSaveFile(dir, "rec");
            Assert.True(TestUi.WaitFor(() => errors.Count > 0, 10000), "no ErrorEvent");
            Assert.True(camera.IsCameraStopped());
            Assert.Empty(files);
            camera.Close();

            ErrorArg error;
            // Removing the first error means the Single check below counts only the error from the
            // second camera.
            errors.TryDequeue(out error);
            var noRtsp = Create(VideoDriverType.DLink_DCS910.ModelName, 80);
            // For this model, StartSaveFile returns null and raises exactly one error, again with
            // no file.
            Assert.Null(noRtsp.StartSaveFile(dir, "rec"));
            Assert.Single(errors);
            Assert.Empty(files);
        }

        /// <summary>
        /// Both handlers check that the sender is this instance's id, then queue the event for the
        /// assertions.
        /// </summary>
        private IIPCamera Create(string model, int port)
        {
            var camera = IPCameraFactory.Create(VideoDriverType.RtspMencoder, model);
            camera.NewFileEvent += (sender, e) => { Assert.Equal(id, sender); files.Enqueue(e.FileName); };
            camera.ErrorEvent += (sender, e) => { Assert.Equal(id, sender); errors.Enqueue(e); };
            camera.Init(new IPCameraSettings
            {
                Id = id.ToString(), ModelName = model, DriverName = VideoDriverType.RtspMencoder, CameraIP = "127.0.0.1:" + port
            });
            return camera;
        }

        /// <summary>
        /// Port 0 lets the OS choose. The listener is stopped so the port is free, either for VLC
        /// or, in the error test, with no server at all.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A SocketException, such as a refused connection while VLC is still starting, counts as
        /// not listening.
        /// </summary>
        private static bool Listens(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
