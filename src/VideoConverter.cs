using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using NReco.VideoInfo;
using NReco.VideoConverter;

namespace Signing_Content_Creator
{
    public class VideoConverter
    {
        /* bit rates created using formula:
         filesize = total bitrate * video length
        where: filesize is 2 GB for USB powered TVs or 30 GB for generic hardware
        and: total bitrate = video bitrate + audio bitrate
        video bitrates are for low/medium/high quality respectively

         */

        public NReco.VideoConverter.FFMpegConverter FFMpeg;

        public Dictionary<string, HardwareNames> HardwareStrings = new Dictionary<string, HardwareNames>()
        {
            { "MP-1200/5000", HardwareNames.MPS},
            { "ECVR-1500/6700", HardwareNames.ECVR},
            { "VR-6100/6200", HardwareNames.VR6000},
            { "REI DVD", HardwareNames.REIDVD},
            { "VR-3000/5650", HardwareNames.VR3000},
        };

        public Dictionary<string, Quality> QualityStrings = new Dictionary<string, Quality>()
        {
            {"Low", Quality.Low},
            {"Medium", Quality.Medium},
            {"High", Quality.High}
        };

        public Dictionary<Extensions, string> VideoCodecs = new Dictionary<Extensions, string>
        {
            {Extensions.avi, "mpeg4" },
            {Extensions.mpg, "mpeg2video" }
        };

        public Dictionary<Extensions, string> AudioCodecs = new Dictionary<Extensions, string>
        {
            {Extensions.avi, "mp3" },
            {Extensions.mpg, "mp2" }
        };

        /// <summary>
        /// Each BitRate must hold every Quality, and every Extensions value used here must also
        /// appear in VideoCodecs and AudioCodecs and carry a Description, or the lookups throw.
        /// </summary>
        public Dictionary<HardwareNames, HardwareData> HDict = new Dictionary<HardwareNames, HardwareData>()
        {
            {HardwareNames.VR3000, new HardwareData(2,"720:480", new Dictionary<Quality, double>(){
                {Quality.Low,0.0015 },
                {Quality.Medium, 0.003 },
                {Quality.High, 0.005 } }, Extensions.mpg)},
            {HardwareNames.REIDVD, new HardwareData(2,"1920:1080", new Dictionary<Quality, double>(){
                {Quality.Low,0.0015 },
                {Quality.Medium, 0.0035 },
                {Quality.High, 0.008 } }, Extensions.mpg)},
            {HardwareNames.VR6000, new HardwareData(2,"720:480", new Dictionary<Quality, double>(){
                {Quality.Low,0.0015 },
                {Quality.Medium, 0.003 },
                {Quality.High, 0.005 } }, Extensions.avi) },
            {HardwareNames.ECVR, new HardwareData(2,"1920:1080",          new Dictionary<Quality, double>(){
                {Quality.Low,0.0015 },
                {Quality.Medium, 0.0035 },
                {Quality.High, 0.008 } }, Extensions.avi) },
            {HardwareNames.MPS, new HardwareData(30,"1920:1080",         new Dictionary<Quality, double>(){
                {Quality.Low,0.003 },
                {Quality.Medium, 0.007 },
                {Quality.High, 0.015 } }, Extensions.avi) },


        };

        public void SetupConverter()
        {
            FFMpeg = new NReco.VideoConverter.FFMpegConverter();
        }

        public void ConvertVideo(string InputPath, string OutputPath, Extensions AssociatedExtension, string resolution, double bitrate)
        {


            string extension = GetExtension(AssociatedExtension);
            string AudioCodec = AudioCodecs[AssociatedExtension];
            string VideoCodec = VideoCodecs[AssociatedExtension];

            try
            {
                // The bitrate is formatted with the invariant culture, so a fractional value prints
                // with a point whatever the user's culture. The filter forces the target size and
                // square pixels, and the output runs at 29.97 fps.
                FFMpeg.ConvertMedia(InputPath, null, OutputPath, extension, new ConvertSettings()
                {
                    CustomOutputArgs = string.Format(CultureInfo.InvariantCulture, "-b:v {0}M -r 29.97 -vf \"scale={1},setsar=1\"", bitrate, resolution),
                    VideoCodec = VideoCodec,
                    AudioCodec = AudioCodec
                });
            }
            catch (NullReferenceException ex)
            {
                // Reported as a conversion failure, so the caller does not take it for success.
                throw new FFMpegException(ex.Message);
            }


        }

        public void CancelConvert()
        {
            // Throws if SetupConverter has not yet been called.
            FFMpeg.Abort();
        }

        public string GetExtension(Extensions extension)
        {

            // Every Extensions member must carry a DescriptionAttribute, or attributes[0] throws
            // IndexOutOfRangeException.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])extension
                   .GetType()
                   .GetField(extension.ToString())
                   .GetCustomAttributes(typeof(DescriptionAttribute), false);

            return attributes[0].Description;

        }

        /// <summary>
        /// Looks up hardware by display name, for example "VR-3000/5650". An unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public bool CheckSize(double duration, string SelectedHardware, Quality SelectedQuality)
        {

            HardwareData data = HDict[HardwareStrings[SelectedHardware]];
            var ActualSize = data.BitRate[SelectedQuality] * duration;
            // Equality still passes: a size exactly at MaxSize is accepted.
            return ActualSize <= data.MaxSize;






        }


        public bool CheckSize(double duration, HardwareNames SelectedHardware, Quality SelectedQuality)
        {

            HardwareData data = HDict[SelectedHardware];
            var ActualSize = data.BitRate[SelectedQuality] * duration;
            return ActualSize <= data.MaxSize;






        }




    }


}
