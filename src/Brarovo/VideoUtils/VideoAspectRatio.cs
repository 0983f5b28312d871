/*
 * Three shared aspect ratios, each a width and height pair with a display label; VideoStreamSize
 * appends that label to its size names, as in 640x480 (4:3).
 */
namespace Brarovo.VideoUtils
{
    public class VideoAspectRatio
    {
        public static readonly VideoAspectRatio Ratio4x3 = new VideoAspectRatio(4, 3, "4:3");
        public static readonly VideoAspectRatio Ratio8x5 = new VideoAspectRatio(8, 5, "8:5");
        public static readonly VideoAspectRatio Ratio16x9 = new VideoAspectRatio(16, 9, "16:9");

        private int width;
        private int height;
        private string friendlyName;

        /// <summary>
        /// The label is taken as given and is not built from the two numbers.
        /// </summary>
        public VideoAspectRatio(int width, int height, string friendlyName) 
        {
            this.width = width;
            this.height = height;
            this.friendlyName = friendlyName;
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
    }
}
