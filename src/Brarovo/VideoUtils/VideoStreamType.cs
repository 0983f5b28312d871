/*
 * Stream formats as id and name pairs. The ids 0 to 5 are kept in constants that settings compare
 * against through Id, and Parse maps an id back to the shared instance.
 */
using System.Linq;

namespace Brarovo.VideoUtils
{
    public class VideoStreamType
    {
        /// <summary>
        /// The ids are compile-time constants, so these initialisers get their values whatever the
        /// declaration order.
        /// </summary>
        public static readonly VideoStreamType StreamAxisMJpeg = new VideoStreamType(AxisMJpeg, "AxisMJpeg");
        public static readonly VideoStreamType StreamMJpeg = new VideoStreamType(MJpeg, "MJpeg");
        public static readonly VideoStreamType StreamMpeg2 = new VideoStreamType(Mpeg2, "Mpeg2");
        public static readonly VideoStreamType StreamMpeg4 = new VideoStreamType(Mpeg4, "Mpeg4");
        public static readonly VideoStreamType StreamH264 = new VideoStreamType(H264, "H.264");
        public static readonly VideoStreamType StreamMms = new VideoStreamType(Mms, "Mms");

        public const int AxisMJpeg = 0;
        public const int MJpeg = 1;
        public const int Mpeg2 = 2;
        public const int Mpeg4 = 3;
        public const int H264 = 4;
        public const int Mms = 5;

        private readonly string name;
        private readonly int id;

        /// <summary>
        /// Leaves id 0, the same id as StreamAxisMJpeg, with a null name.
        /// </summary>
        public VideoStreamType()
        {
        }

        public VideoStreamType(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public int Id
        {
            get { return id; }
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// An unknown id gives a new instance named Unknown: followed by the id, so 7 gives
        /// Unknown: 7 and the result is never null.
        /// </summary>
        public static VideoStreamType Parse(int id)
        {
            foreach (VideoStreamType videoStreamType in VALUES.Where(v => v.id == id))
            {
                return videoStreamType;
            }
            return new VideoStreamType(id, "Unknown: "+id);
        }

        public static VideoStreamType[] VALUES
        {
            get { return new[] { StreamAxisMJpeg, StreamMJpeg, StreamMpeg2, StreamMpeg4, StreamH264, StreamMms }; }
        }
    }
}
