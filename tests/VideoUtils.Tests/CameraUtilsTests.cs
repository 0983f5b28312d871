using System;
using System.Globalization;
using System.IO;
using System.Net;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;
using Xunit;

namespace VideoUtils.Tests
{
    /// <summary>
    /// Restart, clock sync, RTSP address and encoding time against the camera stand-in.
    /// The stand-in keeps one clock, read and set here through its Axis date.cgi whatever the model.
    /// </summary>
    public class CameraUtilsTests : IClassFixture<CameraFixture>
    {
        private const string Dcs2121 = "D-Link DCS-2121";
        private const string Axis207 = "Axis 207";
        private readonly CameraFixture camera;

        public CameraUtilsTests(CameraFixture camera)
        {
            this.camera = camera;
        }

        private IPCameraSettings Settings(string model)
        {
            return new IPCameraSettings
            {
                ModelName = model,
                DriverName = VideoDriverType.GetFirstDriverName(model),
                CameraIP = camera.CameraIP,
                Login = camera.Login,
                Password = camera.Password
            };
        }

        private DateTime CameraClock
        {
            get
            {
                var text = IPCameraUtils.SendGet("http://" + camera.CameraIP + "/axis-cgi/date.cgi?action=get", camera.Login, camera.Password);
                return DateTime.ParseExact(text.Trim(), "MMM dd, yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            }
            set
            {
                IPCameraUtils.SendGet(string.Format("http://{0}/axis-cgi/date.cgi?action=set&year={1:yyyy}&month={1:MM}&day={1:dd}&hour={1:HH}&minute={1:mm}&second={1:ss}",
                                                    camera.CameraIP, value), camera.Login, camera.Password);
            }
        }

        private double CameraAheadSec
        {
            get { return (CameraClock - DateTime.Now).TotalSeconds; }
        }

        [Theory]
        [InlineData(Dcs2121)]
        [InlineData(Axis207)]
        public void DoRestart_RestartsTheCamera(string model)
        {
            var cfg = Settings(model);
            var starts = camera.CountLines("listening");
            ICameraUtils utils = null;

            Assert.True(IPCameraFactory.CanRestart(cfg));
            var response = IPCameraFactory.DoRestart(cfg, ref utils);

            Assert.Contains("Restarting", response);
            Assert.NotNull(utils);
            Assert.True(TestUi.WaitFor(() => camera.CountLines("listening") > starts, 10000), "the camera did not come back");
        }

        [Theory]
        [InlineData(Dcs2121)]
        [InlineData(Axis207)]
        public void DoSynchronizeTime_SetsAnOffClockAndLeavesAnAccurateOne(string model)
        {
            var cfg = Settings(model);
            var accuracy = TimeSpan.FromSeconds(30);
            ICameraUtils utils = null;
            Assert.True(IPCameraFactory.CanSynchronizeTime(cfg));

            CameraClock = DateTime.Now.AddHours(-3);
            IPCameraFactory.DoSynchronizeTime(cfg, accuracy, ref utils);
            // The DCS-2121 is set 10 s ahead, for the restart that follows a clock change.
            Assert.InRange(CameraAheadSec, -5, 15);

            CameraClock = DateTime.Now.AddSeconds(-20);
            IPCameraFactory.DoSynchronizeTime(cfg, accuracy, ref utils);
            Assert.InRange(CameraAheadSec, -26, -14);
        }

        [Theory]
        [InlineData(Dcs2121)]
        [InlineData(Axis207)]
        public void DoSynchronizeTime_WrongPassword_ThrowsAndSetsNothing(string model)
        {
            var cfg = Settings(model);
            cfg.Password = "wrong";
            ICameraUtils utils = null;
            CameraClock = DateTime.Now.AddHours(-3);

            var error = Assert.Throws<WebException>(() => IPCameraFactory.DoSynchronizeTime(cfg, TimeSpan.FromSeconds(30), ref utils));

            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
            Assert.InRange(CameraAheadSec, -3 * 3600 - 60, -3 * 3600 + 60);
        }

        [Fact]
        public void GetRtspUrl_AxisAndDcs2121WithAndWithoutLogin_OtherModelsNull()
        {
            var cfg = new IPCameraSettings { CameraIP = "127.0.0.1:8554", Login = "admin", Password = "secret" };
            var anonymous = new IPCameraSettings { CameraIP = "127.0.0.1:8554" };

            cfg.ModelName = anonymous.ModelName = Axis207;
            Assert.Equal("rtsp://admin:secret@127.0.0.1:8554/axis-media/media.amp", IPCameraFactory.GetRtspUrl(cfg));
            Assert.Equal("rtsp://127.0.0.1:8554/axis-media/media.amp", IPCameraFactory.GetRtspUrl(anonymous));

            cfg.ModelName = anonymous.ModelName = Dcs2121;
            Assert.Equal("rtsp://admin:secret@127.0.0.1:8554/play1.sdp", IPCameraFactory.GetRtspUrl(cfg));
            Assert.Equal("rtsp://127.0.0.1:8554/play1.sdp", IPCameraFactory.GetRtspUrl(anonymous));

            cfg.ModelName = "D-Link DCS-910";
            Assert.Null(IPCameraFactory.GetRtspUrl(cfg));
        }

        [Fact]
        public void GetEncodingTime_AviLengthFromItsHeader_NaNForOtherFiles()
        {
            var dir = Path.Combine(Path.GetTempPath(), "camerautils-" + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            try
            {
                var avi = Path.Combine(dir, "clip.avi");
                var mkv = Path.Combine(dir, "clip.mkv");
                TestUi.RunTool("ffmpeg", "-loglevel error -f lavfi -i testsrc=duration=2:size=160x120:rate=25 -c:v mjpeg \"" + avi + "\"");
                TestUi.RunTool("ffmpeg", "-loglevel error -i \"" + avi + "\" -c copy \"" + mkv + "\"");
                var driver = IPCameraFactory.Create(VideoDriverType.DLinkDcsCliCtrlCameraDriver, Dcs2121);

                Assert.Equal(2.0, driver.GetEncodingTime(avi), 2);
                Assert.True(double.IsNaN(driver.GetEncodingTime(mkv)));
                Assert.True(double.IsNaN(driver.GetEncodingTime(Path.Combine(dir, "missing.avi"))));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
