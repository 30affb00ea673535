/*
 * Code-behind for a settings view whose button clicks open the URL stored in the clicked button's
 * Tag through the operating system shell, logging a warning if that fails.
 */
using System;
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Stelliberty.Application.Diagnostics;

namespace Stelliberty.Desktop.Views.Settings;

    public sealed partial class SettingsAboutView : UserControl
    {
        public SettingsAboutView()
        {
            InitializeComponent();
        }

        private void OnOpenExternalLinkClicked(object? sender, RoutedEventArgs args)
        {
            try
            {
                // Clicks from anything but a Button with a non-blank string Tag are ignored.
                if (sender is not Button link || link.Tag is not string url || string.IsNullOrWhiteSpace(url))
                    return;

                // Shell execution lets the system's default handler open the URL rather than
                // starting it as a program path.
                var psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                };

                Process.Start(psi);
            }
            catch (Exception ex)
            {
                // Failures are logged only, so the click handler never throws.
                AppLogger.Warning("External link open failed: " + ex.Message);
            }
        }
    }
