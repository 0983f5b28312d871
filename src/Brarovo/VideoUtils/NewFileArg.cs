/*
 * Immutable record of a recorded file's path and start time in Unix form; the one-argument
 * constructor stamps the moment of construction from DateTime.Now.
 */
using System;
using Brarovo.Framework.Common;
using Brarovo.VideoUtils;

namespace Brarovo.VideoUtils
{
    // HACK: don't work without MarshalByRefObject!
    public class NewFileArg : MarshalByRefObject
    {
        private readonly string fileName;
        private readonly long startTime;        //Unix time

        public NewFileArg(String fileName, long startTime)
        {
            this.fileName = fileName;
            this.startTime = startTime;
        }

        public NewFileArg(string fileName)
        {
            this.fileName = fileName;
            this.startTime = IPCameraUtils.ToUnixTime(DateTime.Now);
        }

        public string FileName
        {
            get { return fileName; }
        }

        public long StartTime
        {
            get { return startTime; }
        }
    }
}
