/*
 * Holds two extra camera options, a decimal video delay and an external camera address, each
 * tagged with localized category, name and description keys; IPCameraSettings stores it as nested
 * XML.
 */
using Brarovo.Framework.Attributes;
using VideoUtils.Properties;

namespace Brarovo.VideoUtils.Protocol
{
    public class IPCameraExtraSettings
    {
        [LocalizedCategory("IPCameraExtraSettingsCategory", typeof(Resources))]
        [LocalizedDisplayName("IPCameraExtraSettingsVideoDelayDelayVideo", typeof(Resources))]
        [LocalizedDescription("IPCameraExtraSettingsDescriptionDelayVideo", typeof(Resources))]
        public decimal VideoDelay { get; set; }

        [LocalizedCategory("IPCameraExtraSettingsCategory", typeof(Resources))]
        [LocalizedDisplayName("IPCameraExtraSettingsAddressCameras", typeof(Resources))]
        [LocalizedDescription("IPCameraExtraSettingsDescriptionAddressCameras", typeof(Resources))]
        public string ExternalCameraURL { get; set; }

        public IPCameraExtraSettings GetCopy()
        {
            // MemberwiseClone copies both values, and a decimal and an immutable string leave
            // nothing shared that the copy could change.
            return (IPCameraExtraSettings) MemberwiseClone();
        }
    }
}
