// Stand-in for the NReco.VideoInfo package, which NuGet does not serve here. It holds only the
// members that Signing_Content_Creator calls and runs the ffprobe program found on PATH.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.XPath;

namespace NReco.VideoInfo
{
    public class FFProbe
    {
        /// <summary>
        /// Probes the format and streams of a file. Throws when ffprobe can't read it.
        /// </summary>
        public MediaInfo GetMediaInfo(string inputFile)
        {
            var startInfo = new ProcessStartInfo("ffprobe")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (string arg in new[] { "-v", "error", "-print_format", "xml", "-show_format", "-show_streams", inputFile })
            {
                startInfo.ArgumentList.Add(arg);
            }
            using Process process = Process.Start(startInfo);
            var errorText = process.StandardError.ReadToEndAsync();
            string xml = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidDataException(inputFile + ": " + errorText.Result);
            }
            return new MediaInfo(new XPathDocument(new StringReader(xml)));
        }
    }

    public class MediaInfo
    {
        /// <summary>ffprobe's XML output.</summary>
        public XPathDocument Result { get; }
        public TimeSpan Duration { get; }
        /// <summary>The streams in ffprobe's order, first stream first.</summary>
        public StreamInfo[] Streams { get; }

        public MediaInfo(XPathDocument result)
        {
            Result = result;
            XPathNavigator root = result.CreateNavigator();
            string duration = root.SelectSingleNode("/ffprobe/format/@duration")?.Value;
            if (duration != null)
            {
                Duration = TimeSpan.FromSeconds(double.Parse(duration, CultureInfo.InvariantCulture));
            }
            Streams = root.Select("/ffprobe/streams/stream").Cast<XPathNavigator>()
                .Select(stream => new StreamInfo
                {
                    CodecName = stream.GetAttribute("codec_name", ""),
                    Width = int.TryParse(stream.GetAttribute("width", ""), out int width) ? width : 0,
                    Height = int.TryParse(stream.GetAttribute("height", ""), out int height) ? height : 0
                }).ToArray();
        }

        public class StreamInfo
        {
            public string CodecName { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }
}
