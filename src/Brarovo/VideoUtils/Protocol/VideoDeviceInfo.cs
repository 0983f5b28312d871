namespace Brarovo.VideoUtils.Protocol
{
  /// <summary>
  /// Информация по устройству.
  /// </summary>
  public class VideoDeviceInfo
  {
    /// <summary>
    /// Both fields start as null and change only through their setters. No value is checked.
    /// </summary>
    private string friendlyName = null;
    /// <summary>
    /// Имя устройства.
    /// </summary>
    public string FriendlyName
    {
      get
      {
        return friendlyName;
      }
      set
      {
        friendlyName = value;
      }
    }

    private string devicePath = null;
    /// <summary>
    /// Путь прописанный в реестре windows.
    /// </summary>
    public string DevicePath
    {
      get
      {
        return devicePath;
      }
      set
      {
        devicePath = value;
      }
    }
  }
}
