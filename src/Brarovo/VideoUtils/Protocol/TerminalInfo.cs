/*
 * Gathers a snapshot of the local machine: time, base UTC offset, computer and host names, IP
 * addresses, whether a network is present, the user, and the size of each local disk. Create fills
 * a TerminalInfo, with GetDiskInfos adding one DiscInfo per local disk. ToString gives one summary
 * line followed by a line listing the disks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Management;
using System.Windows.Forms;
using log4net;

namespace Brarovo.VideoUtils.Protocol
{
    public class DiscInfo
    {
        public string Name { get; set; }
        public long FreeSizeMb { get; set; }
        public long TotalSizeMb { get; set; }

        public override string ToString()
        {
            // Sizes print in whole GB through integer division: 5000 MB free of 10240 MB gives
            // "C:\=4/10".
            return string.Format("{0}={1}/{2}", Name, FreeSizeMb/1024, TotalSizeMb/1024);
        }
    }

    public class TerminalInfo
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(TerminalInfo));

        public DateTime Now { get; set; }
        public int UtcOffset { get; set; }

        public string ComputerName { get; set; }
        public string HostName { get; set; }
        public string IPs { get; set; }
        public string Network { get; set; }
        public string UserDomainName { get; set; }
        public string UserName { get; set; }

        public List<DiscInfo> Discs { get; set; } 

        public static TerminalInfo Create()
        {
            var info = new TerminalInfo
                {
                    Now = DateTime.Now
                };
            // Now is set before the try, so a failure partway is logged and the fields not yet
            // filled stay null or zero, while the object is still returned.
            try
            {
                info.ComputerName = SystemInformation.ComputerName;
                // Only whole hours of the base offset count, so daylight saving is not included
                // and +05:30 gives 5.
                info.UtcOffset = TimeZoneInfo.Local.BaseUtcOffset.Hours;

                var hostName = Dns.GetHostName();
                info.HostName = hostName;

                info.IPs = string.Join(",", Dns.GetHostEntry(hostName).AddressList.Select(i => i.ToString()).ToArray());
                info.Network = SystemInformation.Network.ToString();
                info.UserDomainName = SystemInformation.UserDomainName;
                info.UserName = SystemInformation.UserName;
                info.Discs = GetDiskInfos();
            }
            catch(Exception e)
            {
                Log.Error("Failed creat" ,e);
            }
            return info;
        }

        public static List<DiscInfo> GetDiskInfos()
        {
            var discList = new List<DiscInfo>();
            var drives = Environment.GetLogicalDrives();
            foreach (var drive in drives)
            {
                string driveType;
                // "C:\" becomes the WMI key deviceid="C:", and only drives whose DriveType is 3, a
                // local disk, are kept.
                using (var diskManOb = new ManagementObject("win32_logicaldisk.deviceid=\"" + drive.Replace(":\\", "") + ":\""))
                    driveType = diskManOb["DriveType"].ToString();
                if (driveType != "3") continue;

                ulong fb;
                ulong ftb;
                ulong fab;

                // Drives where the call fails are skipped; fab and ftb bytes are divided by
                // 1048576 into whole MB, so 3221225472 gives 3072.
                if (IPCameraUtils.GetDiskFreeSpaceEx(drive, out fab, out ftb, out fb))
                {
                    discList.Add(new DiscInfo
                    {
                        FreeSizeMb = (long) (fab/1048576),
                        TotalSizeMb = (long) (ftb/1048576),
                        Name = drive
                    });
                }
            }
            return discList;
        }

        public override string ToString()
        {
            return string.Format("Date={0}, UtcOffset={1}, ComputerName={2}, HostName={3}, IPs={4}, UserDomainName={5}, UserName={6}" + 
                Environment.NewLine + "Discs: {7}", Now, UtcOffset, ComputerName, HostName, IPs, UserDomainName, UserName,
                Discs == null ? string.Empty : string.Join(", ", Discs.Select(i=>i.ToString()).ToArray()));
        }
    }
}
