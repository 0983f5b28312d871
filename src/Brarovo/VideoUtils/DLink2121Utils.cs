/*
 * Talks to the camera's HTTP CGI interface to synchronize its clock, reboot it and build its RTSP
 * stream address. DoSynchronizeTime reads the camera time, compares it with the local clock and
 * sets it again when it drifts too far. The gap the camera showed after the previous set is kept
 * in rebootTime and widens later tolerance checks.
 */
using System;
using System.Linq;
using System.Text;
using log4net;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
  public class DLink2121Utils : ICameraUtils
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(DLink2121Utils));
    private const string DateFormat = "yyyy-MM-dd";
    private const string TimeFormat = "HH:mm:ss";

    /// <summary>
    /// Absolute gap between local time at the last set and the time the camera then reported; null
    /// until a set gets a parseable reply.
    /// </summary>
    private TimeSpan? rebootTime;

    /// <summary>
    /// Example: accuracyTime 5 s and a camera 30 s off on the first run: the clock is set to now+10
    /// s; if the reply reports that value, rebootTime becomes 10 s, so the next check tolerates 15
    /// s and the next set targets now+10 s. Nothing happens when the reply lacks a parseable date
    /// and time.
    /// </summary>
    public void DoSynchronizeTime(IPCameraSettings config, TimeSpan accuracyTime)
    {
      var response = IPCameraUtils.SendGet(string.Format("http://{0}/config/datetime.cgi?", config.CameraIP), config.Login, config.Password);

      Log.Debug("Response: " + response);

      var date = GetDateTime(response);
      if (!date.HasValue)
      {
        return;
      }

      var now = DateTime.Now;
      var diff = (now - date.Value).Duration();
      if (rebootTime.HasValue)
      {
        accuracyTime = accuracyTime.Add(rebootTime.Value);
      }

      Log.DebugFormat("accuracyTime: {0}, duration: {1}", accuracyTime, diff);

      if (diff < accuracyTime)
      {
        Log.Info("Time is accurate, duration: " + diff);
        return;

      }

      var setTime = rebootTime.HasValue ? now.Add(rebootTime.Value) : now.AddSeconds(10); //Плюс 10 секунд для того, что бы рестарт точно прошел

      var request = string.Format(
        "http://{0}/config/datetime.cgi?method=2&timezone={1}&date={2}&time={3}&dstenable=no&dstauto=no&offset={4}",
        config.CameraIP,
        46,
        setTime.ToString(DateFormat),
        setTime.ToString(TimeFormat),
        "-1:00");
      Log.Info("Send: " + request);
      response = IPCameraUtils.SendGet(request, config.Login, config.Password);
      Log.Debug("Response: " + response);

      var date2 = GetDateTime(response);
      if (date2.HasValue)
      {
        rebootTime = (date2.Value - now).Duration();
      }
    }

    /// <summary>
    /// Parses "key=value" lines, skipping lines with no '=' or more than one, and combines the
    /// "date" and "time" values. Returns null for an empty reply or a missing key; a duplicate key
    /// or a malformed value throws.
    /// </summary>
    private static DateTime? GetDateTime(string response)
    {
      if (string.IsNullOrEmpty(response))
      {
        return null;
      }

      var values = response.Split('\n').Select(r => r.Split('=')).Where(t => t.Length == 2).ToDictionary(t => t[0], t => t[1].TrimEnd('\r'));
      string item;
      if (!values.TryGetValue("date", out item)) //format 2014-09-25
      {
        return null;
      }

      var date = DateTime.ParseExact(item, DateFormat, null);
      if (!values.TryGetValue("time", out item))
      {
        return null;
      }

      var time = DateTime.ParseExact(item, TimeFormat, null); //format 13:21:24
      date = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
      Log.Info("Date: " + date);
      return date;
    }

    public static string GetRtspUrl(IPCameraSettings cfg)
    {
      var sb = new StringBuilder();
      sb.Append("rtsp://");
      if (!string.IsNullOrEmpty(cfg.Login))
      {
        sb.Append(cfg.Login);
        sb.Append(":");
        sb.Append(cfg.Password);
        sb.Append("@");
      }
      sb.Append(cfg.CameraIP);
      sb.Append("/play1.sdp");


      return sb.ToString();
    }

    /// <summary>
    /// Returns the camera's raw reply to the reboot request.
    /// </summary>
    public string DoRestart(IPCameraSettings config)
    {
      var url = string.Format("http://{0}/config/system_reboot.cgi?reboot=go", config.CameraIP);

      Log.Info("Restart camera: " + url);
      return IPCameraUtils.SendGet(url, config.Login, config.Password);
    }
  }
}
