/*
 * The window is its own change-notifying binding source. LoadDevices runs at construction and on
 * refresh; choosing the first device goes through the SelectedDevice setter, which starts
 * LoadApps. Both lists are fetched through Task.Run, and after the await the result is assigned
 * back on the UI thread, raising the change notification there.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using SmaliDebugBridge.DeviceBridge;

namespace DALSAFEN.Windows.Debugger
{
    /// <summary>
    /// Interaction logic for DebugDeviceManagerWindow.xaml: the attached devices and the
    /// debuggable apps of the selected one.
    /// </summary>
    public partial class DebugDeviceManagerWindow : Window, INotifyPropertyChanged
    {
        private List<DebugDevice> _Devices;
        private DebugDevice _SelectedDevice;
        private List<DebugApp> _Apps;

        public List<DebugDevice> Devices
        {
            get { return _Devices; }
            set
            {
                _Devices = value;
                OnPropertyChanged();
            }
        }

        public DebugDevice SelectedDevice
        {
            get { return _SelectedDevice; }
            set
            {
                _SelectedDevice = value;
                OnPropertyChanged();
                // Every assignment reloads the apps, whether from code or from a bound selection,
                // even when the same device is set again.
                LoadApps();
            }
        }

        public List<DebugApp> Apps
        {
            get { return _Apps; }
            set
            {
                _Apps = value;
                OnPropertyChanged();
            }
        }

        public DebugDeviceManagerWindow()
        {
            InitializeComponent();
            LoadDevices();
        }

        /// <summary>
        /// adb calls block, so the lists are read off the UI thread.
        /// </summary>
        private async void LoadDevices()
        {
            // Empties the app list first, so the previous device's apps don't show while devices
            // are being fetched.
            Apps = new List<DebugApp>();
            Devices = await Task.Run(() => DeviceManager.GetAttachedDevices());
            // With no devices attached, the selection is left as it was.
            if (Devices.Count > 0)
                SelectedDevice = Devices[0];
        }

        private async void LoadApps()
        {
            // Copied to a local so the background call uses the device selected when the load
            // began.
            DebugDevice device = SelectedDevice;
            Apps = device == null ? new List<DebugApp>() : await Task.Run(() => device.GetDebugApps());
        }

        #region Events

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            LoadDevices();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region Event Definitions

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters call this without
        /// arguments.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = this.PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
