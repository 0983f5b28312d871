namespace Brarovo.VideoUtils.Install
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;

    using log4net;
    using Microsoft.Win32;

    /// <summary>
    /// Finds registered ActiveX controls and installs the D-Link DCS-2121 control from the camera.
    /// </summary>
    public class InstallHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(InstallHelper));

        /// <summary>
        /// The CLSID of AxDcsCliCtrlLib.AxDCSStrmControl.
        /// </summary>
        private const string DLink2121Clsid = "CLSID\\{721700FE-7F0E-49C5-BDED-CA92B7CB1245}";

        /// <summary>
        /// True when key (e.g. "CLSID\\{...}") exists under HKEY_CLASSES_ROOT.
        /// </summary>
        public static bool IsExistCLSID(string key)
        {
            using (var regKey = Registry.ClassesRoot.OpenSubKey(key))
            {
                return regKey != null;
            }
        }

        public static bool IsDLink2121Installed()
        {
            return IsExistCLSID(DLink2121Clsid);
        }

        /// <summary>
        /// Downloads baseUrl + cabName from the camera, unpacks it with expand.exe into a folder of
        /// the user's local application data and registers each control in it with regsvr32. Any
        /// failure (download, a tool missing or exiting non-zero) is thrown to the caller.
        /// </summary>
        public void DoInstallDLink2121(string baseUrl, string cabName)
        {
            Log.Info("Download " + baseUrl + cabName);
            byte[] cab;
            using (var client = new WebClient())
            {
                cab = client.DownloadData(baseUrl + cabName);
            }

            // The registered control is loaded from here later, so the folder is kept.
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Brarovo", Path.GetFileNameWithoutExtension(cabName));
            Directory.CreateDirectory(dir);
            var cabFile = Path.Combine(dir, cabName);
            File.WriteAllBytes(cabFile, cab);

            RunTool("expand.exe", string.Format("\"{0}\" -F:* \"{1}\"", cabFile, dir));
            foreach (var ocx in Directory.GetFiles(dir, "*.ocx"))
            {
                RunTool("regsvr32.exe", string.Format("/s \"{0}\"", ocx));
            }
        }

        private static void RunTool(string fileName, string arguments)
        {
            Log.Info(fileName + " " + arguments);
            using (var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(string.Format("{0} {1} exited with code {2}", fileName, arguments, process.ExitCode));
                }
            }
        }
    }
}
