/*
 * Holds an interval starting at From with an integer Duration and an optional size; SizeMb returns
 * the value given as sizeKb, and null means no size is set.
 */
using System;

namespace Brarovo.VideoUtils.Protocol
{
	public class VideoInterval
	{
		public VideoInterval()
		{			
		}
	
		public VideoInterval(DateTime @from, int duration, long? sizeKb)
		{
			this.from = @from;
			this.duration = duration;
			this.sizeKb = sizeKb;
		}

		private DateTime from;
		public DateTime From
		{
			get { return from; }
			set { from = value; }
		}

		private int duration;
		public int Duration
		{
			get { return duration; }
			set { duration = value; }
		}

		private long? sizeKb;
		public long? SizeMb
		{
			get { return sizeKb; }
			set { sizeKb = value; }
		}
	}
}
