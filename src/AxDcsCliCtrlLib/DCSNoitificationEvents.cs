/*
 * Holds thirteen event payload classes, each a public field filled from its only constructor.
 * Twelve hold an int lResult and one holds a string bstrCameraName. None of them validates,
 * converts or copies its argument. The fields are neither readonly nor wrapped in properties, so
 * any code holding a payload can overwrite its value after construction. With no parameterless
 * constructors, a payload can only be built by passing the value.
 */
namespace AxDcsCliCtrlLib
{
    /// <summary>
    /// Event payloads of the control's notification events, one per handler delegate in this
    /// folder. Like the stream-control payloads in AxDCSStrmControl.cs, each carries the control's value
    /// unchanged; only the camera name is text.
    /// </summary>
    public class _IDCSNoitificationEvents_OnNotifyCameraNameEvent
    {
        /// <summary>
        /// Not readonly: a handler that assigns this field changes the value seen by every other
        /// holder of the same instance.
        /// </summary>
        public string bstrCameraName;
        public _IDCSNoitificationEvents_OnNotifyCameraNameEvent(string bstrCameraName)
        {
            // Stored exactly as passed, so a null or empty name reaches handlers unchanged.
            this.bstrCameraName = bstrCameraName;
        }
    }

    public class _IDCSNoitificationEvents_OnNotifyGPInputEvent
    {
        /// <summary>
        /// Any int is accepted, negative values and zero included, since nothing here checks a
        /// range.
        /// </summary>
        public int lResult;
        public _IDCSNoitificationEvents_OnNotifyGPInputEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }

    public class _IDCSNoitificationEvents_OnNotifyGPOutputEvent
    {
        public int lResult;
        public _IDCSNoitificationEvents_OnNotifyGPOutputEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }

    public class _IDCSNoitificationEvents_OnNotifyInMotionDetectingEvent
    {
        public int lResult;
        public _IDCSNoitificationEvents_OnNotifyInMotionDetectingEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }

    /// <summary>
    /// Same shape as the other int payloads; the class name is the only thing that tells these
    /// events apart, as the field name is lResult in each.
    /// </summary>
    public class _IDCSNoitificationEvents_OnNotifyInRecordingEvent
    {
        public int lResult;
        public _IDCSNoitificationEvents_OnNotifyInRecordingEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }

    public class _IDCSNoitificationEvents_OnNotifyInSnapshootingEvent
    {
        public int lResult;
        public _IDCSNoitificationEvents_OnNotifyInSnapshootingEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }

    public class _IDCSNoitificationEvents_OnNotifyMicrophoneEvent
    {
        public int lResult;
        public _IDCSNoitificationEvents_OnNotifyMicrophoneEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }

    public class _IDCSNoitificationEvents_OnNotifyMotionDetectionEvent
    {
        public int lResult;
        public _IDCSNoitificationEvents_OnNotifyMotionDetectionEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }

    public class _IDCSNoitificationEvents_OnNotifySignalEvent
    {
        public int lResult;
        public _IDCSNoitificationEvents_OnNotifySignalEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }

    public class _IDCSNoitificationEvents_OnNotifySocketCloseEvent
    {
        public int lResult;
        public _IDCSNoitificationEvents_OnNotifySocketCloseEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }

    public class _IDCSNoitificationEvents_OnNotifySpeakerEvent
    {
        public int lResult;
        public _IDCSNoitificationEvents_OnNotifySpeakerEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }

    public class _IDCSNoitificationEvents_OnNotifyStorageFailureEvent
    {
        public int lResult;
        public _IDCSNoitificationEvents_OnNotifyStorageFailureEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }

    /// <summary>
    /// Last of the twelve int payloads; its constructor, like the rest, only stores the argument.
    /// </summary>
    public class _IDCSNoitificationEvents_OnNotifyStorageFullEvent
    {
        public int lResult;
        public _IDCSNoitificationEvents_OnNotifyStorageFullEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }
}
