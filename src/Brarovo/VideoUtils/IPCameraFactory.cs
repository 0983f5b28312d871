/*
 * Maps camera settings to driver, view and utility objects by comparing model name, driver name
 * and stream type against VideoDriverType and VideoStreamType values. Create and CreateView pick a
 * class through an ordered chain of checks, so earlier checks win. The restart and time-sync
 * helpers lazily create an ICameraUtils that the caller keeps through a ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using log4net;
using Brarovo.Framework.Common;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
    public class IPCameraFactory
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IPCameraFactory));

        /// <summary>
        /// The model check comes first, so the DLink_DCS950 model gets DLink950 whatever its driver
        /// name; every other case goes by driver name alone. Any driver not listed, such as
        /// MjpegStream, throws with the model and driver in the message.
        /// </summary>
        public static IIPCamera Create(String driverName, String modelName)
        {
            if (modelName == VideoDriverType.DLink_DCS950.ModelName)
            {
                return new DLink950();
            }
            if (driverName == VideoDriverType.AxisCameraDriver)
            {
                return new AxisCamera();
            }
            if (driverName == VideoDriverType.DLinkDcsCliCtrlCameraDriver)
            {
                return new DLink2121();
            }
            if (driverName == VideoDriverType.StreamCameraDriver)
            {
                return new IPStreamCamera();
            }
            if (driverName == VideoDriverType.RtspMencoder)
            {
                return new RtspMencoderDriver();
            }
            throw new BrarovoException(String.Format(global::VideoUtils.Properties.Resources.IPCameraFactoryUnknownDriver, modelName, driverName));
        }

        /// <summary>
        /// Order decides the result. For an Axis driver with StreamType 1 (StreamMJpeg), the stream
        /// check wins and IPCameraStreamViewControl is chosen, while StreamAxisMJpeg (0) reaches
        /// AxisCamera. An existing view of exactly that type is returned as is; otherwise its
        /// control is removed from parent, which must then be non-null.
        /// </summary>
        public static ICameraViewControl CreateView(IPCameraSettings config, ICameraViewControl current, Control parent)
        {
            Type tp;
            if (config.ModelName == VideoDriverType.DLink_DCS950.ModelName)
            {
                tp = typeof(DLink950);
            }
            else if (config.DriverName == VideoDriverType.DLinkDcsCliCtrlCameraDriver)
            {
                tp = typeof (DLink2121);
            }
            else if (config.StreamType == VideoStreamType.StreamMJpeg.Id)
            {
                tp = typeof(IPCameraStreamViewControl);
            }
            else if (config.DriverName == VideoDriverType.AxisCameraDriver)
            {
                tp = typeof(AxisCamera);
            }
            else
            {
                tp = typeof(IPCameraStreamViewControl);
            }

            if(current != null)
            {
                if (current.GetType() == tp)
                {
                    return current;
                }
                else
                {
                    parent.Controls.Remove(current.GetControl());
                }
            }
            
            // The new view comes from its parameterless constructor, so CreateView still has to
            // run on it; a DLink950 has no viewer until then.
            current = (ICameraViewControl)Activator.CreateInstance(tp);
            // HACK: don't create view at first; wait fo initing config before creation
            return current;
        }

        /// <summary>
        /// Mirrors CreateCameraUtils: only the Axis and DcsCliCtrl drivers have utilities, so
        /// checking here first keeps DoRestart from throwing NotSupportedException.
        /// </summary>
        public static bool CanRestart(IPCameraSettings config)
        {
            if (config.DriverName == VideoDriverType.AxisCameraDriver)
            {
                return true;
            }
            if (config.DriverName == VideoDriverType.DLinkDcsCliCtrlCameraDriver)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A cameraUtils already set is reused as passed, whatever driver config names; a null one
        /// is created and handed back to the caller.
        /// </summary>
        public static String DoRestart(IPCameraSettings config, ref ICameraUtils cameraUtils)
        {
            if (cameraUtils == null)
            {
                cameraUtils = CreateCameraUtils(config);
            }
            return cameraUtils.DoRestart(config);
        }

        /// <summary>
        /// Same two drivers as CanRestart, for the same reason.
        /// </summary>
        public static bool CanSynchronizeTime(IPCameraSettings config)
        {
            if (config.DriverName == VideoDriverType.AxisCameraDriver ||
                config.DriverName == VideoDriverType.DLinkDcsCliCtrlCameraDriver)
            {
                return true;
            }
            return false;
        }

        public static void DoSynchronizeTime(IPCameraSettings config, TimeSpan accuracyTime, ref ICameraUtils cameraUtils)
        {
            if (cameraUtils == null)
            {
                cameraUtils = CreateCameraUtils(config);
            }
            cameraUtils.DoSynchronizeTime(config, accuracyTime);
        }

        private static ICameraUtils CreateCameraUtils(IPCameraSettings config)
        {
            if (config.DriverName == VideoDriverType.AxisCameraDriver)
            {
                return new AxisCameraUtils();
            }
            else if (config.DriverName == VideoDriverType.DLinkDcsCliCtrlCameraDriver)
            {
                return new DLink2121Utils();
            }
            else
            {
                throw new NotSupportedException("config.DriverName="+config.DriverName);
            }
        }

        /// <summary>
        /// Axis models are matched by prefix, so the codec-named entries MJpeg, Mpeg2, Mpeg4 and
        /// H.264 get null, as does any other model. DcsCliCtrl cameras need the exact DLink_DCS2121
        /// model name.
        /// </summary>
        public static String GetRtspUrl(IPCameraSettings cfg)
        {
            if (cfg.ModelName.StartsWith("Axis"))
            {
                return AxisCameraUtils.GetRtspUrl(cfg);
            }
            if (cfg.ModelName == VideoDriverType.DLink_DCS2121.ModelName)
            {
                return DLink2121Utils.GetRtspUrl(cfg);
            }
            return null;
        }
    }
}
