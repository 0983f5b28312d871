/*
 * One update entry: a file name, taken relative to the source folder when UpdateHelper packs it,
 * and its destination path; the public properties and parameterless constructor let XmlSerializer
 * read and write it.
 */
using System;
namespace Brarovo.VideoUtils.Protocol.Info
{
    [Serializable]
    public class UpdateTask
    {
        public static readonly string DstExePath = "%EXE_PATH%";

        private string file;

        private string dstPath;

        public UpdateTask() { }

        public UpdateTask(string file, string dstPath)
        {
            this.file = file;
            this.dstPath = dstPath;
        }

        public string File
        {
            get { return file; }
            set { file = value; }
        }

        public string DstPath
        {
            get { return dstPath; }
            set { dstPath = value; }
        }

    }
}
