/*
 * Holds two XML-serializable device records. DeviceRms is a short id-and-model entry whose
 * equality and hash depend on Id alone. DeviceSettings is a flat set of per-device options.
 */
using System;
using System.Xml.Serialization;
using Brarovo.VideoUtils.Settings;

namespace Brarovo.VideoUtils
{
  [Serializable]
  [XmlRoot("i")]
  public class DeviceRms
  {
    public string Id { get; set; }
    public string Model { get; set; }

    /// <summary>
    /// Two entries with the same Id are equal whatever their Model, so hash sets and dictionary
    /// keys merge them. Id must be non-null, or Equals throws.
    /// </summary>
    public override bool Equals(object obj)
    {
      DeviceRms other = obj as DeviceRms;
      return other != null && this.Id.Equals(other.Id);
    }

    /// <summary>
    /// Hashes only Id so that equal entries always give equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
      return this.Id.GetHashCode();
    }
  }

  [Serializable]
  [XmlRoot("Settings")]
  public class DeviceSettings
  {
    public string Id { get; set; }
    public string Model { get; set; }
    public string javaDriver { get; set; }
    public string javaDevice { get; set; }
    public string friendlyName { get; set; }
    public bool autorun { get; set; }
  }
}
