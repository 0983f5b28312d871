/*
 * Estimates frames per second from a running total of frames, using a sliding window of
 * timestamped samples.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.VideoUtils
{
    internal class FPSCounter
    {
        private List<DateTime> times = new List<DateTime>();
        private List<int> framesList = new List<int>();

        public void Reset()
        {
            times.Clear();
            framesList.Clear();
        }

        /// <summary>
        /// frames is a cumulative count. The first call only records a baseline and returns 0.
        /// Later calls divide the frames gained since the oldest sample by the seconds elapsed, so
        /// 0 then 50 two seconds apart gives 25.
        /// </summary>
        public double GetFps(int frames)
        {
            if (times.Count == 0)
            {
                times.Add(DateTime.Now);
                framesList.Add(frames);
                return 0;
            }

            times.Add(DateTime.Now);
            framesList.Add(frames);
            var fps = (framesList[times.Count - 1] - framesList[0])/(times[times.Count - 1] - times[0]).TotalSeconds;

            // Trimming happens after the rate is computed, so a single estimate can span up to
            // eleven samples.
            if (times.Count > 10)
            {
                times.RemoveAt(0);
                framesList.RemoveAt(0);
            }

            return fps;
        }
    }
}
