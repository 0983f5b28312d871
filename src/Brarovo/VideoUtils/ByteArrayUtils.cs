/*
 * Byte-sequence matching helpers. Compare tests whether needle occurs at one given position of the
 * array. Find returns the first position where needle occurs inside a bounded window of the array,
 * or -1 if it does not occur there.
 */
namespace Brarovo.VideoUtils
{
    internal class ByteArrayUtils
    {
        /// <summary>
        /// Checks needle.Length bytes starting at startIndex, so the caller must make sure that
        /// many bytes exist from there.
        /// </summary>
        public static bool Compare(byte[] array, byte[] needle, int startIndex)
        {
            int needleCount = needle.Length;

            for (int i = 0, arrayIndex = startIndex; i < needleCount; ++i, ++arrayIndex)
            {
                if (array[arrayIndex] != needle[i])
                {
                    return false;
                }
            }

            return true;
        }

        public static int Find(byte[] array, byte[] needle, int startIndex, int count)
        {
            int needleCount = needle.Length;
            int foundIndex;

            // The window is array[startIndex, startIndex + count), and the loop ends once it holds
            // fewer bytes than the needle.
            while ((count >= needleCount) && (startIndex >= 0))
            {
                // look for the first element
                foundIndex = System.Array.IndexOf<byte>(array, needle[0], startIndex, count - needleCount + 1);
                if (foundIndex == -1)
                {
                    // current element was not found, so needle was not found
                    return -1;
                }

                // check for needle
                int i, j;

                for (i = 0, j = foundIndex; i < needleCount; ++i, ++j)
                {
                    if (array[j] != needle[i])
                    {
                        break;
                    }
                }

                // check if needle was found
                if (i == needleCount)
                {
                    // needle was found
                    return foundIndex;
                }

                // recalculate number of left elements
                count -= foundIndex - startIndex + 1;
                // Together with the count update above, this resumes one byte past the false
                // match. With startIndex 0, count 10 and a false match at 2, count becomes 7 and
                // the search restarts at 3, so the window still ends at 10.
                startIndex = foundIndex + 1;
            }

            return -1;
        }
    }
}
