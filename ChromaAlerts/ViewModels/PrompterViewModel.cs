using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using CSCore.CoreAudioAPI;
using CSCore.SoundIn;
using ChromaAlerts.Models;
using ChromaAlerts.Services;
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Windows.Input;

namespace ChromaAlerts.ViewModels
{
    class PrompterViewModel : BindableBase
    {
        private TwitchAlertsBackend backend;
        public AlertsSettings AlertsSettings { get; set; }
        public DelegateCommand ResetCommand { get; private set; }
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand ClearHotkeyCommand { get; private set; }
        /// <summary>
        /// Time of the last loud peak or of the last alert, whichever is later.
        /// </summary>
        private DateTime peakReached = DateTime.Now;

        Timer timer;

        private AudioMeterInformation _audioMeterInformation;

        private bool didNotify;
        private bool _focus;
        private string _currentValues = "";

        private WasapiCapture _dummyCapture;

        private ObservableCollection<MMDevice> _devices = new ObservableCollection<MMDevice>();
        private MMDevice _selectedDevice;

        GlobalKeyboardHook _globalKeyboardHook;
        private List<Key> pressedKeys = new List<Key>();


        public PrompterViewModel(TwitchAlertsBackend backend, AlertsSettings alertsSettings)
        {
            this.backend = backend;
            AlertsSettings = alertsSettings;
            LoadAudio();

            _globalKeyboardHook = new GlobalKeyboardHook();
            _globalKeyboardHook.KeyboardPressed += OnKeyPressed;

            AlertsSettings.VoiceHotkey.CollectionChanged += Hotkey_CollectionChanged;
            AlertsSettings.PropertyChanged += AlertsSettings_VoiceHotkeyChanged;

            UpdateHotkeyText();
        }

        private void AlertsSettings_VoiceHotkeyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "VoiceHotkey")
            {
                // A replaced hotkey collection needs its own subscription, or edits to it would
                // not refresh HotkeyText.
                AlertsSettings.VoiceHotkey.CollectionChanged += Hotkey_CollectionChanged;
                UpdateHotkeyText();
            }
        }

        private void LoadAudio()
        {
            timer = new Timer();
            timer.Elapsed += UpdateItems;
            timer.Interval = 250;

            var deviceEnumerator = new MMDeviceEnumerator();

            Devices.Clear();
            foreach (var endpoint in deviceEnumerator.EnumAudioEndpoints(DataFlow.Capture,
                DeviceState.Active))
            {
                Devices.Add(endpoint);
            }

            SelectedDevice = Devices.FirstOrDefault(a => a?.DeviceID == AlertsSettings.VoiceDevice);

            System.Windows.Application.Current.MainWindow.Closing += MainWindow_Closing;
            System.Windows.Application.Current.MainWindow.Deactivated += MainWindow_Deactivated;
            System.Windows.Application.Current.MainWindow.Activated += MainWindow_Activated;

            ResetCommand = new DelegateCommand(ResetSettings);
            SaveCommand = new DelegateCommand(SaveSettings);
            ClearHotkeyCommand = new DelegateCommand(ClearHotkey);
            // This handler is attached after the initial device selection, so the meter starts
            // once, by the explicit call below. The timer must already exist for that call.
            AlertsSettings.PropertyChanged += AlertsSettings_PropertyChanged;
            UpdateActiveDevice();
        }

        private void ClearHotkey()
        {
            AlertsSettings.VoiceHotkey.Clear();
        }

        private void ResetSettings()
        {
            AlertsSettings.ResetVoiceSettings();
            UpdateHotkeyText();
        }

        private void SaveSettings()
        {
            AlertsSettings.SaveVoiceSettings();
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            HasFocus = true;
            CurrentValues = "";
        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            HasFocus = false;
            CurrentValues = "Window needs Focus.";
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            timer?.Stop();
            _dummyCapture?.Stop();
        }

        /// <summary>
        /// Runs every 250 ms on a timer thread. Levels are shown only while the window has focus.
        /// </summary>
        private void UpdateItems(object sender, ElapsedEventArgs e)
        {
            // Read once: the UI thread may clear the field while this tick runs.
            var audioMeterInformation = _audioMeterInformation;
            if (audioMeterInformation == null)
                return;

            string meterValues = " ";

            float[] values = audioMeterInformation.GetChannelsPeakValues();
            foreach (var lastValue in values)
            {
                meterValues += " " + Math.Round(lastValue * 100);
                // Peaks come per channel in 0..1 and are scaled to percent, so 0.42 becomes 42
                // against VoiceThreshold. A loud peak on any channel counts as speech.
                if (lastValue * 100 > AlertsSettings.VoiceThreshold)
                {
                    didNotify = false;
                    peakReached = DateTime.Now;
                }
            }


            // After an alert, peakReached restarts the countdown. With VoiceNotifyOnce off and
            // VoiceTime 30, a 65-second silence alerts at about 30 and about 60 seconds.
            if (DateTime.Now - peakReached > TimeSpan.FromSeconds(AlertsSettings.VoiceTime))
            {
                // With VoiceNotifyOnce on, a quiet stretch alerts once. The next peak above the
                // threshold clears didNotify and re-arms it.
                if (AlertsSettings.VoiceNotifyOnce == false || didNotify == false)
                {
                    didNotify = true;
                    peakReached = DateTime.Now;
                    backend.TriggerVoiceNotification();
                }
            }

            if (HasFocus)
                CurrentValues = meterValues;
        }

        private void AlertsSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "VoiceReaction" || e.PropertyName == "VoiceDevice")
            {
                UpdateActiveDevice();
            }
        }

        public string CurrentValues
        {
            get => _currentValues;
            set => SetProperty(ref _currentValues, value);
        }

        public bool HasFocus
        {
            get => _focus;
            set => SetProperty(ref _focus, value);
        }

        private void UpdateActiveDevice()
        {
            // Any previous capture is torn down first, so at most one stream is open when
            // switching device or turning off.
            _dummyCapture?.Stop();
            _dummyCapture?.Dispose();
            _dummyCapture = null;

            if (SelectedDevice == null || AlertsSettings.VoiceReaction == false)
            {
                _audioMeterInformation = null;
                // Logs only when the meter was actually running.
                if (timer.Enabled)
                    backend.WriteLog("Prompter disabled.");
                timer.Stop();
                return;
            }

            _audioMeterInformation = AudioMeterInformation.FromDevice(_selectedDevice);

            // The capture's data is never read. It keeps the endpoint streaming so that the peak
            // meter reports live levels.
            _dummyCapture = new WasapiCapture(true, AudioClientShareMode.Shared, 250)
            {
                Device = _selectedDevice
            };

            backend.WriteLog("Initializing Prompter with Device: " + SelectedDevice.FriendlyName);

            _dummyCapture.Initialize();
            _dummyCapture.Start();

            // Restarting the countdown here keeps time spent disabled or on another device from
            // counting as silence.
            peakReached = DateTime.Now;
            timer.Start();
        }

        public MMDevice SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                // An unchanged selection does not write VoiceDevice back, which would restart the
                // capture.
                if (_selectedDevice == value)
                    return;

                SetProperty(ref _selectedDevice, value);
                AlertsSettings.VoiceDevice = SelectedDevice.DeviceID;
            }
        }

        public ObservableCollection<MMDevice> Devices
        {
            get => _devices;
            set => SetProperty(ref _devices, value);
        }

        private void Hotkey_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateHotkeyText();
        }

        private void UpdateHotkeyText()
        {
            HotkeyText = String.Join("+", AlertsSettings.VoiceHotkey.Select(a => a.ToString()));
        }

        private string _hotkeyText;

        public string HotkeyText
        {
            get => _hotkeyText;
            set => SetProperty(ref _hotkeyText, value);
        }

        /// <summary>
        /// Performs an action every time a key-event is fired.
        /// </summary>
        /// <param name="sender">GlobalKeyboardHook.</param>
        /// <param name="e">Passes event arguments.</param>
        private void OnKeyPressed(object sender, GlobalKeyboardHookEventArgs e)
        {
            var input = KeyInterop.KeyFromVirtualKey(e.KeyboardData.VirtualCode);
            bool doUpdate = false;

            // Auto-repeat KeyDown events for a key already held are ignored, so the check below
            // runs only when the set of held keys changes.
            if (e.KeyboardState == GlobalKeyboardHook.KeyboardState.KeyDown && !pressedKeys.Contains(input))
            {
                doUpdate = true;
                pressedKeys.Add(input);
            }
            else if (e.KeyboardState == GlobalKeyboardHook.KeyboardState.KeyUp && pressedKeys.Contains(input))
            {
                doUpdate = true;
                pressedKeys.Remove(input);
            }

            // The hotkey is ignored while the window has focus.
            if (doUpdate && AlertsSettings.VoiceHotkey.Count > 0 && HasFocus == false)
            {
                // The held keys must match the hotkey exactly. For a hotkey of Ctrl+F9, holding
                // Ctrl+Shift+F9 does not toggle.
                if (AlertsSettings.VoiceHotkey.All(pressedKeys.Contains) && AlertsSettings.VoiceHotkey.Count == pressedKeys.Count)
                {
                    // The VoiceReaction handler reacts to this change by starting or stopping the
                    // meter.
                    AlertsSettings.VoiceReaction = !AlertsSettings.VoiceReaction;
                    e.Handled = true;
                }
            }
        }
    }
}
