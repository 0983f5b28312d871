/*
 * Defines the XML transfer types of the video protocol: file info, encoder and connection details,
 * storage configuration with its defaults, and scheduled HTTP tasks. Eight of these types share
 * the root element name "root", so the element name alone does not identify the type.
 * VideoConnectionInfo carries behaviour: GetUrl picks the address to open by falling back from the
 * external URL, to an older URL kept in the extra settings, to the camera URL. VideoStorageCfgList
 * gathers the per-device storage configs together with notification, proxy and periodic-task
 * settings.
 */
using Brarovo.VideoUtils.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Brarovo.VideoUtils.Protocol
{
  [Serializable]
  [XmlRoot("root")]
  public class VideoFilesList
  {
    /// <summary>
    /// Holds a single VideoFileInfo, not a collection.
    /// </summary>
    public VideoFileInfo files { get; set; }
  }

  [Serializable]
  [XmlRoot("root")]
  public class VideoFileInfo
  {
    public string strFile { get; set; }
    public string strDevicePath { get; set; }
    public string strFilePath { get; set; }
    public long timeBegin { get; set; }
    public long timeEnd { get; set; }
  }


  /*
   *  Возможные варианты около MMC протокола.
   *  Если работаем напрямую то файл и порт = 0,
   *  Если есть файл(ы) то файл = число и порт = 0,
   *  Если видео раздается через сервер то файл = -1 и порт > 0
   *  т.е. по файлу можно определить, через что раздается видео
    */

  [Serializable]
  [XmlRoot("root")]
  public class VideoMmsResponce
  {
    public int files { get; set; }
    public int port { get; set; }
  }

  [Serializable]
  [XmlRoot("root")]
  public class VideoEncoderInfo
  {
    public string Encoder { get; set; }
    public string EncoderArg { get; set; }

    public string EncoderVideoCodec { get; set; }
    public string EncoderAudioCodec { get; set; }
  }

  [Serializable]
  [XmlRoot("root")]
  public class VideoConnectionInfoList
  {
    public List<VideoConnectionInfo> Devices { get; set; }
  }

  [Serializable]
  [XmlRoot("root")]
  public class VideoConnectionInfo
  {
    /// <summary>
    /// These XmlElement names are the XML names, including the ipCameraExtraSettints spelling;
    /// renaming one changes both what is written and what is read.
    /// </summary>
    [XmlElement("id")]
    public Guid Id { get; set; }

    [XmlElement("friendlyName")]
    public string FriendlyName { get; set; }

    [XmlElement("port")]
    public string Port { get; set; }

    [XmlElement("ipCameraURL")]
    public string IpCameraUrl { get; set; }

    [XmlElement("ipCameraName")]

    public string IpCameraName { get; set; }
    [XmlElement("ipCameraLogin")]
    public string IpCameraLogin { get; set; }

    [XmlElement("devicePath")]
    public string DevicePath { get; set; }

    [XmlElement("ipCameraPassword")]
    public string IpCameraPassword { get; set; }

    [XmlElement("ipCameraExtraSettints")]
    public string IpCameraExtraSettints { get; set; }

    [XmlElement("externalCameraURL")]
    public string ExternalCameraUrl { get; set; }

    [XmlElement("xmlExtraSettingsType")]
    public string XmlExtraSettingsType { get; set; }

    /// <summary>
    /// The text form is just FriendlyName, and it is null when that is unset.
    /// </summary>
    public override string ToString()
    {
      return FriendlyName;
    }

    /// <summary>
    /// Order of preference: a non-empty ExternalCameraUrl, then a URL that ReadOldExternalCameraUrl
    /// extracts from IpCameraExtraSettints, then IpCameraUrl. For example, with no external URL and
    /// extra settings that yield nothing, the camera URL is returned.
    /// </summary>
    public string GetUrl()
    {
      if (!string.IsNullOrEmpty(ExternalCameraUrl))
      {
        return ExternalCameraUrl;
      }
      else
      {
        string url = IPCameraSettings.ReadOldExternalCameraUrl(IpCameraExtraSettints);

        return !string.IsNullOrEmpty(url) ? url : IpCameraUrl;
      }
    }
  }

  [Serializable]
  [XmlRoot("root")]
  public class VideoCountInfo
  {
    public int result { get; set; }

    public List<string> files { get; set; }
  }

  /// <summary>
  /// Has no XmlRoot of its own; VideoStorageCfgList writes each instance as an "i" element.
  /// </summary>
  [Serializable]
  public class VideoStorageCfg
  {
    private string storagePath;
    /// <summary>
    /// Путь, по которому сохраняется видео.
    /// </summary>
    [XmlElement("StoragePath")]
    public string StoragePath
    {
      get { return storagePath; }
      set { storagePath = value; }
    }

    /// <summary>
    /// The default of 2592000 seconds is 30 days (30 × 86400).
    /// </summary>
    private long storageTime = 2592000L;
    /// <summary>
    /// Время, через которое видео удаляется в секундах.
    /// </summary>
    [XmlElement("StorageTimeSec")]
    public long StorageTime
    {
      get { return storageTime; }
      set { storageTime = value; }
    }

    /// <summary>
    /// The default of 5120 MB is 5 GB.
    /// </summary>
    private long minFreeDisc = 5120L;
    /// <summary>
    /// Мин. объем диска - размер, после указанной величины которого идет удаление файлов.
    /// </summary>
    [XmlElement("MinFreeDiscMb")]
    public long MinFreeDisc
    {
      get { return minFreeDisc; }
      set { minFreeDisc = value; }
    }

    /// <summary>
    /// No initializer, so the value is 0 unless set.
    /// </summary>
    private long maxStorage;
    /// <summary>
    /// Максимальный размер занимаемого видео на локальном диске.
    /// </summary>
    [XmlElement("MaxStorageMb")]
    public long MaxStorage
    {
      get { return maxStorage; }
      set { maxStorage = value; }
    }

    private string videoDevicePath;
    /// <summary>
    /// (разработчикам) Имя устройства. Не переименовывать, могут слететь настройки.
    /// </summary>
    [XmlElement("VideoDriver")]
    public string VideoDevicePath
    {
      get { return videoDevicePath; }
      set { videoDevicePath = value; }
    }

    long itemStatus;
    /// <summary>
    /// (разработчикам) Статус видео-устройства.
    /// </summary>
    [XmlElement("ItemStatus")]
    public long ItemStatus
    {
      get { return itemStatus; }
      set { itemStatus = value; }
    }

    /// <summary>
    /// Has no XmlElement attribute, so it is written under its property name; the default is 30
    /// minutes.
    /// </summary>
    int fileSaveTime = 30;
    /// <summary>
    /// (разработчикам) Дольше этого времени не сохраняем. (мин)
    /// </summary>
    public int FileSaveTime
    {
      get { return fileSaveTime; }
      set { fileSaveTime = value; }
    }

    /// <summary>
    /// Lists every field for logging; the id= label shows videoDevicePath.
    /// </summary>
    public override string ToString()
    {
      return string.Format("StoragePath={0}, StorageTime={1}, MinFreeDisc={2}, MaxStorage={3}, id={4}, status={5}, FileSaveTime={6}", storagePath, storageTime, minFreeDisc, maxStorage, videoDevicePath, itemStatus, this.FileSaveTime);
    }

    /// <summary>
    /// Names the values 0, 1 and 2. ItemStatus itself is a long, so comparing the two needs a cast.
    /// </summary>
    public enum StorageItemStatus
    {
      ActiveToWrite = 0,
      Store = 1,
      DeleteFiles = 2
    };
  }

  [Serializable]
  [XmlRoot("root")]
  public class VideoStorageCfgList
  {
    /// <summary>
    /// Unlike the other members this list starts null, which ToString guards against. Through
    /// XmlElement("i") each config is a repeated "i" element directly under root, with no wrapper.
    /// </summary>
    private List<VideoStorageCfg> configs;
    [XmlElement("i")]
    public List<VideoStorageCfg> Configs
    {
      get { return configs; }
      set { configs = value; }
    }

    private NotificationConfig notification = new NotificationConfig();

    public NotificationConfig Notification
    {
      get { return notification; }
      set { notification = value; }
    }

    private List<HttpTask> periodicalTasks = new List<HttpTask>();
    public List<HttpTask> PeriodicalTasks
    {
      get { return periodicalTasks; }
      set { periodicalTasks = value; }
    }


    public ProxyConfig ProxyConfig { get; set; }

    /// <summary>
    /// ProxyConfig gets an instance here, so, like Notification and PeriodicalTasks, it is non-null
    /// after construction unless set to null.
    /// </summary>
    public VideoStorageCfgList()
    {
      ProxyConfig = new ProxyConfig();
    }

    /// <summary>
    /// Includes only Configs, joined with "; ", and Notification; PeriodicalTasks and ProxyConfig
    /// are left out.
    /// </summary>
    public override string ToString()
    {
      var str = new System.Text.StringBuilder();
      if (Configs != null)
      {
        str.AppendLine("Config: ");
        str.Append(System.String.Join("; ", Configs.Select(i => i.ToString()).ToArray()));
        str.AppendLine();
      }
      if (Notification != null)
      {
        str.AppendLine("Notification: " + Notification?.ToString());
      }
      return str.ToString();
    }
  }

  [Serializable]
  public class PluginsInfo
  {
    public List<PluginInfo> Plugins { get; set; }
  }

  [Serializable]
  public class PluginInfo
  {
    public string TypeName { get; set; }
    public VideoDriverType DriverType { get; set; }
  }

  public class HttpTask
  {
    /// <summary>
    /// Defaults to 4 hours.
    /// </summary>
    private TimeSpan time = new TimeSpan(4, 0, 0);

    public string Url { get; set; }
    public string Login { get; set; }
    public string Password { get; set; }

    /// <summary>
    /// Hidden from the serializer because TimeXml carries the value.
    /// </summary>
    [XmlIgnore]
    public TimeSpan Time
    {
      get
      {
        return time;
      }
      set
      {
        time = value;
      }
    }

    /// <summary>
    /// Time as an XML duration (PT4H), since XmlSerializer writes a TimeSpan as an empty element;
    /// an empty element, as older writers left it, reads as zero.
    /// </summary>
    [XmlElement("Time")]
    public string TimeXml
    {
      get { return System.Xml.XmlConvert.ToString(time); }
      set { time = string.IsNullOrEmpty(value) ? TimeSpan.Zero : System.Xml.XmlConvert.ToTimeSpan(value); }
    }

    /// <summary>
    /// Defaults to 24.
    /// </summary>
    int periodHour = 24;
    public int PeriodHour
    {
      get
      {
        return periodHour;
      }
      set
      {
        periodHour = value;
      }
    }
  }


  /// <summary>
  /// Groups a device's local recording files with the default and device paths. Each LocalFileInfo
  /// carries a name, a From/To pair, a start date and a duration.
  /// </summary>
  public class LocalFilesInfo
  {
    public string DefaultPath { get; set; }
    public string DevicePath { get; set; }
    public List<LocalFileInfo> Files { get; set; }
  }

  public class LocalFileInfo
  {
    public string FileName { get; set; }
    public long From { get; set; }
    public long To { get; set; }
    public DateTime FileStartDate { get; set; }
    public double Duration { get; set; }
  }

}
