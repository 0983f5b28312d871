/*
 * Video capture driver settings stored as XML under a "Settings" root, extending DeviceSettings.
 * Each property is a plain pass-through to its field, with no range checks, mapped to an element
 * named after that field. The field initializers are the defaults: XmlSerializer builds the object
 * through the parameterless constructor, so an element missing from the file leaves its default in
 * place.
 */
using System;
using System.Xml.Serialization;
using Brarovo.VideoUtils.Protocol.Utility;

namespace Brarovo.VideoUtils.Protocol
{
    [Serializable]
    [XmlRoot("Settings")]
    public class VideoDriverSettings : DeviceSettings
    {
        private int portNumber = 8082;
        /// <summary>
        /// Stored files are matched by this element string, not the property name; changing it
        /// makes existing values go unread, since unknown elements are skipped and the default 8082
        /// stays.
        /// </summary>
        [XmlElement("portNumber")]
        public int PortNumber 
        { 
            get
            {
                return portNumber;
            }
            set
            {
                portNumber = value;
            }
        }

        /// <summary>
        /// Bitrate starts at 131072, Fps at 15 and Sharpness at 100 whenever the XML lacks the
        /// matching element.
        /// </summary>
        private int bitrate = 131072;
        [XmlElement("bitrate")]
        public int Bitrate 
        { 
            get
            {
                return bitrate;
            }
            set
            {
                bitrate = value;
            }
        }

        private int fps = 15;
        [XmlElement("fps")]
        public int Fps 
        { 
            get
            {
                return fps;
            }
            set
            {
                fps = value;
            }
        }

        private int sharpness = 100;
        [XmlElement("sharpness")]
        public int Sharpness 
        {
            get
            {
                return sharpness;
            }
            set
            {
                sharpness = value;
            }
        }

        /// <summary>
        /// Width and Height default to 0, so a file that omits them reads back the same as one that
        /// stores 0.
        /// </summary>
        private int width;
        [XmlElement("width")]
        public int Width 
        { 
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        private int height;
        [XmlElement("height")]
        public int Height 
        { 
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        private string standard = "None";
        [XmlElement("standard")]
        public string Standard 
        { 
            get
            {
                return standard;
            }
            set
            {
                standard = value;
            }
        }

        private int brightness;
        [XmlElement("brightness")]
        public int Brightness 
        { 
            get
            {
                return brightness;
            }
            set
            {
                brightness = value;
            }
        }

        /// <summary>
        /// Each picture value has a companion Auto flag defaulting to true; the class does not link
        /// the pair, so setting Brightness leaves BrightnessAuto unchanged.
        /// </summary>
        private bool brightnessAuto = true;
        [XmlElement("brightnessAuto")]
        public bool BrightnessAuto
        {
            get
            {
                return brightnessAuto;
            }
            set
            {
                brightnessAuto = value;
            }
        }
        
        /// <summary>
        /// Contrast and Saturation default to 5000 and Gamma to 300, while Brightness, Hue and
        /// ColorEnable default to 0.
        /// </summary>
        private int contrast = 5000;
        [XmlElement("contrast")]
        public int Contrast
        {
            get
            {
                return contrast;
            }
            set
            {
                contrast = value;
            }
        }

        private bool contrastAuto = true;
        [XmlElement("")]
        public bool ContrastAuto
        {
            get
            {
                return contrastAuto;
            }
            set
            {
                contrastAuto = value;
            }
        }

        private int gamma = 300;
        [XmlElement("gamma")]
        public int Gamma
        {
            get
            {
                return gamma;
            }
            set
            {
                gamma = value;
            }
        }

        private bool gammaAuto = true;
        [XmlElement("gammaAuto")]
        public bool GammaAuto
        {
            get
            {
                return gammaAuto;
            }
            set
            {
                gammaAuto = value;
            }
        }              

        private int hue;
        [XmlElement("hue")]
        public int Hue
        {
            get
            {
                return hue;
            }
            set
            {
                hue = value;
            }
        }        

        private bool hueAuto = true;
        [XmlElement("hueAuto")]
        public bool HueAuto
        {
            get
            {
                return hueAuto;
            }
            set
            {
                hueAuto = value;
            }
        }        
        
        private int saturation = 5000;
        [XmlElement("saturation")]
        public int Saturation
        {
            get
            {
                return saturation;
            }
            set
            {
                saturation = value;
            }
        }
        
        private bool saturationAuto = true;
        [XmlElement("saturationAuto")]
        public bool SaturationAuto
        {
            get
            {
                return saturationAuto;
            }
            set
            {
                saturationAuto = value;
            }
        }    
        
        /// <summary>
        /// ColorEnable is an int, not a bool, so the XML holds a number here; its Auto flag is a
        /// bool like the others.
        /// </summary>
        private int colorEnable;
        [XmlElement("colorEnable")]
        public int ColorEnable
        {
            get
            {
                return colorEnable;
            }
            set
            {
                colorEnable = value;
            }
        }        

        private bool colorEnableAuto = true;
        [XmlElement("colorEnableAuto")]
        public bool ColorEnableAuto
        {
            get
            {
                return colorEnableAuto;
            }
            set
            {
                colorEnableAuto = value;
            }
        }
           
        /// <summary>
        /// DevicePath, IpCameraURL and IpCameraName default to null, and XmlSerializer writes no
        /// element for a null string, so they are absent from the XML until set.
        /// </summary>
        private string devicePath;
        [XmlElement("devicePath")]
        public string DevicePath
        {
            get
            {
                return devicePath;
            }
            set
            {
                devicePath = value;
            }
        }        

        /// <summary>
        /// Crossbar defaults to "composite" and Standard to "None"; both are free text that this
        /// class never checks.
        /// </summary>
        private string crossbar = "composite";
        [XmlElement("crossbar")]
        public string Crossbar
        {
            get
            {
                return crossbar;
            }
            set
            {
                crossbar = value;
            }
        }

        private string ipCameraURL;
        [XmlElement("ipCameraURL")]
        public string IpCameraURL
        {
            get
            {
                return ipCameraURL;
            }
            set
            {
                ipCameraURL = value;
            }
        }

        private string ipCameraName;
        [XmlElement("ipCameraName")]
        public string IpCameraName
        {
            get
            {
                return ipCameraName;
            }
            set
            {
                ipCameraName = value;
            }
        }

        /// <summary>
        /// Defaults to false, the only bool setting in this class that does not start as true.
        /// </summary>
        private bool useDirectShowToCapture;
        [XmlElement("useDirectShowToCapture")]
        public bool UseDirectShowToCapture
        {
            get
            {
                return useDirectShowToCapture;
            }
            set
            {
                useDirectShowToCapture = value;
            }
        }
    }
}
