/*
 * Describes the state of recording drivers as plain get/set records. DriverStatisticList wraps a
 * list of DriverStatistic entries. Each entry gives a driver's id, whether it works and is saving
 * now, audio, resolution, codec, the intervals already saved and when the record was made.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.VideoUtils.Protocol
{
  public class DriverStatisticList
  {
    /// <summary>
    /// Starts as an empty list, so Drivers is non-null until a caller assigns something else.
    /// </summary>
    private List<DriverStatistic> drivers = new List<DriverStatistic>();

    public List<DriverStatistic> Drivers
    {
      get { return drivers; }
      set  { drivers = value; }
    }
  }

  public class DriverStatistic
  {
    private Guid id;
    private bool nowSave;
    private bool driverWork;
    private bool audio;
    private String resolution;
    private String codec;

    private DateTime requestTime;

    /// <summary>
    /// Empty by default, so Saved is non-null unless replaced.
    /// </summary>
    private List<VideoInterval> saved = new List<VideoInterval>();

    /// <summary>
    /// Leaves every field at its default: Id is Guid.Empty and RequestTime is DateTime.MinValue
    /// until they are set.
    /// </summary>
    public DriverStatistic()
    {
    }

    public DriverStatistic(Guid id, bool driverWork)
    {
      this.id = id;
      this.driverWork = driverWork;
      // Stamped with local machine time, not UTC.
      this.requestTime = DateTime.Now;
    }

    public Guid Id
    {
      get { return id; }
      set { id = value; }
    }

    public bool NowSave
    {
      get { return nowSave; }
      set { nowSave = value; }
    }

    public bool DriverWork
    {
      get { return driverWork; }
      set { driverWork = value; }
    }


    public List<VideoInterval> Saved
    {
      get { return saved; }
      set { saved = value; }
    }

    public bool Audio
    {
      get { return audio; }
      set { audio = value; }
    }

    public string Resolution
    {
      get { return resolution; }
      set { resolution = value; }
    }

    public string Codec
    {
      get { return codec; }
      set { codec = value; }
    }

    public DateTime RequestTime
    {
      get { return requestTime; }
      set { requestTime = value; }
    }
  }
}
