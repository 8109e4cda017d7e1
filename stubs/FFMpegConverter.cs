// Stand-in for the NReco.VideoConverter package, which NuGet does not serve here. It holds only the
// members that Signing_Content_Creator calls and runs the ffmpeg program found on PATH.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace NReco.VideoConverter
{
    public class FFMpegConverter
    {
        private static readonly Regex DurationPattern = new Regex(@"Duration: (\d+:\d\d:\d\d\.\d+)");
        private static readonly Regex TimePattern = new Regex(@"time=(\d+:\d\d:\d\d\.\d+)");

        private Process? _process;
        private bool _aborted;

        public event EventHandler<ConvertProgressEventArgs>? ConvertProgress;

        /// <summary>
        /// Runs ffmpeg and returns when it ends. Throws FFMpegException with ffmpeg's error text when
        /// it fails, and returns quietly when Abort stopped it.
        /// </summary>
        public void ConvertMedia(string inputFile, string? inputFormat, string outputFile, string outputFormat, ConvertSettings settings)
        {
            var args = new StringBuilder("-y -nostdin -hide_banner");
            if (inputFormat != null)
            {
                args.Append(" -f ").Append(inputFormat);
            }
            args.Append(" -i \"").Append(inputFile).Append('"');
            // Both codec options are written even when a codec is null, which leaves a bare -c:v
            // or -c:a for ffmpeg, whereas NReco adds a codec option only when one is set.
            args.Append(" -c:v ").Append(settings.VideoCodec).Append(" -c:a ").Append(settings.AudioCodec);
            args.Append(' ').Append(settings.CustomOutputArgs);
            args.Append(" -f ").Append(outputFormat).Append(" \"").Append(outputFile).Append('"');

            var process = new Process();
            process.StartInfo = new ProcessStartInfo("ffmpeg", args.ToString())
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            var errorText = new StringBuilder();
            TimeSpan totalDuration = TimeSpan.Zero;
            process.ErrorDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                {
                    return;
                }
                Match time = TimePattern.Match(e.Data);
                if (time.Success)
                {
                    if (totalDuration > TimeSpan.Zero)
                    {
                        ConvertProgress?.Invoke(this, new ConvertProgressEventArgs(ParseTime(time), totalDuration));
                    }
                    return;
                }
                Match duration = DurationPattern.Match(e.Data);
                if (duration.Success)
                {
                    totalDuration = ParseTime(duration);
                }
                errorText.AppendLine(e.Data);
            };

            _aborted = false;
            process.Start();
            _process = process;
            process.BeginErrorReadLine();
            process.WaitForExit();
            _process = null;

            if (_aborted)
            {
                return;
            }
            if (process.ExitCode != 0)
            {
                throw new FFMpegException(errorText.ToString());
            }
            ConvertProgress?.Invoke(this, new ConvertProgressEventArgs(totalDuration, totalDuration));
        }

        /// <summary>
        /// Kills a running ffmpeg. With nothing running it does nothing.
        /// </summary>
        public void Abort()
        {
            Process? process = _process;
            if (process != null)
            {
                _aborted = true;
                process.Kill();
            }
        }

        private static TimeSpan ParseTime(Match match)
        {
            return TimeSpan.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
        }
    }

    public class ConvertSettings
    {
        /// <summary>Arguments placed as written after the codecs and before the output.</summary>
        public string CustomOutputArgs { get; set; }
        public string VideoCodec { get; set; }
        public string AudioCodec { get; set; }
    }

    public class ConvertProgressEventArgs : EventArgs
    {
        public TimeSpan Processed { get; }
        public TimeSpan TotalDuration { get; }

        public ConvertProgressEventArgs(TimeSpan processed, TimeSpan totalDuration)
        {
            Processed = processed;
            TotalDuration = totalDuration;
        }
    }

    public class FFMpegException : Exception
    {
        public FFMpegException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Names of ffmpeg formats.
    /// </summary>
    public class Format
    {
        public const string avi = "avi";
        public const string flv = "flv";
        public const string h264 = "h264";
        public const string matroska = "matroska";
        public const string mov = "mov";
        public const string mp4 = "mp4";
        public const string mpeg = "mpeg";
        public const string webm = "webm";
    }
}
