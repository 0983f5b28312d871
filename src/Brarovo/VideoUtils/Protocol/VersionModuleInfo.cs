/*
 * Holds the name, build version, creation time and optional video version of one module;
 * VersionInfo prints these values and skips an empty video version.
 */
using System;


namespace Brarovo.VideoUtils.Protocol
{
	public class VersionModuleInfo
	{
		private string moduleName;
		public string ModuleName 
		{
			get { return moduleName; }
			set { moduleName = value; }
		}

		private DateTime creationTime;
	    public DateTime CreationTime 
		{
			get { return creationTime; }
			set { creationTime = value; }
		}

		private string videoVersion;
		public string VideoVersion 
		{
			get { return videoVersion; }
			set { videoVersion = value; }
		}

		private string buildVersion;
		public string BuildVersion 
		{
			get { return buildVersion; }
			set { buildVersion = value; }
		}
	}
}
