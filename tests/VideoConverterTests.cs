/*
 * NUnit tests for VideoConverter that check the size limit looked up by display name, check that
 * the HardwareNames descriptions agree with the converter's lookup tables, and run a real ffmpeg
 * conversion under a German culture along with a conversion that fails. NUnit shares one fixture
 * instance across these tests, so they all use the same converter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NReco.VideoConverter;
using NUnit.Framework;

namespace Signing_Content_Creator
{
    public class VideoConverterTests
    {
        private VideoConverter videoConverter = new VideoConverter();

        [Test]
        public void CheckSizeByDisplayName()
        {
            // VR-3000/5650 at High: 0.005 a second against a MaxSize of 2, so 400 seconds fills it.
            Assert.IsTrue(videoConverter.CheckSize(400, "VR-3000/5650", Quality.High));
            // One more second gives 401 × 0.005 = 2.005, which is just over the MaxSize of 2.
            Assert.IsFalse(videoConverter.CheckSize(401, "VR-3000/5650", Quality.High));
            // A display name that is not in the table throws instead of giving a default.
            Assert.Throws<KeyNotFoundException>(() => videoConverter.CheckSize(1, "VR-9999", Quality.High));
        }

        [Test]
        public void TablesAgree()
        {
            foreach (HardwareNames hardware in Enum.GetValues(typeof(HardwareNames)))
            {
                // The lookup takes index 0, so each HardwareNames member must carry exactly one
                // Description, as every member in Enums does.
                var description = (System.ComponentModel.DescriptionAttribute)typeof(HardwareNames).GetField(hardware.ToString())
                    .GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false)[0];
                // Each description has to map back to its own member, so a name that is mistyped
                // in one table fails the test here.
                Assert.AreEqual(hardware, videoConverter.HardwareStrings[description.Description]);
            }
            // Each device's extension needs an ffmpeg format and both codecs, or a conversion for
            // that device would find no entry.
            foreach (HardwareData data in videoConverter.HDict.Values)
            {
                Assert.IsNotEmpty(videoConverter.GetExtension(data.AssociatedExtension));
                Assert.IsTrue(videoConverter.VideoCodecs.ContainsKey(data.AssociatedExtension));
                Assert.IsTrue(videoConverter.AudioCodecs.ContainsKey(data.AssociatedExtension));
            }
        }

        [Test]
        public void ConvertVideo()
        {
            string videos = Path.Combine(AppContext.BaseDirectory, "TestVideos");
            string output = Path.Combine(Path.GetTempPath(), "VideoConverterTests.avi");
            // File.Delete does not throw when the file is missing, and it removes output left by
            // an earlier run, which could otherwise pass the length check.
            File.Delete(output);
            videoConverter.SetupConverter();

            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // A rate of 1.5 prints as 1,5 in German; ffmpeg takes only 1.5.
                videoConverter.ConvertVideo(Path.Combine(videos, "mpeg4.avi"), output, Extensions.avi, "720:480", 1.5);
            }
            finally
            {
                // The culture is restored in finally so that a failed conversion cannot leave
                // German formatting for the tests that follow.
                CultureInfo.CurrentCulture = culture;
            }
            Assert.IsTrue(new FileInfo(output).Length > 0);

            // A failed ffmpeg run has to surface to the caller as FFMpegException, the type that
            // ConvertMedia throws when ffmpeg exits with a nonzero code.
            Assert.Throws<FFMpegException>(() => videoConverter.ConvertVideo(Path.Combine(videos, "unreadable.mp4"),
                output, Extensions.avi, "720:480", 1.5));
        }
    }
}
