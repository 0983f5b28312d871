/*
 * Carries a set of device id strings under "root", one "device" element per id with no wrapper.
 * Because the ids sit in a HashSet, duplicates collapse.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Brarovo.VideoUtils.Protocol
{
  /// <summary>
  /// Класс, который хранит список девайсов.
  /// </summary>
  [Serializable]
  [XmlRootAttribute("root")]
  public class VideoDevicesList
  {
    private HashSet<string> deviceIds = new HashSet<string>();

    [XmlElement("device")]
    public HashSet<string> DeviceIds
    {
      get
      {
        return deviceIds;
      }
      set
      {
        deviceIds = value;
      }
    }
  }
}
