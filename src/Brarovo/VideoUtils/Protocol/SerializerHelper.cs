/*
 * Converts settings objects to and from XML strings, using a per-type XmlSerializer cache guarded
 * by a lock. IPCameraSettings uses it for its nested extra settings. A null object or empty text
 * gives an empty result, and bad XML also gives null, rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using log4net;

namespace Brarovo.VideoUtils.Protocol
{
    public static class SerializerHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SerializerHelper));

        private static readonly object SyncObj = new object();

        private static readonly Dictionary<Type, XmlSerializer> SerializerCache =
            new Dictionary<Type, XmlSerializer>();

        public static string SerializeSettings(object obj)
        {
            // A null object writes an empty string, which DeserializeSettings turns back into
            // null.
            if (obj == null) return string.Empty;

            var sb = new StringBuilder();

            using (var writer = new StringWriter(sb, CultureInfo.InvariantCulture))
            {
                // The empty namespace entry keeps xmlns:xsi and xmlns:xsd off the root, and
                // because a StringWriter reports UTF-16, the declaration says utf-16.
                GetXmlSerializer(obj.GetType())
                    .Serialize(writer, obj, new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty) }));
            }

            return sb.ToString();
        }


        public static T DeserializeSettings<T>(string xml) where T : class
        {
            if (string.IsNullOrEmpty(xml)) return null;

            T tr;
            try
            {
                using (var reader = new StringReader(xml))
                {
                    tr = (T)GetXmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                // Bad XML is logged together with the full input and returns null, the same as
                // empty input.
                Log.Error("Failed Deserialize", ex);
                Log.Error("Deserialize: " + xml);
                return null;
            }
            return tr;
        }

        private static XmlSerializer GetXmlSerializer(Type classType)
        {
            lock (SyncObj)
            {
                XmlSerializer xmlSerializer;
                if (SerializerCache.TryGetValue(classType, out xmlSerializer)) return xmlSerializer;
            
                xmlSerializer = new XmlSerializer(classType);
                SerializerCache.Add(classType, xmlSerializer);
                return xmlSerializer;
            }
        }
    }
}
