/*
 * Shows conversion progress in a window that binds to its own PercentComplete text. Once loaded,
 * it strips the title bar's close box, so the window closes only through its own buttons. Cancel
 * raises HasCanceled and then closes; Done just closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;


namespace Signing_Content_Creator
{
    /// <summary>
    /// Interaction logic for ModalPopup.xaml
    /// </summary>
    public partial class ModalPopup : Window, INotifyPropertyChanged
    {
     

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000; // The close button

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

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

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private BackgroundWorker backgroundWorker;
        public event EventHandler? HasCanceled;
        public ModalPopup(BackgroundWorker bgWorker)
        {
            InitializeComponent();
            this.Loaded += ModalPopup_Loaded;
            backgroundWorker = bgWorker;
            // Binding to itself lets the XAML read PercentComplete directly.
            this.DataContext = this;
        }

        private void ModalPopup_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // Clearing the WS_SYSMENU bit from the window style removes the system menu and its
            // close box; this runs on Loaded, when the window handle exists.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e) 
        {
            // Subscribers are told before the window closes, and they receive null as event
            // arguments.
            HasCanceled.Invoke(this, null);
            this.Close();
        }

   
    }
}
