/*
 * Holds the alert and voice settings as bindable properties and moves them to and from the
 * application's settings stores. Every setter goes through SetProperty, which stores the value and
 * raises change notification. The constructor overwrites the field defaults by loading alert
 * settings from Properties.Settings and voice settings from Properties.VoiceSettings. The Save
 * methods copy the properties back and persist them, and the Reset methods restore stored defaults
 * and reload. Chat effect sources are stored as one XML string written and read by XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;

namespace ChromaAlerts.Models
{
    public class AlertsSettings : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// These initial values only last until LoadSettings runs in the constructor and replaces
        /// them with stored values.
        /// </summary>
        private Color followColor = Colors.Yellow;
        private Color subColor = Color.FromRgb(100, 65, 165);
        private Color donationColor = Colors.Red;
        private Color hostColor = Colors.Blue;
        private Color bitsColor = Colors.White;
        private int flashSpeed = 300;
        private int flashTimes = 5;
        private bool followReaction = true;
        private bool subReaction = true;
        private bool donationReaction = true;
        private bool hostReaction = true;
        private bool chatReaction = false;
        private bool bitsReaction = true;
        private bool subWave = false;
        private bool followWave = false;
        private bool bitsWave = false;
        private bool donationWave = false;
        private bool hostWave = false;
        private bool minimizeToTray = true;
        private bool voiceWave = false;
        private bool voiceReaction = false;
        private int voiceTime = 5;
        private bool voiceNotifyOnce = false;
        private int voiceFlashSpeed = 10;
        private int voiceFlashTimes = 10;
        private int voiceThreshold = 10;
        private string voiceDevice = "";
        private Color voiceColor = Colors.Red;
        /// <summary>
        /// The load methods swap VoiceHotkey for a new collection. EffectSource is also swapped for
        /// a default list, which is then cleared and refilled if stored sources load.
        /// </summary>
        private ObservableCollection<Key> _voiceHotkey = new ObservableCollection<Key>();
        private ObservableCollection<IEffectSource> effectSource = new ObservableCollection<IEffectSource>();


        /// <summary>
        /// Prism's SetProperty raises PropertyChanged only when the new value differs from the
        /// stored one.
        /// </summary>
        public Color FollowColor
        {
            get { return followColor; }
            set { SetProperty(ref followColor, value); }
        }

        public Color SubColor
        {
            get { return subColor; }
            set { SetProperty(ref subColor, value); }
        }

        public Color DonationColor
        {
            get { return donationColor; }
            set { SetProperty(ref donationColor, value); }
        }
        public Color HostColor
        {
            get { return hostColor; }
            set { SetProperty(ref hostColor, value); }
        }
        public Color BitsColor
        {
            get { return bitsColor; }
            set { SetProperty(ref bitsColor, value); }
        }

        public int FlashSpeed
        {
            get { return flashSpeed; }
            set { SetProperty(ref flashSpeed, value); }
        }

        public int FlashTimes
        {
            get { return flashTimes; }
            set { SetProperty(ref flashTimes, value); }
        }

        public bool FollowReaction
        {
            get { return followReaction; }
            set { SetProperty(ref followReaction, value); }
        }
        public bool SubReaction
        {
            get { return subReaction; }
            set { SetProperty(ref subReaction, value); }
        }
        public bool DonationReaction
        {
            get { return donationReaction; }
            set { SetProperty(ref donationReaction, value); }
        }

        public bool HostReaction
        {
            get { return hostReaction; }
            set { SetProperty(ref hostReaction, value); }
        }

        public bool BitsReaction
        {
            get { return bitsReaction; }
            set { SetProperty(ref bitsReaction, value); }
        }
        public bool ChatReaction
        {
            get { return chatReaction; }
            set { SetProperty(ref chatReaction, value); }
        }
        public bool SubWave
        {
            get { return subWave; }
            set { SetProperty(ref subWave, value); }
        }
        public bool FollowWave
        {
            get { return followWave; }
            set { SetProperty(ref followWave, value); }
        }

        public bool BitsWave
        {
            get { return bitsWave; }
            set { SetProperty(ref bitsWave, value); }
        }
        public bool DonationWave
        {
            get { return donationWave; }
            set { SetProperty(ref donationWave, value); }
        }
        public bool HostWave
        {
            get { return hostWave; }
            set { SetProperty(ref hostWave, value); }
        }

        /// <summary>
        /// Unlike the other setters, this one writes AppSettings and saves right away, before
        /// updating the field. The value is therefore persisted without SaveAlertSettings, and
        /// LoadAlertSettings triggers a save each time it assigns it.
        /// </summary>
        public bool MinimizeToTray { get => minimizeToTray;
            set
            {
                Properties.AppSettings.Default.MinimizeToTray = value;
                Properties.AppSettings.Default.Save();

                SetProperty(ref minimizeToTray, value);

            }
        }

        public bool VoiceWave
        {
            get { return voiceWave; }
            set { SetProperty(ref voiceWave, value); }
        }

        public bool VoiceReaction { get => voiceReaction; set => SetProperty(ref voiceReaction, value); }

        public bool VoiceNotifyOnce { get => voiceNotifyOnce; set => SetProperty(ref voiceNotifyOnce, value); }

        public int VoiceTime { get => voiceTime; set => SetProperty(ref voiceTime, value); }

        public int VoiceFlashSpeed { get => voiceFlashSpeed; set => SetProperty(ref voiceFlashSpeed, value); }

        public int VoiceFlashTimes { get => voiceFlashTimes; set => SetProperty(ref voiceFlashTimes, value); }

        public int VoiceThreshold { get => voiceThreshold; set => SetProperty(ref voiceThreshold, value); }

        public string VoiceDevice { get => voiceDevice; set => SetProperty(ref voiceDevice, value); }

        public Color VoiceColor { get => voiceColor; set => SetProperty(ref voiceColor, value); }

        /// <summary>
        /// Replacing the collection raises change notification for the property, while edits inside
        /// it raise only the collection's own events.
        /// </summary>
        public ObservableCollection<Key> VoiceHotkey { get => _voiceHotkey; set => SetProperty(ref _voiceHotkey, value); }

        public ObservableCollection<IEffectSource> EffectSource { get => effectSource; set => SetProperty(ref effectSource, value); }

        /// <summary>
        /// Starts with the types ChatMessageContains and ChatMessageLines; the load, save and reset
        /// methods here never touch it.
        /// </summary>
        public List<Type> NewEffectSource { get; set; } = new List<Type>() { typeof(ChatMessageContains), typeof(ChatMessageLines) };
        /// <summary>
        /// Settings load at construction, so every new instance starts from the stored values.
        /// </summary>
        public AlertsSettings()
        {
            LoadSettings();
        }

        private void LoadSettings()
        {
            // The two groups read separate stores and do not depend on each other's results.
            LoadAlertSettings();
            LoadVoiceSettings();
        }

        private void LoadVoiceSettings()
        {
            VoiceColor = Properties.VoiceSettings.Default.VoiceColor;
            VoiceThreshold = Properties.VoiceSettings.Default.VoiceThreshold;
            VoiceTime = Properties.VoiceSettings.Default.VoiceTime;
            VoiceWave = Properties.VoiceSettings.Default.VoiceWave;
            VoiceDevice = Properties.VoiceSettings.Default.VoiceDevice;
            VoiceReaction = Properties.VoiceSettings.Default.VoiceReaction;
            VoiceFlashSpeed = Properties.VoiceSettings.Default.VoiceFlashSpeed;
            VoiceFlashTimes = Properties.VoiceSettings.Default.VoiceFlashTimes;
            VoiceNotifyOnce = Properties.VoiceSettings.Default.VoiceNotifyOnce;
            // A null stored list gives an empty collection, so VoiceHotkey is never null after
            // loading.
            if(Properties.VoiceSettings.Default.VoiceHotKey != null)
            {
                VoiceHotkey = new ObservableCollection<Key>(Properties.VoiceSettings.Default.VoiceHotKey);
            }
            else
            {
                VoiceHotkey = new ObservableCollection<Key>();
            }
        }

        private void LoadAlertSettings()
        {
            FollowColor = Properties.Settings.Default.FollowColor;
            SubColor = Properties.Settings.Default.SubColor;
            DonationColor = Properties.Settings.Default.DonationColor;
            HostColor = Properties.Settings.Default.HostColor;
            BitsColor = Properties.Settings.Default.BitsColor;
            FollowReaction = Properties.Settings.Default.FollowReaction;
            SubReaction = Properties.Settings.Default.SubReaction;
            DonationReaction = Properties.Settings.Default.DonationReaction;
            HostReaction = Properties.Settings.Default.HostReaction;
            ChatReaction = Properties.Settings.Default.ChatReaction;
            BitsReaction = Properties.Settings.Default.BitsReaction;
            FlashSpeed = Properties.Settings.Default.FlashSpeed;
            FlashTimes = Properties.Settings.Default.FlashTimes;
            FollowWave = Properties.Settings.Default.FollowWave;
            SubWave = Properties.Settings.Default.SubWave;
            HostWave = Properties.Settings.Default.HostWave;
            DonationWave = Properties.Settings.Default.DonationWave;
            BitsWave = Properties.Settings.Default.BitsWave;
            // Read from AppSettings, not Settings, so ResetAlertSettings does not change it.
            MinimizeToTray = Properties.AppSettings.Default.MinimizeToTray;
            // XmlSerializer can handle the list because IEffectSource is an abstract class that
            // names the concrete source types with XmlInclude.
            XmlSerializer serializer = new XmlSerializer(typeof(List<IEffectSource>));
            // Three default sources, which stay in place when the stored XML cannot be read.
            EffectSource = new ObservableCollection<IEffectSource>()
            {
                new ChatMessageContains()
                {
                    Color = Colors.Lime,
                    Message = "Kappa"
                },
        new ChatMessageContains()
                {
                    Color = Colors.Aqua,
                    Message = "lul"
                },
        new ChatMessageLines()
                {
                    Color = Colors.MistyRose,
                        NumberOfLines = 5
                }
            };
            // StringReader throws on a null string, and Deserialize throws on text that is not a
            // valid list. In either case the catch keeps the defaults.
            try
            {
                using (TextReader reader = new StringReader(Properties.Settings.Default.ChatEffectSources))
                {
                    // Now, call deserialize.
                    var result = (List<IEffectSource>)serializer.Deserialize(reader);
                    // The same collection instance is kept and refilled only after deserializing
                    // succeeds, so a failure never leaves it half filled. A stored empty list
                    // leaves no sources at all.
                    EffectSource.Clear();
                    foreach (var item in result)
                    {
                        EffectSource.Add(item);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        /// <summary>
        /// Reset restores the voice store's defaults and Save persists them before reloading, so
        /// the properties and the store agree afterwards.
        /// </summary>
        public void ResetVoiceSettings()
        {
            Properties.VoiceSettings.Default.Reset();
            Properties.VoiceSettings.Default.Save();
            LoadVoiceSettings();
        }

        public void SaveVoiceSettings()
        {
            Properties.VoiceSettings.Default.VoiceColor = VoiceColor;
            Properties.VoiceSettings.Default.VoiceThreshold = VoiceThreshold;
            Properties.VoiceSettings.Default.VoiceTime = VoiceTime;
            Properties.VoiceSettings.Default.VoiceWave = VoiceWave;
            Properties.VoiceSettings.Default.VoiceDevice = VoiceDevice;
            Properties.VoiceSettings.Default.VoiceReaction = VoiceReaction;
            Properties.VoiceSettings.Default.VoiceFlashSpeed = VoiceFlashSpeed;
            Properties.VoiceSettings.Default.VoiceFlashTimes = VoiceFlashTimes;
            Properties.VoiceSettings.Default.VoiceNotifyOnce = VoiceNotifyOnce;
            // ToList copies the hotkeys, so later edits to VoiceHotkey reach the store only at the
            // next save.
            Properties.VoiceSettings.Default.VoiceHotKey = VoiceHotkey.ToList();
            Properties.VoiceSettings.Default.Save();
        }

        /// <summary>
        /// This also resets ChatEffectSources, so LoadAlertSettings rebuilds the sources from the
        /// reset stored text, or keeps the three defaults if that text cannot be deserialized.
        /// </summary>
        public void ResetAlertSettings()
        {
            Properties.Settings.Default.Reset();
            Properties.Settings.Default.Save();
            LoadAlertSettings();
        }

        /// <summary>
        /// MinimizeToTray is not written here; its own setter saves it to AppSettings.
        /// </summary>
        public void SaveAlertSettings()
        {            
            Properties.Settings.Default.FollowColor = FollowColor;
            Properties.Settings.Default.SubColor = SubColor;
            Properties.Settings.Default.DonationColor = DonationColor;
            Properties.Settings.Default.HostColor = HostColor;
            Properties.Settings.Default.BitsColor = BitsColor;
            Properties.Settings.Default.FollowReaction = FollowReaction;
            Properties.Settings.Default.SubReaction = SubReaction;
            Properties.Settings.Default.DonationReaction = DonationReaction;
            Properties.Settings.Default.HostReaction = HostReaction;
            Properties.Settings.Default.BitsReaction = BitsReaction;
            Properties.Settings.Default.FlashSpeed = FlashSpeed;
            Properties.Settings.Default.FlashTimes = FlashTimes;
            Properties.Settings.Default.ChatReaction = ChatReaction;
            Properties.Settings.Default.FollowWave = FollowWave;
            Properties.Settings.Default.SubWave = SubWave;
            Properties.Settings.Default.HostWave = HostWave;
            Properties.Settings.Default.DonationWave = DonationWave;
            Properties.Settings.Default.BitsWave = BitsWave;
            // Serializes the current sources into one string, the same format LoadAlertSettings
            // reads back.
            XmlSerializer serializer = new XmlSerializer(typeof(List<IEffectSource>));
            StringBuilder text = new StringBuilder();
            using (TextWriter writer = new StringWriter(text))
            {
                serializer.Serialize(writer, EffectSource.ToList());
            }
            Properties.Settings.Default.ChatEffectSources = text.ToString();
            Properties.Settings.Default.Save();
        }
    }
}
