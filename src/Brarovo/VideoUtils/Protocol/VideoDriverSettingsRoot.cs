/*
 * Writes VideoDriverSettings under an XML root element named root.
 */
using System;
using System.Xml.Serialization;

namespace Brarovo.VideoUtils.Protocol
{
    [Serializable]
    [XmlRoot("root")]
    public class VideoDriverSettingsRoot : VideoDriverSettings
    {

    }
}
