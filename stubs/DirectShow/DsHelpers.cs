// Stands in for the helpers .NET DirectShow callers use beside the interfaces: DsError (HRESULT
// to exception and text, AMGetErrorText in quartz.dll), DsFindPin (pin lookup on a filter) and
// DsUtils.FreePinInfo.
using System;
using System.Runtime.InteropServices;

namespace Brarovo.VideoUtils.DirectShow
{
    public static class DsError
    {
        /// <summary>
        /// Every negative HRESULT throws a COMException with this file's text, unlike
        /// DirectShowLib, whose DsError does so only when AMGetErrorText has text for the code and
        /// otherwise leaves the exception to Marshal.ThrowExceptionForHR.
        /// </summary>
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0)
            {
                throw new COMException(GetErrorText(hr), hr);
            }
        }

        /// <summary>
        /// Ten codes get fixed English text and any other code a formatted "Unknown error" string,
        /// so the result is never null, unlike DirectShowLib, whose text comes from AMGetErrorText
        /// in quartz.dll and is null where it has none.
        /// </summary>
        public static string GetErrorText(int hr)
        {
            switch ((uint)hr)
            {
                case 0: return "No error.";
                case HResult.E_FAIL: return "Unspecified error.";
                case HResult.E_POINTER: return "Invalid pointer.";
                case HResult.E_NOINTERFACE: return "No such interface supported.";
                case HResult.E_INVALIDARG: return "The parameter is incorrect.";
                case HResult.VFW_E_ALREADY_CONNECTED: return "At least one of the pins involved in the operation is already connected.";
                case HResult.VFW_E_NO_ACCEPTABLE_TYPES: return "There is no common media type between these pins.";
                case HResult.VFW_E_INVALID_DIRECTION: return "Two pins of the same direction cannot be connected together.";
                case HResult.VFW_E_NOT_CONNECTED: return "The operation cannot be performed because the pins are not connected.";
                case HResult.VFW_E_UNSUPPORTED_STREAM: return "Cannot play back the file: the format is not supported.";
                default: return string.Format("Unknown error 0x{0:X8}.", hr);
            }
        }
    }

    public static class DsFindPin
    {
        public static IPin ByName(IBaseFilter filter, string name)
        {
            return Find(filter, 0, (pin, info) => info.name == name);
        }

        public static IPin ByDirection(IBaseFilter filter, PinDirection direction, int index)
        {
            return Find(filter, index, (pin, info) => info.dir == direction);
        }

        public static IPin ByMajorType(IBaseFilter filter, Guid majorType, int index)
        {
            return Find(filter, index, (pin, info) =>
            {
                IEnumMediaTypes types;
                var type = new AMMediaType[1];
                if (pin.EnumMediaTypes(out types) < 0)
                {
                    return false;
                }
                while (types.Next(1, type, IntPtr.Zero) == 0)
                {
                    if (type[0].majorType == majorType)
                    {
                        return true;
                    }
                }
                return false;
            });
        }

        /// <summary>
        /// The index-th pin (from 0) that matches, or null.
        /// </summary>
        private static IPin Find(IBaseFilter filter, int index, Func<IPin, PinInfo, bool> match)
        {
            IEnumPins pins;
            if (filter == null || filter.EnumPins(out pins) < 0)
            {
                return null;
            }
            var pin = new IPin[1];
            while (pins.Next(1, pin, IntPtr.Zero) == 0)
            {
                PinInfo info;
                if (pin[0].QueryPinInfo(out info) == 0 && match(pin[0], info) && index-- == 0)
                {
                    return pin[0];
                }
            }
            return null;
        }
    }

    public static class DsUtils
    {
        /// <summary>
        /// Gives back the filter reference PinInfo holds; the stand-in's filters are managed
        /// objects the garbage collector frees, so nothing is left to release.
        /// </summary>
        public static void FreePinInfo(PinInfo pinInfo)
        {
        }
    }

    internal static class HResult
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const uint E_FAIL = 0x80004005;
        public const uint E_POINTER = 0x80004003;
        public const uint E_NOINTERFACE = 0x80004002;
        public const uint E_ABORT = 0x80004004;
        public const uint E_INVALIDARG = 0x80070057;
        public const uint VFW_E_ALREADY_CONNECTED = 0x80040204;
        public const uint VFW_E_NO_ACCEPTABLE_TYPES = 0x80040207;
        public const uint VFW_E_INVALID_DIRECTION = 0x80040208;
        public const uint VFW_E_NOT_CONNECTED = 0x80040209;
        public const uint VFW_E_UNSUPPORTED_STREAM = 0x80040265;

        public static int Of(uint hr)
        {
            return unchecked((int)hr);
        }
    }
}
