/*
 * DoSynchronizeTime reads the camera clock from date.cgi and parses it only in the fixed
 * invariant-culture format. It compares that time with local time and sets the camera to local
 * time when they differ by at least accuracyTime. DoRestart calls restart.cgi and returns its
 * response text, and GetRtspUrl builds the stream address. All HTTP calls go through
 * IPCameraUtils.SendGet with the camera's credentials.
 */
using System;
using System.Globalization;
using System.Text;
using log4net;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
  /// <summary>
  /// Restart and clock sync of Axis cameras over the VAPIX HTTP CGIs.
  /// </summary>
  public class AxisCameraUtils : ICameraUtils
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(AxisCameraUtils));
    private const string DateTimeFormat = "MMM d, yyyy HH:mm:ss"; //format Oct 13, 2005 12:34:56

    public void DoSynchronizeTime(IPCameraSettings config, TimeSpan accuracyTime)
    {
      var response = IPCameraUtils.SendGet(string.Format("http://{0}/axis-cgi/date.cgi?action=get", config.CameraIP), config.Login, config.Password);

      Log.Debug("Response: " + response);

      DateTime date;
      // Trim drops surrounding whitespace such as a trailing newline; any other format only logs a
      // warning and leaves the clock alone.
      if (!DateTime.TryParseExact(response.Trim(), DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
      {
        Log.Warn("Unknown date: " + response);
        return;
      }

      var now = DateTime.Now;
      // Duration makes the difference absolute: a camera 90 s ahead or behind both exceed a 60 s
      // accuracy.
      var diff = (now - date).Duration();
      Log.DebugFormat("accuracyTime: {0}, duration: {1}", accuracyTime, diff);

      // Only a strictly smaller difference counts as accurate; an exact match of accuracyTime
      // still sets the clock.
      if (diff < accuracyTime)
      {
        Log.Info("Time is accurate, duration: " + diff);
        return;
      }

      // Local wall-clock fields to whole seconds; no time zone is sent.
      var request = string.Format(
        "http://{0}/axis-cgi/date.cgi?action=set&year={1}&month={2}&day={3}&hour={4}&minute={5}&second={6}",
        config.CameraIP, now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
      Log.Info("Send: " + request);
      response = IPCameraUtils.SendGet(request, config.Login, config.Password);
      Log.Debug("Response: " + response);
    }

    public static string GetRtspUrl(IPCameraSettings cfg)
    {
      var sb = new StringBuilder();
      sb.Append("rtsp://");
      // Credentials are embedded only when Login is non-empty; the password is appended as is,
      // even when empty, without URL escaping.
      if (!string.IsNullOrEmpty(cfg.Login))
      {
        sb.Append(cfg.Login);
        sb.Append(":");
        sb.Append(cfg.Password);
        sb.Append("@");
      }
      sb.Append(cfg.CameraIP);
      sb.Append("/axis-media/media.amp");

      return sb.ToString();
    }

    public string DoRestart(IPCameraSettings config)
    {
      var url = string.Format("http://{0}/axis-cgi/restart.cgi", config.CameraIP);

      Log.Info("Restart camera: " + url);
      return IPCameraUtils.SendGet(url, config.Login, config.Password);
    }
  }
}
