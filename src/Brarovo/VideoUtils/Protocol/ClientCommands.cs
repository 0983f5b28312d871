/*
 * Builds the request strings of the video protocol and maps stored device settings to the
 * connection record sent to clients. Each command name goes after VideoProtocolCmd, so a request
 * reads like /VideoProtocol?cmd=get_video2&id=... CreateCommand prefixes a base URL.
 * CreateGetVideo and CreateGetVideoFilesInfo return only the relative path, so the caller must
 * prepend the host.
 */
using System;
using log4net;
using System.Xml.Serialization;
using System.Text;
using Brarovo.VideoUtils.Settings;

namespace Brarovo.VideoUtils.Protocol
{
  static public class ClientCommands
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(ClientCommands));

    public static readonly string GetEncoderInfo = "get_encoder_info";
    public static readonly string GetVideo = "get_video";
    public static readonly string GetVideo2 = "get_video2";
    public static readonly string GetVideoFilesInfo = "get_video_files_info";
    public static readonly string GetVideoFilesZipped = "get_video_files_zipped";
    public static readonly string GetDevicesList = "get_devices_list";
    public static readonly string TestStorage = "test_storage";
    public static readonly string RebuildStorage = "rebuild_storage";
    public static readonly string GetFullAgentLOG = "get_full_agent_log";
    public static readonly string GetVideoLocal = "get_video_local";

    public static readonly string StorageCfgCmd = "/storagecfg-0-0-0-0-0";
    public static readonly string VideoStorageListCmd = "/storegelist-0-0-0-0-0";
    public static readonly string VideoProtocolCmd = "/VideoProtocol?cmd=";


    /// <summary>
    /// Plain concatenation: CreateCommand(u, GetDevicesList) gives u +
    /// "/VideoProtocol?cmd=get_devices_list". A url ending in a slash therefore yields a double
    /// slash.
    /// </summary>
    public static string CreateCommand(string url, string cmd)
    {
      return url + VideoProtocolCmd + cmd;
    }


    /// <summary>
    /// Always sends get_video2 rather than get_video. id, from and to are always present, and each
    /// optional parameter is added only when given. For example, from=100, to=200, baudrate=512, an
    /// empty resolution and no fps give a string ending in
    /// &amp;id=&lt;guid&gt;&amp;from=100&amp;to=200&amp;baudrate=512. Values are inserted without
    /// URL escaping.
    /// </summary>
    public static string CreateGetVideo(Guid id, long from, long to, int? baudrate, string resolution, int? fps)
    {
      StringBuilder str = new StringBuilder(VideoProtocolCmd + GetVideo2);
      str.AppendFormat("&id={0}&from={1}&to={2}", id, from, to);

      if (baudrate != null)
      {
        str.AppendFormat("&baudrate={0}", baudrate.Value);  //  Kbit/sec
      }
      if (!String.IsNullOrEmpty(resolution))
      {
        str.AppendFormat("&resolution={0}", resolution);
      }

      if (fps != null)
      {
        str.AppendFormat("&fps={0}", fps.Value);  //  кадров в сек.
      }
      return str.ToString();
    }

    /// <summary>
    /// Uses the same id/from/to layout as CreateGetVideo, with no optional parameters.
    /// </summary>
    public static string CreateGetVideoFilesInfo(Guid id, long from, long to)
    {
      StringBuilder str = new StringBuilder(VideoProtocolCmd + GetVideoFilesInfo);
      str.AppendFormat("&id={0}&from={1}&to={2}", id, from, to);
      return str.ToString();
    }


    /// <summary>
    /// Fills the wire record according to the runtime type of settings. IP camera settings fill the
    /// camera fields, and video driver settings fill DevicePath and Port. Any other type returns
    /// null and drops the record already built. The id argument is applied only in the two matched
    /// branches.
    /// </summary>
    public static VideoConnectionInfo Convert(DeviceSettings settings, Guid id)
    {
      VideoConnectionInfo connection = new VideoConnectionInfo
      {
        FriendlyName = settings.friendlyName
      };

      if (settings is IPCameraSettings)
      {
        IPCameraSettings settingsCam = settings as IPCameraSettings;

        connection.Id = id;
        connection.IpCameraUrl = settingsCam.CameraIP;
        connection.IpCameraName = settingsCam.ModelName;
        connection.IpCameraLogin = settingsCam.Login;
        connection.IpCameraPassword = settingsCam.Password;
        connection.IpCameraExtraSettints = settingsCam.XmlExtraSettings;
        // A non-empty configured external URL wins; otherwise the generated one is sent.
        connection.ExternalCameraUrl = !string.IsNullOrEmpty(settingsCam.ExternalCameraUrl) ? settingsCam.ExternalCameraUrl : settingsCam.GeneratedExternalCameraUrl;
        connection.XmlExtraSettingsType = settingsCam.XmlExtraSettingsType;

        return connection;
      }
      else if (settings is VideoDriverSettings)
      {
        VideoDriverSettings settingsDriver = settings as VideoDriverSettings;

        connection.Id = id;
        connection.DevicePath = settingsDriver.DevicePath;
        // Port is a string on the wire, so the number is converted here.
        connection.Port = settingsDriver.PortNumber.ToString();

        return connection;
      }
      return null;
    }


  }







}
