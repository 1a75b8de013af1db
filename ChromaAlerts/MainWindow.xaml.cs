using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ChromaAlerts.APIs.Services;
using ChromaAlerts.Models;
using ChromaAlerts.Services;
using ChromaAlerts.ViewModels;

namespace ChromaAlerts
{
    /// <summary>
    /// Creates the settings, the backend and the prompter, and gives each tab its own.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly AlertsSettings alertsSettings;
        private readonly TwitchAlertsBackend backend;

        public MainWindow()
        {
            InitializeComponent();
            alertsSettings = new AlertsSettings();
            backend = new TwitchAlertsBackend(alertsSettings);
            AlertsTab.DataContext = alertsSettings;
            // PrompterViewModel listens to Application.Current.MainWindow, which this window is.
            PrompterTab.DataContext = new PrompterViewModel(backend, alertsSettings);
            ServicesTab.DataContext = backend;
        }

        private void AddEffectSource_Click(object sender, RoutedEventArgs e)
        {
            // The selected type needs a public parameterless constructor. With nothing selected,
            // the cast gives a null type and CreateInstance throws.
            alertsSettings.EffectSource.Add((IEffectSource)Activator.CreateInstance((Type)NewEffectSourceType.SelectedItem));
        }

        private void RemoveEffectSource_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, `as` passes null to Remove.
            alertsSettings.EffectSource.Remove(EffectSourceList.SelectedItem as IEffectSource);
        }

        private void SaveAlerts_Click(object sender, RoutedEventArgs e)
        {
            alertsSettings.SaveAlertSettings();
        }

        private void ResetAlerts_Click(object sender, RoutedEventArgs e)
        {
            alertsSettings.ResetAlertSettings();
        }

        /// <summary>
        /// Records each key pressed in the box into the hotkey, once.
        /// </summary>
        private void HotkeyBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey, so Alt+F
            // is recorded as F.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (!alertsSettings.VoiceHotkey.Contains(key))
                alertsSettings.VoiceHotkey.Add(key);
            // Marking the preview handled keeps the key from also being typed into the box.
            e.Handled = true;
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            // Each button's Tag holds the service it controls.
            var service = (IStreamEventApi)((FrameworkElement)sender).Tag;
            // Start runs on the thread pool, so a slow connect does not block the UI thread.
            Task.Run(service.Start);
        }

        /// <summary>
        /// Unlike Connect, Stop runs on the UI thread and the click waits for it.
        /// </summary>
        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            ((IStreamEventApi)((FrameworkElement)sender).Tag).Stop();
        }

        private void StartTestEffect_Click(object sender, RoutedEventArgs e)
        {
            backend.StartTestEffect(TestEffectText.Text);
        }

        private void StopTestEffect_Click(object sender, RoutedEventArgs e)
        {
            backend.StopTestEffect();
        }
    }
}
