/*
 * Holds the command names for the agent's /VideoInfo? query and joins them onto a base URL.
 */
namespace Brarovo.VideoUtils.Protocol
{
	public class ProtocolInfo
	{
		public static readonly string VideoInfo = "/VideoInfo?";

		/**
		 * Commands
		 */
		public static readonly string GetVersion = "version";
		public static readonly string DoUpdate = "update";
        public static readonly string DoUpdateUpdater = "update_updater";
		public static readonly string WorkStatisticForAll = "status_all";
		public static readonly string WorkStatistic = "status";
		public static readonly string RebootComp = "reboot123";
		public static readonly string TestSendEmailError = "send_email_error";
		public static readonly string TestSendEmailCamera = "send_email_camera";
		public static readonly string GetTerminalInfo = "terminal_info";

		public static string CreateCommand(string url, string cmd)
		{
			// This is plain concatenation: base "x" and WorkStatistic give "x/VideoInfo?status",
			// and a base ending in '/' yields a double slash.
			return url + VideoInfo + cmd;
		}
	}
}
