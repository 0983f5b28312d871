using System;
using System.Collections.Generic;
using Brarovo.VideoUtils.DirectShow;

namespace Brarovo.VideoUtils.Protocol.Utility
{
    /// <summary>
    /// Медиатипы пинов DirectShow
    /// </summary>
    public static class GraphUtil
    {
        /// <summary>
        /// Основные типы (major type) медиа: FOURCC 'vids' и 'auds' на базовом GUID.
        /// </summary>
        public static class MajorType
        {
            public static readonly Guid MEDIATYPE_Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
            public static readonly Guid MEDIATYPE_Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
        }

        /// <summary>
        /// Все медиатипы, которые предлагает пин
        /// </summary>
        public static List<AMMediaType> GetMediaTypes(IPin pin)
        {
            var result = new List<AMMediaType>();
            IEnumMediaTypes enumMediaTypes;
            DsError.ThrowExceptionForHR(pin.EnumMediaTypes(out enumMediaTypes));
            var types = new AMMediaType[1];
            while (enumMediaTypes.Next(1, types, IntPtr.Zero) == DsHResult.S_Ok)
            {
                result.Add(types[0]);
            }
            return result;
        }
    }
}
