/*
 * Catalogue of camera models, each giving a display name, one or more driver names, a model name,
 * the stream types it offers and whether it has audio. The string constants are the driver names
 * that IPCameraFactory compares with == against settings, so matching is exact and case-sensitive.
 * VALUES lists the model entries, and Parse and GetFirstDriverName search it by model name. The
 * stream lists hold the shared VideoStreamType instances, so identity checks against those
 * instances work.
 */
using System.Collections.Generic;
using System.Linq;

namespace Brarovo.VideoUtils
{
    public class VideoDriverType
    {
        /// <summary>
        /// Driver of the DLink_DCS910, DLink_DCS2130, TRENDNET_TV110_MJpeg and MJpeg_Camera
        /// entries; IPCameraFactory.Create maps it to IPStreamCamera.
        /// </summary>
        public static readonly string StreamCameraDriver = "SreamCamera";
        /// <summary>
        /// Driver of the DLink_DCS950 entry only; the factory picks that camera by model name, so
        /// this value is not compared there.
        /// </summary>
        public static readonly string DLinkCSViewCameraDriver = "DLinkCSView";
        /// <summary>
        /// Mapped to DLink2121 in Create and CreateView, and one of the two drivers with restart
        /// and time-sync support.
        /// </summary>
        public static readonly string DLinkDcsCliCtrlCameraDriver = "DcsCliCtrl";
        /// <summary>
        /// Every Axis_ entry uses this driver, including the codec-named ones.
        /// </summary>
        public static readonly string AxisCameraDriver = "Axis";
        public static readonly string DriverMmsStream = "MmsStream";
        public static readonly string MjpegStream = "LocalMjpegStream";
        /// <summary>
        /// Create maps it to RtspMencoderDriver.
        /// </summary>
        public static readonly string RtspMencoder = "RtspMencoder";

        /// <summary>
        /// The display name comes from resources while the model name is fixed text; this model
        /// offers only StreamAxisMJpeg and has no audio.
        /// </summary>
        public static readonly VideoDriverType Axis_206 = new VideoDriverType(
            global::VideoUtils.Properties.Resources.VideoDriverTypeIPCameraAxis206,
            AxisCameraDriver,
            "Axis 206",
            new List<VideoStreamType> { VideoStreamType.StreamAxisMJpeg },
            false);

        /// <summary>
        /// Unlike the other Axis models, it lists the generic StreamMJpeg rather than
        /// StreamAxisMJpeg. A config using StreamType 1 on this camera therefore gets the generic
        /// stream view from CreateView.
        /// </summary>
        public static readonly VideoDriverType Axis_207 = new VideoDriverType(global::VideoUtils.Properties.Resources.
                                                                              VideoDriverTypeIPCameraAxis207,
                                                                              AxisCameraDriver,
                                                                              "Axis 207",
                                                                              new List<VideoStreamType>
                                                                                  {
                                                                                      VideoStreamType.StreamMJpeg,
                                                                                      VideoStreamType.StreamMpeg4
                                                                                  },
                                                                                   false);

        public static readonly VideoDriverType Axis_211 =
            new VideoDriverType(
                global::VideoUtils.Properties.Resources.VideoDriverTypeIPCameraAxis211,
                AxisCameraDriver,
                "Axis 211",
                new List<VideoStreamType> { VideoStreamType.StreamAxisMJpeg, VideoStreamType.StreamMpeg4 },
                false
                );

        /// <summary>
        /// Same streams as Axis_211, but marked as having audio.
        /// </summary>
        public static readonly VideoDriverType Axis_M1031 = new VideoDriverType(
            global::VideoUtils.Properties.Resources.VideoDriverTypeIPCameraAxisM1031,
            AxisCameraDriver,
            "Axis M1031",
            new List<VideoStreamType> { VideoStreamType.StreamAxisMJpeg, VideoStreamType.StreamMpeg4 },
            true
            );

        /// <summary>
        /// Offers H.264 instead of Mpeg4 and has no audio, unlike Axis_M5534, which has the same
        /// streams with audio.
        /// </summary>
        public static readonly VideoDriverType Axis_M3203 = new VideoDriverType(
            global::VideoUtils.Properties.Resources.VideoDriverTypeIPCameraAxisM3203,
            AxisCameraDriver,
            "Axis M3203",
            new List<VideoStreamType> { VideoStreamType.StreamAxisMJpeg, VideoStreamType.StreamH264 },
            false);

        public static readonly VideoDriverType Axis_M5534 = new VideoDriverType(
            global::VideoUtils.Properties.Resources.VideoDriverTypeIPCameraAxisM5534,
            AxisCameraDriver,
            "Axis M5534",
            new List<VideoStreamType> { VideoStreamType.StreamAxisMJpeg, VideoStreamType.StreamH264 },
            true);

        /// <summary>
        /// The only entry offering three stream types.
        /// </summary>
        public static readonly VideoDriverType Axis_P1311 =
            new VideoDriverType(
                global::VideoUtils.Properties.Resources.VideoDriverTypeIPCameraAxisP1311,
                AxisCameraDriver,
                "Axis P1311",
                new List<VideoStreamType>
                    {
                        VideoStreamType.StreamAxisMJpeg,
                        VideoStreamType.StreamH264,
                        VideoStreamType.StreamMpeg4
                    },
                true
                );

        public static readonly VideoDriverType Axis_P3344 = new VideoDriverType(
            global::VideoUtils.Properties.Resources.VideoDriverTypeIPCameraAxisP3344,
            AxisCameraDriver,
            "Axis P3344",
            new List<VideoStreamType> { VideoStreamType.StreamAxisMJpeg, VideoStreamType.StreamH264 },
            true
            );

        /// <summary>
        /// Its model name is just MJpeg, so GetRtspUrl, which matches Axis models by the Axis
        /// prefix, returns null for it. The same holds for the Mpeg2, Mpeg4 and H.264 entries
        /// below.
        /// </summary>
        public static readonly VideoDriverType Axis_MJpeg =
            new VideoDriverType(
                global::VideoUtils.Properties.Resources.VideoDriverTypeIPCameraAxisMJpeg,
                AxisCameraDriver,
                "MJpeg",
                new List<VideoStreamType> { VideoStreamType.StreamAxisMJpeg },
                false
                );

        /// <summary>
        /// The only entry offering StreamMpeg2.
        /// </summary>
        public static readonly VideoDriverType Axis_Mpeg2 =
            new VideoDriverType(
                global::VideoUtils.Properties.Resources.VideoDriverTypeIPCameraAxisMpeg2,
                AxisCameraDriver,
                "Mpeg2",
                new List<VideoStreamType> { VideoStreamType.StreamMpeg2 },
                true
                );

        public static readonly VideoDriverType Axis_Mpeg4 =
            new VideoDriverType(
                global::VideoUtils.Properties.Resources.VideoDriverTypeIPCameraAxisMpeg4,
                AxisCameraDriver,
                "Mpeg4",
                new List<VideoStreamType> { VideoStreamType.StreamMpeg4 },
                true
                );


        public static readonly VideoDriverType Axis_H264 =
            new VideoDriverType(
                global::VideoUtils.Properties.Resources.VideoDriverTypeIPCameraAxisH264,
                AxisCameraDriver,
                "H.264",
                new List<VideoStreamType> { VideoStreamType.StreamH264 },
                true
                );

        /// <summary>
        /// Display and model names are the same literal text; GetRtspUrl matches this exact model
        /// string.
        /// </summary>
        public static readonly VideoDriverType DLink_DCS2121 = new VideoDriverType("D-Link DCS-2121",
                                                                                   DLinkDcsCliCtrlCameraDriver,
                                                                                   "D-Link DCS-2121",
                                                                                   new List<VideoStreamType>
                                                                                       {
                                                                                           VideoStreamType.StreamMJpeg,
                                                                                           VideoStreamType.StreamMpeg4
                                                                                       },
                                                                                    true);

        /// <summary>
        /// IPCameraFactory selects DLink950 by this entry's ModelName before any driver check.
        /// </summary>
        public static readonly VideoDriverType DLink_DCS950 = new VideoDriverType("D-Link DCS-950",
                                                                                  DLinkCSViewCameraDriver,
                                                                                  "D-Link DCS-950",
                                                                                  new List<VideoStreamType>
                                                                                      {
                                                                                          VideoStreamType.StreamMJpeg
                                                                                      },
                                                                                   true);

        /// <summary>
        /// Served by the generic stream driver with MJpeg only and no audio, as are the next two
        /// entries.
        /// </summary>
        public static readonly VideoDriverType DLink_DCS910 = new VideoDriverType("D-Link DCS-910",
                                                                                  StreamCameraDriver,
                                                                                  "D-Link DCS-910",
                                                                                  new List<VideoStreamType>
                                                                                      {
                                                                                          VideoStreamType.StreamMJpeg
                                                                                      },
                                                                                   false);

        public static readonly VideoDriverType DLink_DCS2130 = new VideoDriverType("D-Link DCS-2130",
                                                                                   StreamCameraDriver,
                                                                                   "D-Link DCS-2130",
                                                                                   new List<VideoStreamType>
                                                                                       {
                                                                                           VideoStreamType.StreamMJpeg
                                                                                       },
                                                                                    false);

        public static readonly VideoDriverType TRENDNET_TV110_MJpeg = new VideoDriverType("TRENDnet TV-IP110",
                                                                                   StreamCameraDriver,
                                                                                   "TRENDnet TV-IP110",
                                                                                   new List<VideoStreamType>
                                                                                       {
                                                                                           VideoStreamType.StreamMJpeg
                                                                                       },
                                                                                   false);

        /// <summary>
        /// Its model name is the same resource text as its display name, so a lookup by model name
        /// has to use that resource text.
        /// </summary>
        public static readonly VideoDriverType MJpeg_Camera = new VideoDriverType(
                                                                                   global::VideoUtils.Properties.Resources.VideoDriverTypeMJpegIPCamera,
                                                                                   StreamCameraDriver,
                                                                                   global::VideoUtils.Properties.Resources.
                                                                                       VideoDriverTypeMJpegIPCamera,
                                                                                   new List<VideoStreamType>
                                                                                       {
                                                                                           VideoStreamType.StreamMJpeg
                                                                                       },
                                                                                   false);

        /// <summary>
        /// Key for Parse and GetFirstDriverName, compared with ==.
        /// </summary>
        private readonly string modelName;

        private readonly string friendlyName;
        private readonly bool supportAudio;
        /// <summary>
        /// The initialiser matters only for the parameterless constructor; the other constructors
        /// replace it with the caller's list by reference.
        /// </summary>
        private readonly List<string> driverNames = new List<string>();
        private readonly List<VideoStreamType> suportedStreams = new List<VideoStreamType>();

        /// <summary>
        /// Leaves both names null and both lists empty; no entry in VALUES is built this way.
        /// </summary>
        public VideoDriverType()
        { }

        public VideoDriverType(string friendlyName, List<string> driverNames, string modelName,
                               List<VideoStreamType> suportedStreams, bool supportAudio)
        {
            this.friendlyName = friendlyName;
            this.driverNames = driverNames;
            this.modelName = modelName;
            this.suportedStreams = suportedStreams;
            this.supportAudio = supportAudio;
        }

        /// <summary>
        /// Wraps a single driver name in a one-item list, which is how every entry here is built.
        /// </summary>
        public VideoDriverType(string friendlyName, string driverName, string modelName,
                               List<VideoStreamType> suportedStreams, bool supportAudio)
            : this(friendlyName, new List<string> { driverName }, modelName, suportedStreams, supportAudio)
        { }

        /// <summary>
        /// Returns the display name, which comes from resources for the Axis and MJpeg_Camera
        /// entries.
        /// </summary>
        public override string ToString()
        {
            return friendlyName;
        }

        public List<VideoStreamType> SuportedStreams
        {
            get { return suportedStreams; }
        }

        public List<string> DriverNames
        {
            get { return driverNames; }
        }

        public string ModelName
        {
            get { return modelName; }
        }

        /// <summary>
        /// Returns the first driver of the first entry with that model; for example, Axis 206 gives
        /// Axis. A model found nowhere is returned unchanged, so an unknown name passes through as
        /// its own driver name.
        /// </summary>
        public static string GetFirstDriverName(string modelName)
        {
            foreach (VideoDriverType driverType in VALUES.Where(v => v.modelName == modelName))
            {
                return driverType.driverNames[0];
            }
            return modelName;
        }

        /// <summary>
        /// Returns null rather than throwing when no entry has the model name.
        /// </summary>
        public static VideoDriverType Parse(string modelName)
        {
            return VALUES.Where(v => v.modelName == modelName).FirstOrDefault();
        }

        public bool SupportAudio
        {
            get { return supportAudio; }
        }

        /// <summary>
        /// Builds a new array on each call, in an order that differs from declaration (Axis_207
        /// comes before Axis_206). Lookups take the first match, which would matter only if two
        /// entries shared a model name. An entry missing from this array cannot be found by Parse
        /// or GetFirstDriverName.
        /// </summary>
        public static VideoDriverType[] VALUES
        {
            get
            {
                return new[]
                    {
                        Axis_207, 
                        Axis_206, 
                        Axis_211, 
                        Axis_M1031, 
                        Axis_M3203,
                        Axis_M5534, 
                        Axis_P1311, 
                        Axis_P3344, 
                        Axis_Mpeg4, 
                        Axis_H264, 
                        Axis_Mpeg2, 
                        Axis_MJpeg,
                        DLink_DCS2121, 
                        DLink_DCS2130, 
                        DLink_DCS910, 
                        DLink_DCS950, 
                        TRENDNET_TV110_MJpeg,
                        MJpeg_Camera
                    };
            }
        }
    }
}
