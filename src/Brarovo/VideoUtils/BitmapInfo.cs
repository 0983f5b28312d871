/*
 * Pairs a BitmapInfoHeader with an int array of color entries in one mutable value type with
 * public fields.
 */
namespace Brarovo.VideoUtils
{
    public struct BitmapInfo
    {
        public BitmapInfoHeader bmiHeader;
        /// <summary>
        /// The struct never allocates this array, so in a default BitmapInfo it is null until a
        /// caller assigns one.
        /// </summary>
        public int[] bmiColors;
    }
}
