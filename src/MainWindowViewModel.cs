/*
 * Holds the main window's state: input and output paths, the chosen hardware and quality, and the
 * error text. It checks a chosen file and runs the conversion on a background worker while a modal
 * popup shows progress. The hardware list is built from the Description attributes of the
 * HardwareNames enum, and choosing an entry rewrites the output extension to match that hardware.
 * SetUp must run before the worker starts, since it prepares the converter and wires every
 * handler. Progress goes from the converter's ConvertProgress event through ReportProgress to the
 * popup, completion clears the form, and probing or conversion errors are appended to a log file.
 */
using NReco.VideoInfo;
using NReco.VideoConverter;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System;
using System.Reflection;
using System.Collections.ObjectModel;
using Microsoft.Win32;

namespace Signing_Content_Creator
{
    internal class MainWindowViewModel : INotifyPropertyChanged
    {
        private string _inputPath;
        public string InputPath
        {
            get { return _inputPath; }
            set
            {
                _inputPath = value;
                OnPropertyChanged(nameof(InputPath));
            }
        }

        private string _outputPath;
        public string OutputPath
        {
            get { return _outputPath; }
            set
            {
                _outputPath = value;
                OnPropertyChanged(nameof(OutputPath));
            }
        }

        private string _inputFileName;
        public string InputFileName
        {
            get { return _inputFileName; }
            set
            {
                _inputFileName = value;
                OnPropertyChanged(nameof(InputFileName));
            }
        }

        private string _errorText;
        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }

        private string _percentComplete;
        public string PercentComplete
        {
            get { return _percentComplete; }
            set 
            {  
                _percentComplete = value;
                OnPropertyChanged(nameof(PercentComplete));
            }
        }


        /// <summary>
        /// Filled once by the constructor with description texts, and these same strings serve as
        /// the keys for HardwareStrings in ChangeExtension and DoWork.
        /// </summary>
        public ObservableCollection<string> Hardware { get; } = new();
        public ObservableCollection<string> Qualities { get; } = new ObservableCollection<string>(System.Enum.GetNames(typeof(Quality)));
        /// <summary>
        /// A plain field that raises no change notice, read by Verify and DoWork when sizing and
        /// converting.
        /// </summary>
        public Quality SelectedQuality;
        public VideoConverter videoConverter = new();

        private bool _isMP = true;
        public bool IsMP
        {
            get { return _isMP; }
            set 
            { 
                _isMP = value;
                OnPropertyChanged(nameof(IsMP));
            }
        }

        private NReco.VideoInfo.FFProbe _ffProbe = new();
        private Format _format = new();

        private bool _invalidFile;
        public bool InvalidFile
        {
            get { return _invalidFile; }
            set 
            { 
                _invalidFile = value;
                OnPropertyChanged(nameof(InvalidFile));
            }
        }

        private string _selectedItem;
        public string SelectedItem
        {
            get { return _selectedItem; }
            set 
            { 
                // ChangeExtension runs before the notice, so OutputPath already carries the new
                // hardware's extension when SelectedItem is reported as changed.
                _selectedItem = value;
                ChangeExtension();
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public BackgroundWorker BgWorker;
        public ModalPopup MpWindow;
        private string _SCCPath;

        public MainWindowViewModel()
        {

            // Each enum member adds one entry per DescriptionAttribute it carries, so a member
            // with none adds nothing to the list.
            foreach (var hardware in Enum.GetNames(typeof(HardwareNames)))
            {
                foreach (DescriptionAttribute attribute in typeof(HardwareNames).GetField(hardware).
                    GetCustomAttributes(typeof(DescriptionAttribute), true))
                {

                    Hardware.Add(attribute.Description);
                }
            }
            InvalidFile = false;
            SelectedOutput = null;
            // Log folder under the common application data folder, used by WriteLogFile.
            _SCCPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VALRADOR");
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public bool IsPortrait;
        public string SelectedOutput;
        public string SelectedInput;

        private void ProgressMade(object? sender, ConvertProgressEventArgs e)
        {
            // Converts elapsed time to a whole percentage, truncated by the cast: 30 s of a 120 s
            // clip gives 25, and 99.9% gives 99.
            BgWorker.ReportProgress((int)((e.Processed.TotalSeconds / e.TotalDuration.TotalSeconds) * 100));
        }
        private void _bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            HardwareData data = videoConverter.HDict[videoConverter.HardwareStrings[this.SelectedItem]];
            // The table rate is scaled by 1000 before conversion, so 0.005 becomes 5, passed on as 5M.
            double bitrate = data.BitRate[SelectedQuality] * 1000;

            string resolution;
            // Portrait output uses a fixed 1080:1920 and ignores the hardware table's resolution.
            if (IsPortrait)
            {
                resolution = "1080:1920";
            }
            else
            {
                resolution = data.Resolution;
            }

            // A chosen save location keeps OutputPath's file name but moves it into that folder,
            // then the hardware extension is applied again: a location of D:\out\x.mp4 with
            // OutputPath C:\in\clip.avi gives D:\out\clip.avi before the extension swap.
            if (SelectedOutput != null)
            {
                OutputPath = Path.Combine(Path.GetDirectoryName(SelectedOutput), Path.GetFileName(OutputPath));
                ChangeExtension();
            }
            try
            {
                videoConverter.ConvertVideo(InputPath, OutputPath,
                                       data.AssociatedExtension, resolution, bitrate);
            }
            catch (FFMpegException ex)
            {
                WriteLogFile(ex.ToString());
                // DoWork runs off the UI thread, so the popup is closed through its dispatcher. The
                // exception is passed on so that WorkComplete can tell the user.
                MpWindow.Dispatcher.Invoke(() =>
                {
                    InvalidFile = false;
                    MpWindow.Close();
                });
                throw;

            }
           


        }

        private void _bgWorker_ProgressChanged(object? sender, ProgressChangedEventArgs e)
        {
            // Once progress reaches 100, Cancel is swapped for Done and cancellation is requested
            // from the worker.
            if (e.ProgressPercentage >= 100) 
            {
                MpWindow.CancelButton.Visibility = Visibility.Hidden;
                MpWindow.DoneButton.Visibility = Visibility.Visible;
                BgWorker.CancelAsync();
            }
            // Builds text such as "Converting: 42%" and copies it into the popup, which raises its
            // own change notice for its binding.
            PercentComplete = "Converting: ";
            PercentComplete += e.ProgressPercentage.ToString();
            PercentComplete += "%";
            MpWindow.PercentComplete = PercentComplete;
            MpWindow.ModalProgress.Value = e.ProgressPercentage;
        }

        private void _bgWorker_WorkComplete(object? sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted follows success, failure and cancel alike, so the form is cleared
            // each time, and a failure leaves its message. Verify then marks it invalid until new
            // paths are given.
            InputPath = "";
            OutputPath = "";
            InputFileName = "";
            ErrorText = e.Error == null ? "" : "Conversion failed";
            // Called on every completion, whether the run ended in success, failure or cancel.
            videoConverter.CancelConvert();
            InvalidFile = false;
        }

        //verifying that it is a valid file
        public void Verify() 
        {
            // Clears earlier results first, so each call judges only the current paths.
            InvalidFile = false;
            ErrorText = "";


            // A blank path marks the file invalid and returns before probing.
            if (String.IsNullOrWhiteSpace(InputPath) || String.IsNullOrWhiteSpace(OutputPath))
            {
                InvalidFile = true;
                return; 
            }
            else if (File.Exists(OutputPath)) 
            {
                // An existing output file only warns; it does not mark the file invalid, and a
                // later error text replaces this warning.
                ErrorText = "Output file exists. Converting will overwrite it";
            }

        
            try 
            {
                // The probed duration, the selected hardware and the selected quality decide
                // whether the result stays under the size limit.
                var ffmpegInfo = _ffProbe.GetMediaInfo(InputPath);
                if (!videoConverter.CheckSize(ffmpegInfo.Duration.TotalSeconds, this.SelectedItem, this.SelectedQuality)) 
                {
                    ErrorText = "Converted file will be over max size limit";
                    InvalidFile = true;
                }
            }
            catch (Exception e) 
            {
                ErrorText = "That file isn't supported";
                InvalidFile = true;
                WriteLogFile(e.ToString());
            }
            
        }
        public void ChangeExtension()
        {
            HardwareData data = videoConverter.HDict[videoConverter.HardwareStrings[this.SelectedItem]];
            // Replaces OutputPath's current extension, or appends one if it has none, using the
            // hardware's AssociatedExtension text.
            OutputPath = Path.ChangeExtension(OutputPath, data.AssociatedExtension.ToString());
        }

        public void WriteLogFile(string exception)
        {
            // The folder is created first because AppendAllText does not create missing
            // directories.
            Directory.CreateDirectory(_SCCPath);
            // Each entry is the local time, a space, the exception text and a newline.
            File.AppendAllText(Path.Combine(_SCCPath, "log.txt"), DateTime.Now + " " + exception + Environment.NewLine);
        }

        /// <summary>
        /// Call once before starting the worker, because it creates the worker and hooks the
        /// converter's progress event to ProgressMade.
        /// </summary>
        public void SetUp()
        {
            videoConverter.SetupConverter();
            videoConverter.FFMpeg.ConvertProgress += ProgressMade;
            BgWorker = new BackgroundWorker();
            BgWorker.WorkerReportsProgress = true;
            BgWorker.WorkerSupportsCancellation = true;
            BgWorker.ProgressChanged += _bgWorker_ProgressChanged;
            BgWorker.DoWork += _bgWorker_DoWork;
            BgWorker.RunWorkerCompleted += _bgWorker_WorkComplete;
        }

        /// <summary>
        /// Has the EventHandler signature so it can be subscribed to ModalPopup.HasCanceled; it
        /// stops the converter and asks the worker to cancel.
        /// </summary>
        public void HasCanceledTask(object? sender, EventArgs e)
        {
            videoConverter.CancelConvert();
            BgWorker.CancelAsync();
        }


    }
}
