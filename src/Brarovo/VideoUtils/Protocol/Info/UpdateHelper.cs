/*
 * Packages an update: each task's file is copied from the source folder into a Temp subfolder, the
 * task list is written beside the files as XML, the folder is zipped, and the archive is copied to
 * dstPath, overwriting it. A missing listed file or a serialization failure returns false; other
 * exceptions propagate. The temp folder is deleted on every exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brarovo.Framework.Common;

namespace Brarovo.VideoUtils.Protocol.Info
{
    public class UpdateHelper
    {
        private string tmpPath;

        public bool CreateUpdate(UpdateTaskList taskList, string srcFolder, string dstPath)
        {
            try
            {
                tmpPath = Path.Combine(srcFolder, "Temp");
                // Leftovers from an earlier run are removed first; File.Copy below does not
                // overwrite, so an existing temp file would throw.
                ClearTmp();
                if (!Directory.Exists(tmpPath))
                {
                    Directory.CreateDirectory(tmpPath);
                }

                var tmpFiles = new List<string>();

                foreach (var task in taskList.Tasks)
                {
                    var srcFile = Path.Combine(srcFolder, task.File);
                    if (!File.Exists(srcFile))
                    {
                        return false;
                    }

                    var tmpFile = Path.Combine(tmpPath, task.File);
                    File.Copy(srcFile, tmpFile);
                    tmpFiles.Add(tmpFile);
                }

                // The list is stored in the archive under UpdateTaskList.UpdateTaskFile, next to
                // the copied files.
                var listPath = Path.Combine(tmpPath, UpdateTaskList.UpdateTaskFile);
                try
                {
                    var xmlFormatter = new System.Xml.Serialization.XmlSerializer(typeof(UpdateTaskList));
                    using (var fs = new FileStream(listPath, FileMode.Create))
                    {
                        xmlFormatter.Serialize(fs, taskList);
                    }
                    
                    tmpFiles.Add(listPath);
                }
                catch (Exception)
                {
                    return false;
                }

                var arhPath = Path.Combine(srcFolder, "Update.zip");
                if (File.Exists(arhPath))
                {
                    File.Delete(arhPath);
                }

                ZipHelper.ZipDir(arhPath, tmpPath);
                File.Copy(arhPath, dstPath, true);
                File.Delete(arhPath);
            }
            finally
            {
                ClearTmp();
            }

            return true;
        }

        private void ClearTmp()
        {
            // Cleanup failures are swallowed so they cannot replace the method's result or
            // exception.
            if (!string.IsNullOrEmpty(tmpPath) && Directory.Exists(tmpPath))
            {
                try
                {
                    Directory.Delete(tmpPath,true);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
