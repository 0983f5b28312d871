/*
 * Covers the static catalog of models, stream types and sizes, and the two serializers for camera,
 * driver and storage settings. It also covers the localized converters and property texts, the URL
 * builders for agent commands, and UpdateHelper.CreateUpdate. Camera settings go through both
 * SerializerHelper and ProtocolHelper, and each result faces the same assertions, so a property
 * dropped by either path fails the test. Defaults are checked by reading XML that leaves elements
 * out. The update test works in a temporary directory that the finally block removes whatever the
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;
using Brarovo.VideoUtils.Protocol.Info;
using Brarovo.VideoUtils.Settings;
using Xunit;

namespace VideoUtils.Tests
{
    /// <summary>
    /// Catalog, settings XML and display, agent links and update package.
    /// </summary>
    public class ProtocolTests
    {
        // Models, streams and sizes as the settings screens list them.
        [Fact]
        public void CatalogFindsModelsStreamsAndSizes()
        {
            // For a known model name, Parse returns the shared catalog instance; for an unknown
            // one it returns null. ToString gives the localized model text.
            Assert.Same(VideoDriverType.Axis_207, VideoDriverType.Parse("Axis 207"));
            Assert.Equal(TestUi.Text("VideoDriverTypeIPCameraAxis207"), VideoDriverType.Parse("Axis 207").ToString());
            Assert.Null(VideoDriverType.Parse("Axis 999"));
            // GetFirstDriverName gives the first driver for a model; for an unknown model it
            // returns the name passed in, unchanged.
            Assert.Equal(VideoDriverType.DLinkCSViewCameraDriver, VideoDriverType.GetFirstDriverName("D-Link DCS-950"));
            Assert.Equal("Axis 999", VideoDriverType.GetFirstDriverName("Axis 999"));
            Assert.Equal(VideoDriverType.StreamCameraDriver, VideoDriverType.GetFirstDriverName("TRENDnet TV-IP110"));

            Assert.Same(VideoStreamType.StreamH264, VideoStreamType.Parse(VideoStreamType.H264));
            // An id with no matching stream type still parses, to an object whose ToString is
            // "Unknown: " followed by the id.
            Assert.Equal("Unknown: 9", VideoStreamType.Parse(9).ToString());

            Assert.Same(VideoStreamSize.VS_800_450, VideoStreamSize.FindVideoSize(800, 450));
            Assert.Equal("800x450 (16:9)", VideoStreamSize.FindVideoSize(800, 450).FriendlyName);
            // A width of 0 still finds the 640x480 entry from the height 480. FriendlyName may add
            // the aspect ratio, while ToString is only width x height.
            Assert.Same(VideoStreamSize.VS_640_480, VideoStreamSize.FindVideoSize(0, 480));
            Assert.Equal("1280x720", VideoStreamSize.FindVideoSize(1280, 720).ToString());
        }

        // Camera settings written and read back, with the extra settings nested as XML text.
        [Fact]
        public void CameraSettingsRoundTripThroughXml()
        {
            var settings = new IPCameraSettings
            {
                CameraIP = "127.0.0.1:8090", ModelName = "Axis 207", DriverName = "Axis", Login = "root", Password = "pass",
                Fps = 25, WriteAudio = true, ExtraSettings = new IPCameraExtraSettings { VideoDelay = 1.5m, ExternalCameraURL = "http://127.0.0.1:8091/v" }
            };
            // The same settings go through both serializer pairs, and both results must carry the
            // same values.
            var read = SerializerHelper.DeserializeSettings<IPCameraSettings>(SerializerHelper.SerializeSettings(settings));
            var agent = ProtocolHelper.Deserialize<IPCameraSettings>(ProtocolHelper.SerializeObject(settings));
            foreach (var s in new IPCameraSettings[] { read, agent })
            {
                Assert.Equal("127.0.0.1:8090", s.CameraIP);
                Assert.Equal("Axis 207", s.ModelName);
                Assert.Equal(25, s.Fps);
                // Compression is never set, so 70 is the default, kept through both round trips.
                Assert.Equal(70, s.Compression);
                Assert.True(s.WriteAudio);
                // ExtraSettings is a nested object, and its decimal delay and URL must survive
                // both paths.
                Assert.Equal(1.5m, s.ExtraSettings.VideoDelay);
                Assert.Equal("http://127.0.0.1:8091/v", s.ExtraSettings.ExternalCameraURL);
            }
        }

        [Fact]
        public void OldExtraSettingsAndUpgradeGiveExternalUrl()
        {
            // Here the extra settings are semicolon-separated key=value text rather than XML. That
            // text is still read into ExtraSettings and ExternalCameraUrl, and XmlExtraSettings
            // keeps it exactly as given.
            const string old = "externalCameraURL=http://127.0.0.1:8091/v;delay=2";
            var s = SerializerHelper.DeserializeSettings<IPCameraSettings>(
                "<Settings><cameraIP>127.0.0.1</cameraIP><xmlExtraSettings>" + old + "</xmlExtraSettings></Settings>");
            Assert.Equal("http://127.0.0.1:8091/v", s.ExtraSettings.ExternalCameraURL);
            Assert.Equal("http://127.0.0.1:8091/v", s.ExternalCameraUrl);
            Assert.Equal(old, s.XmlExtraSettings);

            // Upgrade takes externalCameraURL from XmlExtraSettingsType and overwrites the
            // ExternalCameraUrl already set; the key works both first and last in the list.
            var upgraded = new IPCameraSettings { ExternalCameraUrl = "http://keep", XmlExtraSettingsType = "type=1;externalCameraURL=http://new" };
            upgraded.Upgrade();
            Assert.Equal("http://new", upgraded.ExternalCameraUrl);
            upgraded.XmlExtraSettingsType = "externalCameraURL=http://new/v?user=a&pw=b;type=1";
            upgraded.Upgrade();
            Assert.Equal("http://new/v?user=a&pw=b", upgraded.ExternalCameraUrl);
        }

        [Fact]
        public void DriverAndStorageSettingsKeepDefaultsForAbsentElements()
        {
            // Only fps and devicePath are present; the remaining checks pin the defaults that
            // absent elements keep, such as port 8082 and bitrate 131072.
            var driver = SerializerHelper.DeserializeSettings<VideoDriverSettings>("<Settings><fps>25</fps><devicePath>/dev/video0</devicePath></Settings>");
            Assert.Equal(25, driver.Fps);
            Assert.Equal(8082, driver.PortNumber);
            Assert.Equal(131072, driver.Bitrate);
            Assert.Equal("None", driver.Standard);
            Assert.Equal("composite", driver.Crossbar);
            Assert.True(driver.ContrastAuto && driver.HueAuto);
            driver.ContrastAuto = false;
            // ContrastAuto defaults to true, so setting it to false and reading it back shows that
            // false is written and is not replaced by the default.
            Assert.False(ProtocolHelper.Deserialize<VideoDriverSettings>(ProtocolHelper.SerializeObject(driver)).ContrastAuto);

            // The input starts with a '?' before the root element and is still accepted. Each i
            // element is one storage config, and an element missing from a config keeps its
            // default.
            var list = ProtocolHelper.Deserialize<VideoStorageCfgList>(
                "?<root><i><StoragePath>/video</StoragePath></i><i><MaxStorageMb>9</MaxStorageMb></i>" +
                "<Notification><SmtpAuthPassword>cGFzcw==</SmtpAuthPassword></Notification></root>");
            Assert.Equal(new[] { "/video", null }, list.Configs.Select(c => c.StoragePath));
            // The second config sets only MaxStorageMb, so StorageTime 2592000 and FileSaveTime 30
            // are defaults, and MaxStorageMb 9 is read into MaxStorage.
            Assert.Equal(2592000L, list.Configs[1].StorageTime);
            Assert.Equal(9L, list.Configs[1].MaxStorage);
            Assert.Equal(30, list.Configs[1].FileSaveTime);
            Assert.Equal("pass", list.Notification.SmtpAuthPassword);
            list.PeriodicalTasks.Add(new HttpTask { Url = "http://127.0.0.1/t", Time = new TimeSpan(5, 30, 0) });
            // A periodic task's TimeSpan of 5 h 30 min must survive the round trip.
            Assert.Equal(new TimeSpan(5, 30, 0), ProtocolHelper.Deserialize<VideoStorageCfgList>(ProtocolHelper.SerializeObject(list)).PeriodicalTasks[0].Time);

            // Devices with Ids a, b and a go into a HashSet and only two remain, so two DeviceRms
            // objects with the same Id count as equal.
            var devices = new HashSet<DeviceRms>(new[] { "a", "b", "a" }.Select(id => ProtocolHelper.Deserialize<DeviceRms>("<i><Id>" + id + "</Id><Model>m</Model></i>")));
            Assert.Equal(new[] { "a", "b" }, devices.Select(d => d.Id));
        }

        /// <summary>
        /// Gives EnumTypeConverter one member with a Description attribute (High) and one without
        /// (Low).
        /// </summary>
        public enum Quality
        {
            [Description("High quality")] High,
            Low
        }

        // Settings shown with localized texts.
        [Fact]
        public void SettingsDisplayUsesLocalizedTexts()
        {
            var yesNo = new BooleanTypeConverter();
            Assert.Equal(TestUi.Text("BooleanTypeConverterYes"), yesNo.ConvertTo(true, typeof(string)));
            Assert.Equal(TestUi.Text("BooleanTypeConverterNo"), yesNo.ConvertTo(false, typeof(string)));
            Assert.Equal(true, yesNo.ConvertFrom(TestUi.Text("BooleanTypeConverterYes")));

            // The converter shows the Description text where a member has one and the member name
            // otherwise, and converts both texts back to the member.
            var quality = new EnumTypeConverter(typeof(Quality));
            Assert.Equal("High quality", quality.ConvertTo(Quality.High, typeof(string)));
            Assert.Equal(Quality.High, quality.ConvertFrom("High quality"));
            Assert.Equal(Quality.Low, quality.ConvertFrom("Low"));

            // TypeDescriptor reads the category, display name and description of the
            // extra-settings properties, and each must be the localized text.
            var properties = TypeDescriptor.GetProperties(new IPCameraExtraSettings());
            var delay = properties["VideoDelay"];
            var url = properties["ExternalCameraURL"];
            Assert.Equal(TestUi.Text("IPCameraExtraSettingsCategory"), delay.Category);
            Assert.Equal(TestUi.Text("IPCameraExtraSettingsVideoDelayDelayVideo"), delay.DisplayName);
            Assert.Equal(TestUi.Text("IPCameraExtraSettingsDescriptionDelayVideo"), delay.Description);
            Assert.Equal(TestUi.Text("IPCameraExtraSettingsAddressCameras"), url.DisplayName);
            Assert.Equal(TestUi.Text("IPCameraExtraSettingsDescriptionAddressCameras"), url.Description);
        }

        // Links to the agent.
        [Fact]
        public void AgentLinksAndConnections()
        {
            var id = Guid.NewGuid();
            // When bitrate, resolution and fps are null or empty they are left out of the query;
            // when given, they are appended as baudrate, resolution and fps in that order.
            Assert.Equal("/VideoProtocol?cmd=get_video2&id=" + id + "&from=10&to=20", ClientCommands.CreateGetVideo(id, 10, 20, null, "", null));
            Assert.Equal("/VideoProtocol?cmd=get_video2&id=" + id + "&from=10&to=20&baudrate=256&resolution=640x480&fps=5",
                ClientCommands.CreateGetVideo(id, 10, 20, 256, "640x480", 5));
            Assert.Equal("http://127.0.0.1:8082/VideoProtocol?cmd=get_devices_list", ClientCommands.CreateCommand("http://127.0.0.1:8082", ClientCommands.GetDevicesList));
            Assert.Equal("http://127.0.0.1:8082/VideoInfo?version", ProtocolInfo.CreateCommand("http://127.0.0.1:8082", ProtocolInfo.GetVersion));

            // GetUrl prefers ExternalCameraUrl and falls back to GeneratedExternalCameraUrl while
            // that is unset.
            var camera = new IPCameraSettings { friendlyName = "Door", CameraIP = "127.0.0.1:8090", ModelName = "Axis 207", Login = "root", GeneratedExternalCameraUrl = "http://gen" };
            var link = ClientCommands.Convert(camera, id);
            Assert.Equal(id, link.Id);
            Assert.Equal("Door", link.FriendlyName);
            Assert.Equal("Axis 207", link.IpCameraName);
            Assert.Equal("http://gen", link.GetUrl());
            camera.ExternalCameraUrl = "http://ext";
            Assert.Equal("http://ext", ClientCommands.Convert(camera, id).GetUrl());

            // In the link, the port number becomes a string. A plain DeviceSettings, which is
            // neither camera nor driver settings, converts to null.
            var driver = ClientCommands.Convert(new VideoDriverSettings { DevicePath = "/dev/video0", PortNumber = 8100 }, id);
            Assert.Equal(id, driver.Id);
            Assert.Equal("/dev/video0", driver.DevicePath);
            Assert.Equal("8100", driver.Port);
            Assert.Null(ClientCommands.Convert(new DeviceSettings(), id));

            // A key=value IpCameraExtraSettints with externalCameraURL wins over IpCameraUrl; an
            // XML value with no URL leaves IpCameraUrl as the result.
            Assert.Equal("http://old", new VideoConnectionInfo { IpCameraUrl = "127.0.0.1", IpCameraExtraSettints = "externalCameraURL=http://old;" }.GetUrl());
            Assert.Equal("127.0.0.1", new VideoConnectionInfo { IpCameraUrl = "127.0.0.1", IpCameraExtraSettints = "<IPCameraExtraSettings/>" }.GetUrl());
        }

        // The update package holds the listed files and the task list; a missing file leaves nothing behind.
        [Fact]
        public void CreateUpdateZipsListedFilesAndTaskList()
        {
            // Each run gets its own directory, and the finally block deletes it with everything
            // inside, output zips included.
            var src = Path.Combine(Path.GetTempPath(), "upd" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(src);
            try
            {
                File.WriteAllText(Path.Combine(src, "VideoUtils.dll"), "lib");
                File.WriteAllText(Path.Combine(src, "readme.txt"), "text");
                // A leftover Update.zip sits in the source folder; after CreateUpdate it must be
                // gone, and no Temp folder may remain.
                File.WriteAllText(Path.Combine(src, "Update.zip"), "stale");
                var dst = Path.Combine(src, "out.zip");
                var tasks = new UpdateTaskList { ServiceName = "svc" };
                tasks.Tasks.Add(new UpdateTask("VideoUtils.dll", UpdateTask.DstExePath));
                tasks.Tasks.Add(new UpdateTask("readme.txt", "docs"));

                Assert.True(new UpdateHelper().CreateUpdate(tasks, src, dst));
                using (var zip = ZipFile.OpenRead(dst))
                {
                    // The archive must hold exactly the listed files plus the unlisted task-list
                    // entry UpadateTask.xml; names are compared in ordinal order.
                    Assert.Equal(new[] { "UpadateTask.xml", "VideoUtils.dll", "readme.txt" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
                    using (var reader = new StreamReader(zip.GetEntry("readme.txt").Open()))
                        Assert.Equal("text", reader.ReadToEnd());
                    // The task-list entry is XmlSerializer output for UpdateTaskList, so it reads
                    // back with the service name and each task's destination.
                    var list = (UpdateTaskList)new System.Xml.Serialization.XmlSerializer(typeof(UpdateTaskList)).Deserialize(zip.GetEntry("UpadateTask.xml").Open());
                    Assert.Equal("svc", list.GetServiceName());
                    Assert.Equal(UpdateTask.DstExePath, list.Tasks[0].DstPath);
                }
                Assert.False(Directory.Exists(Path.Combine(src, "Temp")));
                Assert.False(File.Exists(Path.Combine(src, "Update.zip")));

                // With one listed file absent, CreateUpdate returns false and leaves neither the
                // output zip nor a Temp folder.
                tasks.Tasks.Add(new UpdateTask("missing.dll", "x"));
                Assert.False(new UpdateHelper().CreateUpdate(tasks, src, Path.Combine(src, "out2.zip")));
                Assert.False(Directory.Exists(Path.Combine(src, "Temp")));
                Assert.False(File.Exists(Path.Combine(src, "out2.zip")));
            }
            finally
            {
                Directory.Delete(src, true);
            }
        }
    }
}
