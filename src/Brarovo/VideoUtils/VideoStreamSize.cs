/*
 * Fixed set of frame sizes grouped by aspect ratio. A lookup turns a width and height into a
 * shared preset or, failing that, a new unlabelled size. Preset names combine the pixel size with
 * the ratio label, for example 1024x576 (16:9).
 */
using System;
using System.Linq;

namespace Brarovo.VideoUtils
{
    public class VideoStreamSize
    {
        public static readonly VideoStreamSize VS_320_240 = new VideoStreamSize(320, 240, VideoAspectRatio.Ratio4x3);
        public static readonly VideoStreamSize VS_480_360 = new VideoStreamSize(480, 360, VideoAspectRatio.Ratio4x3);
        public static readonly VideoStreamSize VS_640_480 = new VideoStreamSize(640, 480, VideoAspectRatio.Ratio4x3);

        public static readonly VideoStreamSize VS_1024_640 = new VideoStreamSize(1024, 640, VideoAspectRatio.Ratio8x5);
        public static readonly VideoStreamSize VS_800_500 = new VideoStreamSize(800, 500, VideoAspectRatio.Ratio8x5);
        public static readonly VideoStreamSize VS_640_400 = new VideoStreamSize(640, 400, VideoAspectRatio.Ratio8x5);
        
        public static readonly VideoStreamSize VS_1024_576 = new VideoStreamSize(1024, 576, VideoAspectRatio.Ratio16x9);
        public static readonly VideoStreamSize VS_800_450 = new VideoStreamSize(800, 450, VideoAspectRatio.Ratio16x9);
        public static readonly VideoStreamSize VS_640_360 = new VideoStreamSize(640, 360, VideoAspectRatio.Ratio16x9);

        private int width;
        private int height;
        private string friendlyName;
        private VideoAspectRatio videoAspectRatio;

        /// <summary>
        /// Private, so sizes come only from the presets or FindVideoSize; a null ratio drops the
        /// bracketed label from the name.
        /// </summary>
        private VideoStreamSize(int width, int height, VideoAspectRatio videoAspectRatio)
        {
            this.width = width;
            this.height = height;
            this.videoAspectRatio = videoAspectRatio;
            if (videoAspectRatio == null)
            {
                friendlyName = String.Format("{0}x{1}", width, height);
            }
            else
            {
                friendlyName = String.Format("{0}x{1} ({2})", width, height, videoAspectRatio.FriendlyName);
            }
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        public string FriendlyName
        {
            get { return friendlyName; }
        }

        public override string ToString()
        {
            return friendlyName;
        }

        /// <summary>
        /// A zero or negative side falls back to 640x480; for example, (0, 480) returns VS_640_480.
        /// An exact preset match returns the shared object, so 800x450 gives VS_800_450. Any other
        /// pair, such as 1280x720, gets a fresh object named 1280x720 with no ratio, and because
        /// equality is by reference, two such calls give different objects.
        /// </summary>
        public static VideoStreamSize FindVideoSize(int width, int height )
        {
            if (width <= 0 || height <= 0)
            {
                return VS_640_480;
            }

            VideoStreamSize videoStreamSize = VALUES.FirstOrDefault((p) => p.width == width && p.height == height);
            if (videoStreamSize != null)
            {
                return videoStreamSize;
            }
            return new VideoStreamSize(width, height, null);
        }

        /// <summary>
        /// Builds a new array on each call; FindVideoSize searches it in this order.
        /// </summary>
        public static VideoStreamSize[] VALUES
        {
            get
            {
                return new[]
                       {
                           VS_320_240,
                           VS_480_360,
                           VS_640_480,
                           VS_1024_640, VS_800_500, VS_640_400,
                           VS_1024_576, VS_800_450, VS_640_360
                       };
            }
        }
    }
}
