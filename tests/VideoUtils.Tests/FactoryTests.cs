/*
 * Checks how IPCameraFactory turns a driver name into a driver class and how it reports an unknown
 * driver with a localized message. It also checks how CreateView picks a view type from the driver
 * and the stream type. When CreateView is given a current view of the same kind, it returns that
 * view unchanged. When the kind differs, a new view takes its place and the old view's control
 * leaves the parent. The helpers build settings with a fresh Id, a fixed model name and a fixed
 * loopback address, so the driver name and stream type are the only inputs that vary.
 */
using System;
using System.Windows.Forms;
using Brarovo.Framework.Common;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;
using Xunit;

namespace VideoUtils.Tests
{
    /// <summary>
    /// Driver factory: the driver class for each driver name, the unknown-driver error, and
    /// the view type chosen by model, driver and stream type.
    /// </summary>
    public class FactoryTests
    {
        /// <summary>
        /// The driver name decides the class, not the model name: the same model with two different
        /// drivers gives AxisCamera in one case and RtspMencoderDriver in the other.
        /// </summary>
        [Fact]
        public void CreateGivesEachDriversClassAndRejectsAnUnknownDriver()
        {
            Assert.IsType<AxisCamera>(IPCameraFactory.Create(VideoDriverType.AxisCameraDriver, VideoDriverType.Axis_P1311.ModelName));
            Assert.IsType<DLink2121>(IPCameraFactory.Create(VideoDriverType.DLinkDcsCliCtrlCameraDriver, VideoDriverType.DLink_DCS2121.ModelName));
            Assert.IsType<IPStreamCamera>(IPCameraFactory.Create(VideoDriverType.StreamCameraDriver, VideoDriverType.DLink_DCS910.ModelName));
            Assert.IsType<RtspMencoderDriver>(IPCameraFactory.Create(VideoDriverType.RtspMencoder, VideoDriverType.Axis_P1311.ModelName));

            // DriverMmsStream is expected to be rejected with BrarovoException. The message is the
            // localized IPCameraFactoryUnknownDriver format, with the model name as argument 0 and
            // the driver name as argument 1.
            var error = Assert.Throws<BrarovoException>(() => IPCameraFactory.Create(VideoDriverType.DriverMmsStream, "Mms camera"));
            Assert.Equal(string.Format(TestUi.Text("IPCameraFactoryUnknownDriver"), "Mms camera", VideoDriverType.DriverMmsStream), error.Message);
        }

        [Fact]
        public void CreateViewPicksTheTypeReusesItAndRemovesAnotherViewsControl()
        {
            // With the same driver, the stream type changes the result: AxisMJpeg gives
            // AxisCamera, while plain MJpeg gives the generic IPCameraStreamViewControl. The
            // RtspMencoder driver also gets the generic view for H264.
            Assert.IsType<AxisCamera>(View(VideoDriverType.AxisCameraDriver, VideoStreamType.AxisMJpeg, null, null));
            Assert.IsType<IPCameraStreamViewControl>(View(VideoDriverType.AxisCameraDriver, VideoStreamType.MJpeg, null, null));
            Assert.IsType<DLink2121>(View(VideoDriverType.DLinkDcsCliCtrlCameraDriver, VideoStreamType.MJpeg, null, null));
            Assert.IsType<IPCameraStreamViewControl>(View(VideoDriverType.RtspMencoder, VideoStreamType.H264, null, null));

            using (var parent = new Panel())
            {
                var config = Config(VideoDriverType.StreamCameraDriver, VideoStreamType.MJpeg);
                // The view is created with no previous view, and its own CreateView then attaches
                // it to parent and must return true.
                var current = IPCameraFactory.CreateView(config, null, parent);
                Assert.True(current.CreateView(parent, config));
                // Passing a view of the same kind as current returns that very instance, and its
                // control stays in parent's Controls.
                Assert.Same(current, View(VideoDriverType.StreamCameraDriver, VideoStreamType.MJpeg, current, parent));
                Assert.True(parent.Controls.Contains(current.GetControl()));

                // A different kind replaces current: an AxisCamera view comes back, and the old
                // view's control has been removed from parent.
                Assert.IsType<AxisCamera>(View(VideoDriverType.AxisCameraDriver, VideoStreamType.AxisMJpeg, current, parent));
                Assert.False(parent.Controls.Contains(current.GetControl()));
            }
        }

        /// <summary>
        /// Passes fresh settings from Config to CreateView, together with current and parent; null
        /// for both means there is no previous view to replace.
        /// </summary>
        private static ICameraViewControl View(string driverName, int streamType, ICameraViewControl current, Control parent)
        {
            return IPCameraFactory.CreateView(Config(driverName, streamType), current, parent);
        }

        /// <summary>
        /// Each call gets a new Guid string as Id, the given driver and stream type, and always the
        /// same model name and address.
        /// </summary>
        private static IPCameraSettings Config(string driverName, int streamType)
        {
            return new IPCameraSettings
            {
                Id = Guid.NewGuid().ToString(),
                DriverName = driverName,
                ModelName = VideoDriverType.Axis_P1311.ModelName,
                StreamType = streamType,
                CameraIP = "127.0.0.1:1"
            };
        }
    }
}
