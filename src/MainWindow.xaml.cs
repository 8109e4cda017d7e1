/*
 * Connects the window's controls to a MainWindowViewModel that is also the binding DataContext.
 * Browse buttons fill the input and output paths, and the quality box and portrait check box push
 * the user's choices into the view model. The window also listens to the view model's own
 * PropertyChanged, so that a device change recomputes IsMP and any path change reruns Verify.
 * Convert verifies once more, prepares the job with SetUp, then starts the view model's
 * BackgroundWorker under a ModalPopup that stays open until the user closes it or cancels.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Signing_Content_Creator
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private MainWindowViewModel _viewModel = new();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = _viewModel;
            // Subscribing before the start indices are set means any view-model change those
            // selections cause is already handled here.
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;
            HardwareBox.SelectedIndex = 0;
            QualityBox.SelectedIndex = 0;
        }

        private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MainWindowViewModel.SelectedItem))
            {
                // Portrait is offered only for the MP players.
                _viewModel.IsMP = _viewModel.videoConverter.HardwareStrings[_viewModel.SelectedItem] == HardwareNames.MPS;
                // Unchecking clears a portrait choice left over from an MP device, so it is not
                // carried to a device that doesn't offer portrait.
                if (!_viewModel.IsMP)
                {
                    PortraitBox.IsChecked = false;
                }
            }
            // A device change reaches here as an OutputPath change too, since the extension follows
            // the device.
            if (e.PropertyName == nameof(MainWindowViewModel.InputPath) || e.PropertyName == nameof(MainWindowViewModel.OutputPath))
            {
                // Verify decides InvalidFile, which Convert_Click checks before it starts any
                // work.
                _viewModel.Verify();
            }
        }

        private void BrowseInput_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            if (dialog.ShowDialog(this) == true)
            {
                // The output starts beside the input, with the device's extension.
                _viewModel.SelectedInput = dialog.FileName;
                _viewModel.InputFileName = Path.GetFileName(dialog.FileName);
                // OutputPath must hold the input path before ChangeExtension, which swaps in the
                // extension of the current device.
                _viewModel.OutputPath = dialog.FileName;
                _viewModel.ChangeExtension();
                // InputPath is set last, so the Verify that its change sets off already sees the
                // output path with its final extension.
                _viewModel.InputPath = dialog.FileName;
            }
        }

        private void BrowseOutput_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog();
            if (dialog.ShowDialog(this) == true)
            {
                _viewModel.SelectedOutput = dialog.FileName;
            }
        }

        private void Quality_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The quality box's selected item is cast to string and used as a key into
            // QualityStrings.
            _viewModel.SelectedQuality = _viewModel.videoConverter.QualityStrings[(string)QualityBox.SelectedItem];
            _viewModel.Verify();
        }

        private void Portrait_Changed(object sender, RoutedEventArgs e)
        {
            _viewModel.IsPortrait = PortraitBox.IsChecked == true;
        }

        private void Convert_Click(object sender, RoutedEventArgs e)
        {
            // Verify runs again because the paths or choices may have changed since the last
            // check.
            _viewModel.Verify();
            if (_viewModel.InvalidFile)
            {
                return;
            }
            _viewModel.SetUp();
            _viewModel.MpWindow = new ModalPopup(_viewModel.BgWorker) { Owner = this };
            // The cancel handler is attached before ShowDialog, because ShowDialog does not return
            // until the popup closes.
            _viewModel.MpWindow.HasCanceled += _viewModel.HasCanceledTask;
            // The worker starts before ShowDialog, since a start placed after it would wait until
            // the popup had closed.
            _viewModel.BgWorker.RunWorkerAsync();
            _viewModel.MpWindow.ShowDialog();
        }
    }
}
