/*
 * Runs the stream-camera driver and its live view against the camera that CameraFixture provides
 * once for the whole class; its address, login and password feed every settings object. The
 * recording test starts a save and waits for NewFileEvent, records for about three seconds, then
 * stops. It checks the AVI with ffprobe for codec, duration and frame count, and compares it with
 * the driver's own GetEncodingTime. The error theory uses either a wrong password or a port just
 * released by a listener. It expects one ErrorEvent with the localized connect failure and a
 * RestartDriver action, a stopped camera and no file. The view test drives the control through its
 * context menu items, which it finds by their localized texts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;
using Xunit;

namespace VideoUtils.Tests
{
    /// <summary>
    /// MJPEG stream cameras against the camera stand-in: recording through IPStreamCamera
    /// and the live view IPCameraStreamViewControl.
    /// </summary>
    public class MjpegStreamTests : IClassFixture<CameraFixture>
    {
        /// <summary>
        /// IClassFixture shares this across every test in the class, so all of them reach the same
        /// camera address and credentials.
        /// </summary>
        private readonly CameraFixture camera;

        public MjpegStreamTests(CameraFixture camera)
        {
            this.camera = camera;
        }

        /// <summary>
        /// A null argument falls back to the fixture's value, so Config(null, null) gives the
        /// fixture's settings and the theory can change just the password or just the address.
        /// </summary>
        private IPCameraSettings Config(string password, string cameraIP)
        {
            return new IPCameraSettings
            {
                Id = Guid.NewGuid().ToString(),
                DriverName = VideoDriverType.StreamCameraDriver,
                ModelName = VideoDriverType.DLink_DCS910.ModelName,
                StreamType = VideoStreamType.StreamMJpeg.Id,
                CameraIP = cameraIP ?? camera.CameraIP,
                Login = camera.Login,
                Password = password ?? camera.Password
            };
        }

        private static string ClosedPortIP()
        {
            // Port 0 lets the OS pick a free loopback port. Stopping the listener releases that
            // port, so a connection to it is expected to be refused.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return "127.0.0.1:" + port;
        }

        /// <summary>
        /// The expected failure text is the localized MJPEGSourceFailedToConnectCamera format
        /// filled in with the configured address. The tests compare it with both
        /// ErrorArg.Description and the view's label.
        /// </summary>
        private static string FailedToConnect(IPCameraSettings config)
        {
            return string.Format(TestUi.Text("MJPEGSourceFailedToConnectCamera"), config.CameraIP);
        }

        [Fact]
        public void RecordingGivesAviOfItsLengthAndOneNewFile()
        {
            var config = Config(null, null);
            var driver = IPCameraFactory.Create(config.DriverName, config.ModelName);
            Assert.IsType<IPStreamCamera>(driver);
            var files = new List<string>();
            var errors = new List<string>();
            // Events carry the settings Id parsed as a Guid, so the handler checks the sender
            // against config.Id.
            driver.NewFileEvent += (id, e) => { Assert.Equal(new Guid(config.Id), id); files.Add(e.FileName); };
            driver.ErrorEvent += (id, e) => errors.Add(e.Description);
            var dir = Path.Combine(Path.GetTempPath(), "mjpeg-" + Guid.NewGuid());
            try
            {
                Assert.True(driver.Init(config));
                var file = driver.StartSaveFile(dir, "record");
                // The wait ends at the first NewFileEvent; on a timeout, the collected error
                // descriptions become the assertion message.
                Assert.True(TestUi.WaitFor(() => files.Count > 0, 10000), string.Join("; ", errors));
                // The result of this first GetFps call is discarded. Only the call after the
                // three-second sleep is checked, and it must be above 5.
                driver.GetFps();
                System.Threading.Thread.Sleep(3000);
                Assert.True(driver.GetFps() > 5);
                driver.StopSaveFile();
                Assert.True(driver.IsCameraStopped());

                // Exactly one NewFileEvent is expected, and it must name the path StartSaveFile
                // returned, inside the directory passed to it.
                Assert.Equal(new[] { file }, files);
                Assert.Equal(dir, Path.GetDirectoryName(file));
                var probe = TestUi.RunTool("ffprobe", "-v error -select_streams v -count_frames -show_entries " +
                    "stream=codec_name,nb_read_frames:format=duration -of default=nw=1 \"" + file + "\"");
                Assert.Contains("codec_name=mjpeg", probe);
                // With nw=1, ffprobe prints key=value lines. The text after "duration=" (9
                // characters) and after "nb_read_frames=" (15 characters) is parsed with the
                // invariant culture. For example, "duration=3.040000" gives 3.04, which falls
                // inside the 2.5 to 4 range around the 3 s sleep.
                var duration = double.Parse(probe.Split('\n').First(l => l.StartsWith("duration=")).Substring(9), CultureInfo.InvariantCulture);
                var frames = int.Parse(probe.Split('\n').First(l => l.StartsWith("nb_read_frames=")).Substring(15));
                Assert.InRange(duration, 2.5, 4);
                Assert.True(frames > 20, probe);
                // GetEncodingTime must agree with the container duration within 0.05 s; for a 3.07
                // s file that is 3.02 to 3.12.
                Assert.InRange(driver.GetEncodingTime(file), duration - 0.05, duration + 0.05);
                Assert.Empty(errors);
            }
            finally
            {
                // Close runs in finally, so the driver is stopped even after a failed assertion
                // and before the temporary directory is deleted.
                driver.Close();
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        /// <summary>
        /// The two cases are a wrong password against the running camera and the right password
        /// against a closed port; both must fail in the same way.
        /// </summary>
        [Theory]
        [InlineData("wrong", false)]
        [InlineData(null, true)]
        public void FailedConnectionComesBackThroughErrorEvent(string password, bool closedPort)
        {
            var config = Config(password, closedPort ? ClosedPortIP() : null);
            var driver = IPCameraFactory.Create(config.DriverName, config.ModelName);
            var errors = new List<ErrorArg>();
            var files = 0;
            driver.ErrorEvent += (id, e) => { Assert.Equal(new Guid(config.Id), id); errors.Add(e); };
            driver.NewFileEvent += (id, e) => files++;
            var dir = Path.Combine(Path.GetTempPath(), "mjpeg-" + Guid.NewGuid());
            try
            {
                driver.Init(config);
                // The name passed is null; after the failure, the returned path must not exist as
                // a file.
                var file = driver.StartSaveFile(dir, null);
                Assert.True(TestUi.WaitFor(() => errors.Count > 0, 10000));
                // Single fails the test if more than one error was raised.
                Assert.Equal(FailedToConnect(config), errors.Single().Description);
                Assert.Equal(ErrorArg.ErrorActionEnum.RestartDriver, errors[0].ErrorAction);
                Assert.True(TestUi.WaitFor(driver.IsCameraStopped, 2000));
                Assert.Equal(0, files);
                Assert.False(File.Exists(file));
            }
            finally
            {
                driver.Close();
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        /// <summary>
        /// Encoding to PNG bytes lets two frames be compared by content rather than by reference.
        /// </summary>
        private static byte[] Png(Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        [Fact]
        public void ViewShowsChangingFramesPausesAndShowsFailedConnection()
        {
            var config = Config(null, null);
            using (var form = new Form { Size = new Size(700, 540) })
            {
                form.Show();
                var view = IPCameraFactory.CreateView(config, null, form);
                Assert.IsType<IPCameraStreamViewControl>(view);
                Assert.True(view.CreateView(form, config));
                Assert.Same(form, view.GetControl().Parent);
                var picture = view.GetControl().Controls.OfType<PictureBox>().Single();
                var label = view.GetControl().Controls.OfType<Label>().Single();
                // Menu items are keyed by their visible text, so the lookups below use the same
                // localized strings the control shows.
                var menu = view.GetControl().ContextMenu.MenuItems.Cast<MenuItem>().ToDictionary(m => m.Text);

                view.Start();
                // Right after Start, the label shows the localized connecting text; it must be
                // hidden once the first frame reaches the PictureBox.
                Assert.True(label.Visible);
                Assert.Equal(TestUi.Text("StreamCameraWindowConnection"), label.Text);
                Assert.True(TestUi.WaitFor(() => picture.Image != null, 10000), label.Text);
                Assert.False(label.Visible);
                var first = Png(picture.Image);
                // The frame content must change, not just the Image reference, which shows the
                // picture is live.
                Assert.True(TestUi.WaitFor(() => !Png(picture.Image).SequenceEqual(first), 5000));

                menu[TestUi.Text("IPCameraStreamViewControlPause")].PerformClick();
                var paused = picture.Image;
                // After Pause, the image reference must stay the same for a full second, so
                // WaitFor returning false means the check passes.
                Assert.False(TestUi.WaitFor(() => picture.Image != paused, 1000));

                menu[TestUi.Text("IPCameraStreamViewControlStart")].PerformClick();
                Assert.True(TestUi.WaitFor(() => picture.Image != paused, 10000));
                view.Stop();

                // Choosing the 320x240 entry from the size submenu resizes the PictureBox and
                // writes the width back into the settings object.
                menu[TestUi.Text("IPCameraStreamViewControlVideoSize")].MenuItems.Cast<MenuItem>()
                    .Single(m => m.Text == VideoStreamSize.VS_320_240.FriendlyName).PerformClick();
                Assert.Equal(new Size(320, 240), picture.Size);
                Assert.Equal(320, config.Width);

                // The view reads this same settings object, so the new password makes the next
                // Start fail; the label stays visible and shows the connect error in place of the
                // connecting text.
                config.Password = "wrong";
                view.Start();
                Assert.True(TestUi.WaitFor(() => label.Text != TestUi.Text("StreamCameraWindowConnection"), 10000));
                Assert.True(label.Visible);
                Assert.Equal(FailedToConnect(config), label.Text);
                view.Stop();
            }
        }
    }
}
