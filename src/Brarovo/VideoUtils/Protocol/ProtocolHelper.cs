/*
 * Turns protocol objects into UTF-8 XML and back with XmlSerializer, for messages exchanged with
 * the agent. The writers build a new serializer on each call. The two Deserialize overloads share
 * a per-type cache, and on any failure they log it and return null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using log4net;

namespace Brarovo.VideoUtils.Protocol
{
	public class ProtocolHelper
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ProtocolHelper));
		/// <summary>
		/// Serializers by type; GetXmlSerializer locks it, as agent requests run on several threads.
		/// </summary>
		private static readonly Dictionary<Type, XmlSerializer> AllClasses = new Dictionary<Type, XmlSerializer>();

		/// <summary>
		/// The first call for a type builds and stores its serializer, and later calls return that
		/// same instance.
		/// </summary>
		private static XmlSerializer GetXmlSerializer(Type classType)
		{
			lock (AllClasses)
			{
				XmlSerializer xmlSerializer;
				if (AllClasses.TryGetValue(classType, out xmlSerializer)) return xmlSerializer;

				xmlSerializer = new XmlSerializer(classType);
				AllClasses.Add(classType, xmlSerializer);
				return xmlSerializer;
			}
		}
		
		public static string SerializeObject(object obj)
		{
			// Uses the runtime type of obj, so a derived object is written with its own members; a
			// null obj throws here.
			XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
			using (MemoryStream memoryStream = new MemoryStream())
			using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
			{
				xmlSerializer.Serialize(xmlTextWriter, obj);
				return Utf8ByteArrayToString(((MemoryStream)xmlTextWriter.BaseStream).ToArray());
			}
		}

		public static byte[] SerializeObjectToBytes<T>(T obj)
		{
			// Uses typeof(T), so the compile-time type chooses the serializer, unlike
			// SerializeObject(object).
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
			using (MemoryStream memoryStream = new MemoryStream())
			using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
			{
				xmlSerializer.Serialize(xmlTextWriter, obj);
				return ((MemoryStream)xmlTextWriter.BaseStream).ToArray();
			}
		}


		public static string SerializeObject<T>(T obj)
		{
			return Utf8ByteArrayToString(SerializeObjectToBytes(obj));
		}

		public static string Utf8ByteArrayToString(byte[] characters)
		{
			UTF8Encoding encoding = new UTF8Encoding();
			return encoding.GetString(characters);
		}

		public static T Deserialize<T>(string str) where T : class
		{
			try
			{
				// A leading '?' is dropped before parsing, so "?<a/>" is read as "<a/>"; a null
				// str fails here and ends in the catch.
				if (str.StartsWith("?")) 
				{
					str = str.Substring(1, str.Length - 1);
				}
				XmlSerializer xmlSerializer = GetXmlSerializer(typeof(T));
				using(MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(str)))
				using (XmlReader xmlReader = XmlReader.Create(stream))
				{
					return (T)xmlSerializer.Deserialize(xmlReader);
				}
			}
			catch (Exception ex)
			{
				Log.Error("Failed read agent responce: " + str , ex);
				return null;
			}
		}
		public static T Deserialize<T>(Stream stream) where T : class
		{
			try
			{
				XmlSerializer xmlSerializer = GetXmlSerializer(typeof(T));
				return (T)xmlSerializer.Deserialize(stream);
			}
			catch (Exception ex)
			{
				Log.Error("Failed read agent responce: ", ex);
				return null;
			}
			finally
			{
				// The stream is closed in every case, success or failure, so callers must not use
				// it afterwards.
				stream.Close();
			}
		}
	}
}
