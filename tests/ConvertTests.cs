/*
 * Runs the converter end to end against real sample files: for one hardware target and quality,
 * each test converts every file under TestVideos into TestOutput, then probes the outputs to check
 * codec, extension and frame size. ConvertAll must run before CheckAll, since it clears earlier
 * outputs and CheckAll inspects whatever non-.txt files the output folder holds. Problems found
 * are written to Errors.txt through one shared writer, followed by a heading naming the test, so
 * each test's findings sit above its title in the log. The boolean fields carry results from these
 * helpers to the assertions.
 */
using System;
using System.Linq;
using NReco.VideoConverter;
using NUnit.Framework;
using NReco.VideoInfo;
using System.Windows;
using System.Text.RegularExpressions;
using System.IO;


namespace Signing_Content_Creator
{
    public class ConvertTests
    {
        /// <summary>
        /// Destination of every converted file; DeletePreviousFiles empties it of non-.txt files
        /// and CheckAll probes what remains.
        /// </summary>
        private string OutputPath = Path.Combine(AppContext.BaseDirectory, "TestOutput");
        private VideoConverter videoConverter = new VideoConverter();
        private FFProbe _ffProbe = new FFProbe();
        string[] files;
        /// <summary>
        /// Created with the fixture instance, so Errors.txt is overwritten then, and construction
        /// fails if the TestOutput folder does not yet exist. Every log line is flushed at once so
        /// the file stays current even when an assertion ends a test.
        /// </summary>
        StreamWriter writer = new StreamWriter(Path.Combine(AppContext.BaseDirectory, "TestOutput", "Errors.txt"));
        /// <summary>
        /// Overwritten by every test before its assertions, so these hold only the latest run's
        /// outcome.
        /// </summary>
        bool hasConvertedAll;
        bool allCorrect;
        NReco.VideoConverter.Format format = new NReco.VideoConverter.Format();
        
        [SetUp]
        public void Setup()
        {
            // Refreshed before each test with every file in TestVideos, whatever its extension.
            files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "TestVideos"));
        }

        /// <summary>
        /// Checks only what the output folder already holds from an earlier conversion; it converts
        /// nothing itself.
        /// </summary>
        public void TestCheckAll()
        {
            allCorrect = CheckAll(Quality.Low, HardwareNames.VR3000,false);
            Assert.IsTrue(allCorrect);
        }

        [Test]
        public void LowVr3000()
        {

            // Conversion runs first because CheckAll judges whatever files are in the output
            // folder; both results are stored before asserting so the heading is logged even when
            // an assertion fails.
            hasConvertedAll = ConvertAll(Quality.Low, HardwareNames.VR3000,false);
            allCorrect = CheckAll(Quality.Low, HardwareNames.VR3000,false);
            writer.WriteLine("LOW VR 3000\n");
            writer.Flush(); 
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);

        }
        
        [Test]
        public void MedVr3000()
        {

            hasConvertedAll = ConvertAll(Quality.Medium, HardwareNames.VR3000,false);
            allCorrect = CheckAll(Quality.Medium, HardwareNames.VR3000,false);
            writer.WriteLine("MEDIUM VR 3000\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);



        }

        [Test]
        public void HighVr3000()
        {

            hasConvertedAll = ConvertAll(Quality.High, HardwareNames.VR3000,false);
            allCorrect = CheckAll(Quality.High, HardwareNames.VR3000,false);
            writer.WriteLine("HIGH VR 3000\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);


        }



        #region VR6000
        [Test]
        public void LowVr6000()
        {

            hasConvertedAll = ConvertAll(Quality.Low, HardwareNames.VR6000,false);
            allCorrect = CheckAll(Quality.Low, HardwareNames.VR6000,false);
            writer.WriteLine("LOW VR 6000\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);


            

        }


        [Test]
        public void MedVr6000()
        {

            hasConvertedAll = ConvertAll(Quality.Medium, HardwareNames.VR6000,false);
            allCorrect = CheckAll(Quality.Medium, HardwareNames.VR6000,false);
            writer.WriteLine("MEDIUM VR 6000\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);

        }

        [Test]
        public void HighVr6000()
        {

            hasConvertedAll = ConvertAll(Quality.High, HardwareNames.VR6000,false);
            allCorrect = CheckAll(Quality.High, HardwareNames.VR6000,false);
            writer.WriteLine("HIGH VR 6000\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);


        }
        #endregion


        #region REIDVD
        [Test]
        public void LowREIDVD()
        {

            hasConvertedAll = ConvertAll(Quality.Low, HardwareNames.REIDVD,false);
            allCorrect = CheckAll(Quality.Low, HardwareNames.REIDVD,false);
            writer.WriteLine("LOW REI DVD\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);


            
        }


        [Test]
        public void MedREIDVD()
        {

            hasConvertedAll = ConvertAll(Quality.Medium, HardwareNames.REIDVD,false);
            allCorrect = CheckAll(Quality.Medium, HardwareNames.REIDVD,false);
            writer.WriteLine("MEDIUM REI DVD\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);



            
            
        }

        [Test]
        public void HighREIDVD()
        {

            hasConvertedAll = ConvertAll(Quality.High, HardwareNames.REIDVD,false);
            allCorrect = CheckAll(Quality.High, HardwareNames.REIDVD,false);
            writer.WriteLine("HIGH REI DVD\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);


        }
       #endregion

        #region ECVR
        [Test]
        public void LowECVR()
        {

            hasConvertedAll = ConvertAll(Quality.Low, HardwareNames.ECVR, false);
            allCorrect = CheckAll(Quality.Low, HardwareNames.ECVR, false);
            writer.WriteLine("LOW ECVR\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);



        }


        [Test]
        public void MedECVR()
        {

            hasConvertedAll = ConvertAll(Quality.Medium, HardwareNames.ECVR, false);
            allCorrect = CheckAll(Quality.Medium, HardwareNames.ECVR, false);
            writer.WriteLine("MEDIUM EVCR\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);

        }

        [Test]
        public void HighECVR()
        {

            hasConvertedAll = ConvertAll(Quality.High, HardwareNames.ECVR, false);
            allCorrect = CheckAll(Quality.High, HardwareNames.ECVR, false);
            writer.WriteLine("HIGH ECVR\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);


        }
        #endregion

        #region MPS
        [Test]
        public void LowMps()
        {

            hasConvertedAll = ConvertAll(Quality.Low, HardwareNames.MPS, false);
            allCorrect = CheckAll(Quality.Low, HardwareNames.MPS, false);
            writer.WriteLine("LOW MPS\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);



        }


        [Test]
        public void MedMps()
        {

            hasConvertedAll = ConvertAll(Quality.Medium, HardwareNames.MPS, false);
            allCorrect = CheckAll(Quality.Medium, HardwareNames.MPS, false);
            writer.WriteLine("MEDIUM MPS\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);

        }

        [Test]
        public void HighMps()
        {

            hasConvertedAll = ConvertAll(Quality.High, HardwareNames.MPS, false);
            allCorrect = CheckAll(Quality.High, HardwareNames.MPS, false);
            writer.WriteLine("HIGH MPS\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);

        }
        [Test]
        public void Portrait()
        {
            // Low-quality MPS settings with the portrait frame size 1080:1920 in place of the
            // hardware's own resolution.
            hasConvertedAll = ConvertAll(Quality.Low, HardwareNames.MPS, true);
            allCorrect = CheckAll(Quality.Low, HardwareNames.MPS, true);
            writer.WriteLine("PORTRAIT\n");
            writer.Flush();
            Assert.IsTrue(hasConvertedAll);
            Assert.IsTrue(allCorrect);

        }
        #endregion

        /// <summary>
        /// Returns false only when a conversion throws; files skipped for an unsupported codec, an
        /// unreadable probe or an oversize estimate are logged but leave the result true, and the
        /// loop always continues to the next file.
        /// </summary>
        public bool ConvertAll(Quality quality, HardwareNames SelectedHardware, bool IsPortrait) //Converts all videos in the directory
        {
            bool convertStatus = true;

            // The hardware lookup happens once, before anything is deleted, so an unknown hardware
            // throws before any file is touched.
            HardwareData data = videoConverter.HDict[SelectedHardware];

            // Clears earlier outputs first so CheckAll later sees only this run's files; .txt
            // files, including the error log, are kept.
            DeletePreviousFiles();
            foreach (var file in files)
            {
                MediaInfo probedFile;
                string outputPath;
                double bitrate;
                string resolution;
                try
                {
                    probedFile = _ffProbe.GetMediaInfo(file);
                    // The first stream's codec name is taken as the file's video codec.
                    string videoCodec = probedFile.Streams[0].CodecName;
                    // A codec is accepted when the NReco Format type has a public field whose name
                    // equals the codec name exactly.
                    bool match = format.GetType().GetFields().Any(x => x.Name == videoCodec);
                    // Format does not list these three codec names, so they are allowed
                    // explicitly.
                    if (videoCodec == "mpeg4" || videoCodec == "mpeg2video" || videoCodec == "mpeg1video")
                    {
                        match = true;
                    }
                    if (!match)
                    {
                        writer.WriteLine(file + " can't be converted. can't convert this format. Format is: " + videoCodec);

                        writer.Flush();
                        continue;

                    }

                    // The output keeps the input's file name but swaps its extension for the
                    // Description text of the hardware's extension value.
                    string outputFile = Path.GetFileName(file);
                    outputFile = Path.ChangeExtension(outputFile, videoConverter.GetExtension(data.AssociatedExtension));
                    outputPath = Path.Combine(OutputPath, outputFile);

                    
                    // The table value is scaled by 1000 for ConvertVideo's "M" suffix: VR3000 at
                    // Low gives 0.0015 × 1000 = 1.5, sent as "-b:v 1.5M".
                    bitrate = (data.BitRate[quality] * 1000);
                }
                catch (Exception)
                {

                    // Reached for any exception in the steps above, including probe failures; only
                    // this file is skipped.
                    writer.WriteLine(file + " format can't be read");
                    writer.Flush();
                    continue;

                }
                


                



                // The size estimate is rate times duration in seconds against MaxSize: for VR3000
                // at Low, 0.0015 × 1200 s = 1.8, within the cap of 2, while 1500 s gives 2.25 and
                // the file is skipped.
                if (videoConverter.CheckSize(probedFile.Duration.TotalSeconds, SelectedHardware, quality))
                {
                    if (IsPortrait)
                    {
                        // Portrait overrides the hardware resolution for every target, not just
                        // MPS.
                        resolution = "1080:1920";
                    }
                    else
                    {
                        resolution = data.Resolution;
                    }



                    try
                    {
                        // A new FFMpegConverter is made per file; ConvertVideo uses the FFMpeg
                        // field, which stays null until SetupConverter runs.
                        videoConverter.SetupConverter();
                        videoConverter.ConvertVideo(file, outputPath, data.AssociatedExtension,resolution, bitrate);
                    }
                    catch (Exception e)
                    {
                        // A failure marks the whole run as failed, but the remaining files are
                        // still converted.
                        convertStatus = false;
                        writer.WriteLine(file + "can't be converted because of " + e.ToString());
                        writer.Flush();
                    }
                    
                }
                else
                {

                    writer.WriteLine(file + "can't be converted. Too large ");
                    writer.Flush();

                }
               




            }

            return convertStatus;


        }


        /// <summary>
        /// Returns true when every probed output matches; any single mismatch makes it false, and
        /// an empty output folder gives true. Unlike ConvertAll, a probe error here is not caught
        /// and ends the test.
        /// </summary>
        public bool CheckAll(Quality quality, HardwareNames selectedHardware, bool IsPortrait) //Checks all converted videos in the output directory
        {








            string[] outputFileNames = Directory.GetFiles(OutputPath);
            MediaInfo probedFile;





            bool state = true;
            HardwareData data = videoConverter.HDict[selectedHardware];

            double bitrateMeasurement = data.BitRate[quality];




            for (int i = 0; i < outputFileNames.Length; i++)
            {



                // The .txt skip keeps the error log from being probed as a video.
                if (Path.GetExtension(outputFileNames[i]) != ".txt")
                {
                    probedFile = _ffProbe.GetMediaInfo(outputFileNames[i]);
                    string rawxml = probedFile.Result.CreateNavigator().OuterXml;
                    
 
                    Extensions extension = data.AssociatedExtension;
                    string extensionString = videoConverter.GetExtension(extension);



                    // The expected codec comes from the same extension table ConvertVideo used, so
                    // both stay in step.
                    string videoCodec = videoConverter.VideoCodecs[extension];

                    // Built as width:height so it compares directly with Resolution strings such
                    // as "720:480".
                    string outputResolution = probedFile.Streams[0].Width.ToString() + ":" + probedFile.Streams[0].Height.ToString();



                    // An output passes only when codec, extension without its dot, and frame size
                    // all match; in portrait mode either the hardware's size or 1080:1920 is
                    // accepted.
                    if (!(probedFile.Streams[0].CodecName == videoCodec && Path.GetExtension(outputFileNames[i]).Replace(".", "") == extensionString  && (outputResolution == data.Resolution || (IsPortrait && outputResolution == "1080:1920"))))
                    {
                        state = false;
                        // The expected resolution printed here is the hardware's own, even in
                        // portrait mode.
                        writer.WriteLine(outputFileNames[i] + "\nConverted file invalid" + "\n Video Extension: " + Path.GetExtension(outputFileNames[i]).Replace(".", "") + " Expected Extension: " + extensionString + "\n Video format: " + probedFile.Streams[0].CodecName + " Expected format: " + videoCodec + "\n resolution: " + outputResolution + " Expected resolution: " + videoConverter.HDict[selectedHardware].Resolution);
                        writer.Flush();
                    }


                }
            }
            return state;


        }




        public double GetBitrate(string rawxml) //parses the xml containing the bitrate into a double
        {
            Regex rx = new Regex("bit_rate=\"(\\d*)\"");
            MatchCollection match = rx.Matches(rawxml);
            return Convert.ToDouble(match[1].Groups[1].Value);
        }

        /// <summary>
        /// Deletes only top-level files in the output folder whose extension is not .txt.
        /// </summary>
        public void DeletePreviousFiles()
        {
            foreach (var file in Directory.GetFiles(OutputPath))
            {
                if (Path.GetExtension(file) != ".txt")
                {
                    File.Delete(file);
                }
            }

        }
    }
}
