/*
 * Lists module versions and prints them one line per module.
 */
using System.Collections.Generic;
using System.Text;

namespace Brarovo.VideoUtils.Protocol
{
	public class VersionInfo
	{

		private List<VersionModuleInfo> modules = new List<VersionModuleInfo>();
		public List<VersionModuleInfo> Modules {
			get { return modules; }
			set { modules = value; }
		}

		public override string ToString()
		{
            StringBuilder sb = new StringBuilder();
			foreach (VersionModuleInfo info in modules){
				sb.AppendFormat("Module: {0}, Version: {1}, Created: {2}", info.ModuleName, info.BuildVersion, info.CreationTime);

				// VideoVersion is appended only when set, so the line ends after Created when it
				// is null or empty; a list with no modules gives an empty string.
				if(!string.IsNullOrEmpty(info.VideoVersion)){
					sb.Append(", VideoVersion: " + info.VideoVersion);
				}
				sb.AppendLine();				
			}
		    return sb.ToString();
		}
	}
}
