/*
 * Describes one IP camera for XML storage, from picture size and frame rate to address,
 * credentials and an external camera URL. IPCameraSettings writes a Settings root, and
 * IPCameraSettingsRoot writes the same fields under root. Extra options travel as a nested XML
 * string, which ExtraSettingsXml maps to IPCameraExtraSettings through SerializerHelper. An older
 * text of semicolon-separated key=value pairs is still parsed by ReadOldExternalCameraUrl.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using log4net;

namespace Brarovo.VideoUtils.Protocol
{
    /// <summary>
    /// Обертка над параметрами для сериализации
    /// </summary>
    [Serializable]
    [XmlRoot("root")]
    public class IPCameraSettingsRoot : IPCameraSettings
    {
    }

    [Serializable]
    [XmlRoot("Settings")]
    public class IPCameraSettings : DeviceSettings
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (IPCameraSettings));

        /// <summary>
        /// XmlSerializer runs this constructor first, so these values stay whenever an element is
        /// missing: 10 fps, compression 70, info shown and the main stream.
        /// </summary>
        public IPCameraSettings()
        {
            Width = 0;
            Height = 0;
            CameraNo = 0;
            Fps = 10;
            Compression = 70;
            ShowInfo = true;
            StreamType = 0;
        }

        [XmlElement("width")]
        public int Width { get; set; }

        [XmlElement("height")]
        public int Height { get; set; }

        [XmlElement("cameraNo")]
        public int CameraNo { get; set; }

        [XmlElement("fps")]
        public int Fps { get; set; }

        [XmlElement("compression")]
        public int Compression { get; set; }

        [XmlElement("bShowInfo")]
        public bool ShowInfo { get; set; }

        /// <summary>
        /// 0-main, 1-second
        /// </summary>
        [XmlElement("streamType")]
        public int StreamType { get; set; }

        [XmlElement("cameraIP")]
        public string CameraIP { get; set; }

        [XmlElement("driverName")]
        public string DriverName { get; set; }

        [XmlElement("modelName")]
        public string ModelName { get; set; }

        [XmlElement("login")]
        public string Login { get; set; }

        [XmlElement("password")]
        public string Password { get; set; }

        [XmlElement("bWriteAudio")]
        public bool WriteAudio { get; set; }

        /// <summary>
        /// It is not written to XML, and only the legacy branch of ExtraSettingsXml fills it, with
        /// the raw text.
        /// </summary>
        [XmlIgnore]
        public string XmlExtraSettings { get; set; }

        /// <summary>
        /// URL внешней камеры
        /// </summary>
        [XmlElement("externalCameraURL")]
        public string ExternalCameraUrl { get; set; }

        /// <summary>
        /// Сгенерированный URL внешней камеры (true IP камеры для записи)
        /// </summary>
        [XmlIgnore]
        public string GeneratedExternalCameraUrl { get; set; }

        [XmlElement("xmlExtraSettingsType")]
        public string XmlExtraSettingsType { get; set; }

        [XmlIgnore]
        public IPCameraExtraSettings ExtraSettings { get; set; }

        [XmlElement("xmlExtraSettings")]
        public string ExtraSettingsXml {
            // A null ExtraSettings writes an empty string, which the setter reads back as null; a
            // legacy text read in goes back out as XML.
            get { return SerializerHelper.SerializeSettings(ExtraSettings); }
            set 
            {
                // Legacy text such as externalCameraURL=abc;x=1 yields extra settings holding abc,
                // which is then copied to ExternalCameraUrl; anything else goes to
                // DeserializeSettings, which gives null on empty or bad XML.
                if (value != null && value.StartsWith("externalCameraURL"))
                {
                    ExtraSettings = new IPCameraExtraSettings {
                        ExternalCameraURL = ReadOldExternalCameraUrl(value)
                    };
                    ExternalCameraUrl = ExtraSettings.ExternalCameraURL;
                    XmlExtraSettings = value;
                }
                else
                {
                    ExtraSettings = SerializerHelper.DeserializeSettings<IPCameraExtraSettings>(value);
                }
            }
        }

        public void Upgrade()
        {
            // ExternalCameraUrl changes only when the xmlExtraSettingsType element holds a
            // non-empty legacy URL.
            var url = ReadOldExternalCameraUrl(XmlExtraSettingsType);
            if (!string.IsNullOrEmpty(url))
            {
                ExternalCameraUrl = url;
            }
        }
    

		public static string ReadOldExternalCameraUrl(string xmlExtraSettingsType)
		{
			if (xmlExtraSettingsType == null || xmlExtraSettingsType.IndexOf("externalCameraURL") < 0)
				return null;
			
            // Values split at the first '=' only, so externalCameraURL=a=b gives a=b. The first
            // matching pair wins, and a key that only appears inside another key, as in
            // externalCameraURLx=1, gives null.
            return (from t in xmlExtraSettingsType.Split(';')
                    let vals = t.Split(new[] { '=' }, 2)
                    where vals.Length == 2
                    where vals[0] == "externalCameraURL"
                    select vals[1]).FirstOrDefault();
		}
    }
}
