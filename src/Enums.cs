using System.ComponentModel;

namespace Signing_Content_Creator
{
    /// <summary>
    /// The signage players. Each Description is the display name that keys
    /// VideoConverter.HardwareStrings.
    /// </summary>
    public enum HardwareNames
    {
        [Description("MP-1200/5000")] MPS,
        [Description("ECVR-1500/6700")] ECVR,
        [Description("VR-6100/6200")] VR6000,
        [Description("REI DVD")] REIDVD,
        [Description("VR-3000/5650")] VR3000
    }

    public enum Quality
    {
        Low,
        Medium,
        High
    }

    /// <summary>
    /// Output file extensions. Each Description names the ffmpeg output format that
    /// VideoConverter.GetExtension hands to ConvertMedia.
    /// </summary>
    public enum Extensions
    {
        [Description("avi")] avi,
        [Description("mpeg")] mpg
    }
}
