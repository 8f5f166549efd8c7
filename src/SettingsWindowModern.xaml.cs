/*
 * Drives a WPF settings window that copies values from SettingsManager.Current into its controls
 * and writes them back only when Save is clicked; Cancel reloads the stored settings and discards
 * any edits. Alongside the settings pages it checks for updates in the background, shows changelog
 * and update overlays from text fetched over HTTP, manages capture presets and records hotkeys. A
 * search box filters the settings cards across every page, and the selected navigation button
 * decides which single page is visible. A secondary experimental-menu window owned by this one is
 * shown or hidden, and repositioned, whenever this window loads, moves or changes state, or the
 * experimental checkboxes change.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Forms = System.Windows.Forms;
using Galretor.Services;
using Galretor.Utils;

namespace Galretor
{
    public partial class SettingsWindowModern : Window
    {
        /// <summary>
        /// Set while the main hotkey button is waiting for a key press; BtnSave_Click reads it to
        /// avoid saving the "Listening..." caption as a hotkey.
        /// </summary>
        private bool _isListeningForHotkey = false;
        /// <summary>
        /// Created lazily on first need and afterwards only hidden and shown again, so one instance
        /// lives until this window closes.
        /// </summary>
        private ExperimentalMenuWindowModern? _experimentalMenuWindow;
        private const double ExperimentalMenuVisibleWidth = 320;
        private const double ExperimentalMenuVisibleHeight = 547;
        /// <summary>
        /// Outer margin of the border in normal state; it is also subtracted when placing the
        /// experimental menu so the two windows line up at the bottom.
        /// </summary>
        private const double MainWindowOuterMargin = 18;

        public SettingsWindowModern(bool showUpdateModal = false)
        {
            // Settings are loaded after InitializeComponent so the named controls exist; assigning
            // IsChecked here is harmless for the experimental toggles because
            // SyncExperimentalMenuWindow returns until the window is loaded.
            InitializeComponent();
            LoadCurrentSettings();
            LoadSystemInformation();
            // Started without awaiting; it runs in the background and later switches the update
            // and changelog buttons.
            CheckForUpdatesAsync();
            Utils.WindowMaximizeBehavior.EnableWorkAreaMaximize(this);

            // Window state handling for maximize/restore
            StateChanged += (s, e) =>
            {
                // When maximized the border loses its margin and rounded corners so it fills the
                // work area; otherwise it gets back the 18-unit margin and 20-unit radius, and the
                // maximize glyph geometry is swapped to match.
                bool isMax = WindowState == WindowState.Maximized;
                OuterBorder.Margin = new Thickness(isMax ? 0 : MainWindowOuterMargin);
                OuterBorder.CornerRadius = new CornerRadius(isMax ? 0 : 20);
                MaximizeIcon.Data = System.Windows.Media.Geometry.Parse(isMax ? "M7,4 H17 V14 M4,7 H14 V17 H4 Z" : "M6,6 H18 V18 H6 Z");
            };

            // The menu is repositioned on load, on every move and on state changes, because its
            // coordinates are derived from this window's Left, Top and Height.
            Loaded += (s, e) => SyncExperimentalMenuWindow();
            LocationChanged += (s, e) => SyncExperimentalMenuWindow();
            StateChanged += (s, e) => SyncExperimentalMenuWindow();
            // The menu window is owned by this one, so it is closed explicitly when this window
            // closes.
            Closed += (s, e) => _experimentalMenuWindow?.Close();

            if (SettingsManager.Current.JustUpdated)
            {
                // The flag is cleared and saved before the modal opens, so the post-update
                // changelog appears only once.
                SettingsManager.Current.JustUpdated = false;
                SettingsManager.Save();
                ShowCurrentChangelogModal("Update Successful!", "Galretor has been successfully updated to the latest version. Here is what is new:", "Awesome!");
            }

            if (showUpdateModal)
            {
                ShowUpdateModal();
            }
        }

        private async Task<string> FetchChangelogAsync(string version)
        {
            try
            {
                // The token source cancels the request after 10 seconds; the resulting
                // cancellation exception falls into the catch below like any other failure.
                using var cts = new System.Threading.CancellationTokenSource(System.TimeSpan.FromSeconds(10));
                string url = $"https://updates.example/dev/versions/{version}/changelog.txt";
                var response = await SharedHttp.Client.GetAsync(url, cts.Token);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                // A non-success status produces placeholder text instead of an exception, so
                // callers always receive a string to render.
                return $"*Changelog not found for version {version}.*";
            }
            catch
            {
                return "*Failed to connect to the Galretor server to fetch the changelog.*";
            }
        }

        /// <summary>
        /// Shows the overlay immediately with a "Fetching" placeholder, then fills in the changelog
        /// once the download completes; async void, so callers do not wait for the text.
        /// </summary>
        private async void ShowCurrentChangelogModal(string title, string description, string buttonText)
        {
            TxtSuccessTitle.Text = title;
            TxtSuccessDesc.Text = description;
            BtnCloseSuccessModal.Content = buttonText;
            TxtChangelog.Text = "Fetching release notes...";
            UpdateSuccessModalOverlay.Visibility = Visibility.Visible;

            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            string versionStr = currentVersion != null ? $"{currentVersion.Major}.{currentVersion.Minor}.{currentVersion.Build}" : "1.0.0";
            string changelog = await FetchChangelogAsync(versionStr);

            DiscordMarkdownParser.Render(TxtChangelog, changelog);
        }

        private void BtnViewChangelog_Click(object sender, RoutedEventArgs e)
        {
            ShowCurrentChangelogModal("Changelog", "Here are the release notes and changes for your current version of Galretor:", "Close");
        }

        private void BtnToggleChangelog_Click(object sender, RoutedEventArgs e)
        {
            // Each click flips the changelog preview between collapsed and visible and updates the
            // button caption to match.
            if (PanelUpdateChangelog.Visibility == Visibility.Collapsed)
            {
                PanelUpdateChangelog.Visibility = Visibility.Visible;
                BtnToggleChangelog.Content = "Hide Changelog ▴";
            }
            else
            {
                PanelUpdateChangelog.Visibility = Visibility.Collapsed;
                BtnToggleChangelog.Content = "Preview Changelog ▾";
            }
        }

        /// <summary>
        /// Called from the constructor when requested and from the update button; each call resets
        /// the preview to collapsed before filling it in.
        /// </summary>
        internal async void ShowUpdateModal()
        {
            UpdateModalOverlay.Visibility = Visibility.Visible;
            PanelUpdateChangelog.Visibility = Visibility.Collapsed;
            BtnToggleChangelog.Content = "Preview Changelog ▾";

            // With no LatestUpdate recorded the overlay still appears, but its text and close
            // button are left unchanged.
            if (UpdateManager.LatestUpdate != null)
            {
                if (UpdateManager.LatestUpdate.Mandatory)
                {
                    // For a mandatory update the close button is hidden, so the overlay cannot be
                    // dismissed with that button.
                    BtnCloseModal.Visibility = Visibility.Collapsed;
                    if (TxtUpdateModalDesc != null) TxtUpdateModalDesc.Text = $"A critical update (Galretor {UpdateManager.LatestUpdate.Version}) is required. You must install it to continue using the application.";
                }
                else
                {
                    BtnCloseModal.Visibility = Visibility.Visible;
                    if (TxtUpdateModalDesc != null) TxtUpdateModalDesc.Text = "A new version of Galretor is ready to be installed. Download it now to get the latest features and bug fixes.";
                }

                TxtUpdateChangelogPreview.Text = "Fetching preview...";
                string changelog = await FetchChangelogAsync(UpdateManager.LatestUpdate.Version);

                DiscordMarkdownParser.Render(TxtUpdateChangelogPreview, changelog);
            }
        }

        private void BtnCloseSuccessModal_Click(object sender, RoutedEventArgs e)
        {
            UpdateSuccessModalOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Marking the event handled stops the mouse-down from bubbling to ancestor handlers while
        /// the overlay is shown.
        /// </summary>
        private void UpdateSuccessModalOverlay_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts DragMove, so right and middle clicks do nothing
            // here.
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

        private void BtnMaximize_Click(object sender, RoutedEventArgs e) => WindowState = (WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized;

        private void ChkExperimentalFeatures_Toggled(object sender, RoutedEventArgs e) => SyncExperimentalMenuWindow();
        private void ChkUseWgc_Toggled(object sender, RoutedEventArgs e) => SyncExperimentalMenuWindow();

        /// <summary>
        /// Shows the experimental menu only when experimental features are checked and the window
        /// is in Normal state; minimized or maximized hides it.
        /// </summary>
        private void SyncExperimentalMenuWindow()
        {
            if (!IsLoaded)
            {
                return;
            }

            if (ChkExperimentalFeatures.IsChecked == true && WindowState == WindowState.Normal)
            {
                // Positioned to the left of this window: with Left 500 the menu's Left is 500 -
                // 320 - 20 = 160. With Top 100 and Height 700, its Top is 100 + 700 - 18 - 547 =
                // 235, so a 547-high menu ends at the bottom edge of the inner border.
                _experimentalMenuWindow ??= new ExperimentalMenuWindowModern { Owner = this };
                _experimentalMenuWindow.Left = Left - ExperimentalMenuVisibleWidth - 20;
                _experimentalMenuWindow.Top = Top + Height - MainWindowOuterMargin - ExperimentalMenuVisibleHeight;
                // The WGC checkbox state is passed on every sync, so toggling it updates a menu
                // window that is already open.
                _experimentalMenuWindow.SetActiveEngine(ChkUseWgc.IsChecked == true);
                if (!_experimentalMenuWindow.IsVisible)
                {
                    _experimentalMenuWindow.Show();
                }
            }
            else
            {
                _experimentalMenuWindow?.Hide();
            }
        }

        private void LoadCurrentSettings()
        {
            // Reloads the stored settings first, so the window always opens from what is saved
            // rather than from unsaved in-memory edits.
            SettingsManager.Load();
            var s = SettingsManager.Current;
            ThemeManager.ApplyTheme(s.DarkMode);
            (Application.Current as App)?.RefreshTrayMenu();
            ChkStartWithWindows.IsChecked = s.StartWithWindows;
            ChkAutoUpdate.IsChecked = s.CheckForUpdates;
            // Maps stored minutes to combo positions: 5→0, 30→1, 60→2, 720→4, 1440→5, and any
            // other value, 240 included, falls to index 3.
            if (s.UpdateCheckIntervalMinutes == 5) CboUpdateInterval.SelectedIndex = 0;
            else if (s.UpdateCheckIntervalMinutes == 30) CboUpdateInterval.SelectedIndex = 1;
            else if (s.UpdateCheckIntervalMinutes == 60) CboUpdateInterval.SelectedIndex = 2;
            else if (s.UpdateCheckIntervalMinutes == 720) CboUpdateInterval.SelectedIndex = 4;
            else if (s.UpdateCheckIntervalMinutes == 1440) CboUpdateInterval.SelectedIndex = 5;
            else CboUpdateInterval.SelectedIndex = 3;
            ChkCopyToClipboard.IsChecked = s.CopyToClipboard;
            ChkShowDimensions.IsChecked = s.ShowDimensions;
            ChkAskBeforeSaving.IsChecked = s.AskBeforeSaving;
            ChkDarkMode.IsChecked = s.DarkMode;
            TxtSaveLocation.Text = s.SaveLocation;
            BtnHotkey.Content = s.HotkeyText;
            // Only the exact string "JPEG" selects JPEG; any other stored value shows PNG.
            if (s.ImageFormat == "JPEG") RadFormatJpeg.IsChecked = true;
            else RadFormatPng.IsChecked = true;
            ChkBackupToCloud.IsChecked = s.BackupToCloud;
            SldQuality.Value = s.ImageQuality;
            ChkLimitColors.IsChecked = s.LimitColors256;
            ChkAskPresetSize.IsChecked = s.AskPresetSizeOnHotkey;
            BtnPresetHotkey.Content = s.PresetHotkeyText;
            TxtApiKey.Password = s.ApiKey;
            RefreshPresetLists();

            // Toolbar
            ChkUseCompactToolbar.IsChecked = s.UseCompactToolbar;
            ChkToolPen.IsChecked = s.ShowToolPen;
            ChkToolArrow.IsChecked = s.ShowToolArrow;
            ChkToolLine.IsChecked = s.ShowToolLine;
            ChkToolHighlighter.IsChecked = s.ShowToolHighlighter;
            ChkToolRectangle.IsChecked = s.ShowToolRectangle;
            ChkToolBlur.IsChecked = s.ShowToolBlur;
            ChkToolText.IsChecked = s.ShowToolText;
            ChkToolCopy.IsChecked = s.ShowToolCopy;
            ChkToolPrint.IsChecked = s.ShowToolPrint;
            ChkToolShare.IsChecked = s.ShowToolShare;
            ChkExperimentalFeatures.IsChecked = s.ExperimentalFeaturesEnabled;
            ChkUseWgc.IsChecked = s.UseWindowsGraphicsCapture;
            ChkUseExperimentalUi.IsChecked = s.UseExperimentalUi;
        }

        /// <summary>
        /// Rebinds both preset controls to the same Presets list; each ItemsSource is set to null
        /// first, because assigning the identical reference again would not rebuild the items.
        /// </summary>
        private void RefreshPresetLists()
        {
            var s = SettingsManager.Current;
            LstPresets.ItemsSource = null;
            LstPresets.ItemsSource = s.Presets;

            CboDefaultPreset.ItemsSource = null;
            CboDefaultPreset.ItemsSource = s.Presets;

            if (s.Presets.Count > 0)
            {
                // The stored index is clamped into range: an ActivePresetIndex of 7 with 3 presets
                // selects index 2. With no presets the combo is left without a selection.
                CboDefaultPreset.SelectedIndex = Math.Clamp(s.ActivePresetIndex, 0, s.Presets.Count - 1);
            }
        }

        private void BtnAddPreset_Click(object sender, RoutedEventArgs e)
        {
            // A blank name becomes "Custom Preset"; duplicate names are not checked.
            string name = TxtNewPresetName.Text.Trim();
            if (string.IsNullOrEmpty(name)) name = "Custom Preset";

            if (int.TryParse(TxtNewPresetWidth.Text, out int w) && int.TryParse(TxtNewPresetHeight.Text, out int h))
            {
                // Both sizes must be strictly greater than 10, so 10×600 is rejected and 11×11 is
                // accepted.
                if (w > 10 && h > 10)
                {
                    SettingsManager.Current.Presets.Add(new CapturePreset { Name = name, Width = w, Height = h });
                    // The preset list is saved immediately, without waiting for the Save button;
                    // SettingsManager.Save writes all of Current, including any other in-memory
                    // changes.
                    SettingsManager.Save();
                    TxtNewPresetName.Clear();
                    TxtNewPresetWidth.Clear();
                    TxtNewPresetHeight.Clear();
                    RefreshPresetLists();
                    ShowToast("Preset added successfully.", false);
                }
                else ShowToast("Dimensions must be > 10px.", true);
            }
            else ShowToast("Enter valid numeric dimensions.", true);
        }

        private void BtnDeletePreset_Click(object sender, RoutedEventArgs e)
        {
            // The delete button's Tag carries the preset it belongs to; a click with any other Tag
            // is ignored.
            if (sender is Button btn && btn.Tag is CapturePreset p)
            {
                // The last remaining preset cannot be deleted, so the list keeps at least one
                // entry.
                if (SettingsManager.Current.Presets.Count <= 1)
                {
                    ShowToast("You must keep at least 1 preset.", true);
                    return;
                }
                SettingsManager.Current.Presets.Remove(p);
                SettingsManager.Save();
                // ActivePresetIndex is not changed here; RefreshPresetLists clamps the combo
                // selection, so deleting down to 2 presets with index 2 selected shows index 1.
                RefreshPresetLists();
                ShowToast("Preset deleted.", false);
            }
        }

        private void LoadSystemInformation()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            // Uses the same Major.Minor.Build formatting as the changelog code, prefixed with "v",
            // for example "Galretor v2.3.1".
            TxtAppVersion.Text = $"Galretor {(version != null ? $"v{version.Major}.{version.Minor}.{version.Build}" : "v1.0.0")}";
            TxtOsInfo.Text = $"{RuntimeInformation.OSDescription} ({RuntimeInformation.OSArchitecture})";
        }

        private async void CheckForUpdatesAsync()
        {
            try
            {
                if (SettingsManager.Current.CheckForUpdates == false)
                    return;

                // Waits one second before contacting the update service.
                await Task.Delay(1000);
                var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                string appVersionStr = currentVersion != null ? $"{currentVersion.Major}.{currentVersion.Minor}.{currentVersion.Build}" : "1.0.0";
                bool updateAvailable = await UpdateManager.CheckForUpdatesAsync(appVersionStr);
                // Exactly one of the two buttons ends up visible: Update when a newer version
                // exists, View Changelog otherwise.
                if (updateAvailable)
                {
                    BtnUpdateApp.Visibility = Visibility.Visible;
                    BtnViewChangelog.Visibility = Visibility.Collapsed;
                }
                else
                {
                    BtnUpdateApp.Visibility = Visibility.Collapsed;
                    BtnViewChangelog.Visibility = Visibility.Visible;
                }
            }
            catch { }
        }

        private void BtnUpdateApp_Click(object sender, RoutedEventArgs e)
        {
            ShowUpdateModal();
        }

        private void BtnSaveApiKey_Click(object sender, RoutedEventArgs e)
        {
            // Saves the key at once; SettingsManager.Save persists all of Current, so other
            // unsaved in-memory changes, such as a dark-mode toggle, are written too.
            SettingsManager.Current.ApiKey = TxtApiKey.Password;
            SettingsManager.Save();
            ShowToast("API Key saved successfully.", false);
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var s = SettingsManager.Current;
                s.StartWithWindows = ChkStartWithWindows.IsChecked ?? false;
                s.CheckForUpdates = ChkAutoUpdate.IsChecked ?? false;
                // 240 minutes is used when no item or Tag is selected. A Tag that fails to parse
                // stores 0, because TryParse sets its out argument to 0 on failure.
                int intervalMinutes = 240;
                if (CboUpdateInterval.SelectedItem is ComboBoxItem selectedItem && selectedItem.Tag != null)
                {
                    int.TryParse(selectedItem.Tag.ToString(), out intervalMinutes);
                }
                s.UpdateCheckIntervalMinutes = intervalMinutes;
                s.CopyToClipboard = ChkCopyToClipboard.IsChecked ?? false;
                s.ShowDimensions = ChkShowDimensions.IsChecked ?? false;
                s.AskBeforeSaving = ChkAskBeforeSaving.IsChecked ?? false;
                s.DarkMode = ChkDarkMode.IsChecked ?? false;
                s.SaveLocation = TxtSaveLocation.Text;
                // While capture is still listening the button shows a prompt, so the previous
                // hotkey is kept; the ?? applies only to the button-content branch.
                s.HotkeyText = _isListeningForHotkey ? s.HotkeyText : BtnHotkey.Content.ToString() ?? "PRTSC";
                s.ImageFormat = RadFormatJpeg.IsChecked == true ? "JPEG" : "PNG";
                s.BackupToCloud = ChkBackupToCloud.IsChecked ?? false;
                s.ImageQuality = (int)SldQuality.Value;
                s.LimitColors256 = ChkLimitColors.IsChecked ?? false;
                s.AskPresetSizeOnHotkey = ChkAskPresetSize.IsChecked ?? false;
                // With nothing selected (-1), preset index 0 is stored.
                s.ActivePresetIndex = CboDefaultPreset.SelectedIndex >= 0 ? CboDefaultPreset.SelectedIndex : 0;
                s.PresetHotkeyText = _isCapturingPresetHotkey ? s.PresetHotkeyText : BtnPresetHotkey.Content.ToString() ?? "CTRL + PRTSC";
                s.ApiKey = TxtApiKey.Password;

                // Toolbar
                s.UseCompactToolbar = ChkUseCompactToolbar.IsChecked ?? false;
                s.ShowToolPen = ChkToolPen.IsChecked ?? false;
                s.ShowToolArrow = ChkToolArrow.IsChecked ?? false;
                s.ShowToolLine = ChkToolLine.IsChecked ?? false;
                s.ShowToolHighlighter = ChkToolHighlighter.IsChecked ?? false;
                s.ShowToolRectangle = ChkToolRectangle.IsChecked ?? false;
                s.ShowToolBlur = ChkToolBlur.IsChecked ?? false;
                s.ShowToolText = ChkToolText.IsChecked ?? false;
                s.ShowToolCopy = ChkToolCopy.IsChecked ?? false;
                s.ShowToolPrint = ChkToolPrint.IsChecked ?? false;
                s.ShowToolShare = ChkToolShare.IsChecked ?? false;
                s.ExperimentalFeaturesEnabled = ChkExperimentalFeatures.IsChecked ?? false;
                s.UseWindowsGraphicsCapture = ChkUseWgc.IsChecked ?? false;
                s.UseExperimentalUi = ChkUseExperimentalUi.IsChecked ?? false;

                // Order matters: settings are persisted first, then startup registration, the
                // global hotkey, the update timer and the tray menu are refreshed from the saved
                // values.
                SettingsManager.Save();
                Services.StartupManager.SetRunOnStartup(s.StartWithWindows);

                // Live Update Hotkey
                App.CurrentHotKeyManager?.ApplySettingsHotkey();

                if (Application.Current is App app)
                {
                    app.ConfigureUpdateTimer();
                    app.RefreshTrayMenu();
                }

                ShowToast("Settings saved successfully.", false);
            }
            catch { ShowToast("Error saving settings.", true); }
        }

        private void SldQuality_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The null check covers the slider raising ValueChanged before the label exists; the
            // value is truncated, so 84.7 shows "84%".
            if (TxtQualityValue != null) TxtQualityValue.Text = $"{(int)e.NewValue}%";
        }

        /// <summary>
        /// Applies the theme live and writes it to Current without saving; BtnClose_Click reloads
        /// from storage and so reverts an unsaved change.
        /// </summary>
        private void ChkDarkMode_Click(object sender, RoutedEventArgs e)
        {
            bool dark = ChkDarkMode.IsChecked ?? false;
            SettingsManager.Current.DarkMode = dark;
            ThemeManager.ApplyTheme(dark);
            (Application.Current as App)?.RefreshTrayMenu();
        }

        /// <summary>
        /// One storyboard slides the toast up from a bottom margin of -100 to 30 while fading it in
        /// over 0.4 s. At 1.5 s it reverses both over another 0.4 s, so the toast is gone after
        /// about 1.9 s.
        /// </summary>
        private void ShowToast(string message, bool isError)
        {
            ToastText.Text = message;
            // The icon brush is chosen from two fixed colors, one for errors and one for success.
            ToastIcon.Fill = new SolidColorBrush(isError ? Color.FromRgb(239, 68, 68) : Color.FromRgb(16, 185, 129));
            Storyboard sb = new Storyboard();
            ThicknessAnimation slideIn = new ThicknessAnimation(new Thickness(0, 0, 0, -100), new Thickness(0, 0, 0, 30), TimeSpan.FromSeconds(0.4)) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };
            DoubleAnimation fadeIn = new DoubleAnimation(0.0, 1.0, TimeSpan.FromSeconds(0.4));
            ThicknessAnimation slideOut = new ThicknessAnimation(new Thickness(0, 0, 0, 30), new Thickness(0, 0, 0, -100), TimeSpan.FromSeconds(0.4)) { BeginTime = TimeSpan.FromSeconds(1.5), EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn } };
            DoubleAnimation fadeOut = new DoubleAnimation(1.0, 0.0, TimeSpan.FromSeconds(0.4)) { BeginTime = TimeSpan.FromSeconds(1.5) };
            sb.Children.Add(slideIn); sb.Children.Add(fadeIn); sb.Children.Add(slideOut); sb.Children.Add(fadeOut);
            Storyboard.SetTarget(slideIn, ToastNotification); Storyboard.SetTargetProperty(slideIn, new PropertyPath("Margin"));
            Storyboard.SetTarget(fadeIn, ToastNotification); Storyboard.SetTargetProperty(fadeIn, new PropertyPath("Opacity"));
            Storyboard.SetTarget(slideOut, ToastNotification); Storyboard.SetTargetProperty(slideOut, new PropertyPath("Margin"));
            Storyboard.SetTarget(fadeOut, ToastNotification); Storyboard.SetTargetProperty(fadeOut, new PropertyPath("Opacity"));
            sb.Begin();
        }

        private void Nav_Checked(object sender, RoutedEventArgs e)
        {
            // Clearing the search text raises TextChanged, which already calls ApplyNavSelection
            // for an empty query, so returning here avoids applying the page twice.
            if (TxtSearchSettings != null && !string.IsNullOrEmpty(TxtSearchSettings.Text))
            {
                TxtSearchSettings.Text = string.Empty;
                return;
            }

            ApplyNavSelection();
        }

        private void ApplyNavSelection()
        {
            // Returns while any page is still null, since a navigation button can raise Checked
            // during XAML loading before all pages are created.
            if (PanelGeneral == null || PanelToolbar == null || PanelPresets == null || PanelExport == null || PanelShortcuts == null || PanelAuth == null || PanelRegister == null || PanelExperimental == null)
            {
                return;
            }

            // Every page is collapsed first, so at most one is visible afterwards; if no
            // navigation button is checked, none is.
            PanelGeneral.Visibility = Visibility.Collapsed;
            PanelToolbar.Visibility = Visibility.Collapsed;
            PanelPresets.Visibility = Visibility.Collapsed;
            PanelExport.Visibility = Visibility.Collapsed;
            PanelShortcuts.Visibility = Visibility.Collapsed;
            PanelAuth.Visibility = Visibility.Collapsed;
            PanelRegister.Visibility = Visibility.Collapsed;
            PanelExperimental.Visibility = Visibility.Collapsed;

            // No branch here shows PanelRegister; it is only reached through
            // BtnSwitchToRegister_Click.
            if (NavGeneral.IsChecked == true)
            {
                TxtMainHeader.Text = "General Settings";
                PanelGeneral.Visibility = Visibility.Visible;
            }
            else if (NavToolbar.IsChecked == true)
            {
                TxtMainHeader.Text = "Toolbar Customization";
                PanelToolbar.Visibility = Visibility.Visible;
            }
            else if (NavPresets.IsChecked == true)
            {
                TxtMainHeader.Text = "Preset Capture Settings";
                PanelPresets.Visibility = Visibility.Visible;
            }
            else if (NavExport.IsChecked == true)
            {
                TxtMainHeader.Text = "Export & Save";
                PanelExport.Visibility = Visibility.Visible;
            }
            else if (NavShortcuts.IsChecked == true)
            {
                TxtMainHeader.Text = "Shortcuts";
                PanelShortcuts.Visibility = Visibility.Visible;
            }
            else if (NavAuth.IsChecked == true)
            {
                TxtMainHeader.Text = "Account & Authentication";
                PanelAuth.Visibility = Visibility.Visible;
            }
            else if (NavExperimental.IsChecked == true)
            {
                TxtMainHeader.Text = "Experimental Features";
                PanelExperimental.Visibility = Visibility.Visible;
            }
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e) => ShowToast("Login coming soon...", true);
        private void BtnRegister_Click(object sender, RoutedEventArgs e) => ShowToast("Registration coming soon...", true);
        /// <summary>
        /// Swaps the login and registration panels directly without changing the header or
        /// navigation state.
        /// </summary>
        private void BtnSwitchToRegister_Click(object sender, RoutedEventArgs e) { PanelAuth.Visibility = Visibility.Collapsed; PanelRegister.Visibility = Visibility.Visible; }
        private void BtnSwitchToLogin_Click(object sender, RoutedEventArgs e) { PanelRegister.Visibility = Visibility.Collapsed; PanelAuth.Visibility = Visibility.Visible; }

        private void BtnHotkey_Click(object sender, RoutedEventArgs e)
        {
            _isListeningForHotkey = true;
            BtnHotkey.Content = "Listening... Press any key";
            // Focus is moved to the button so its PreviewKeyDown receives the next key press.
            BtnHotkey.Focus();
        }

        private void BtnHotkey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_isListeningForHotkey)
            {
                e.Handled = true;
                // Keys pressed with Alt arrive as Key.System, with the real key in SystemKey, so
                // that value is used instead.
                Key actualKey = (e.Key == Key.System) ? e.SystemKey : e.Key;
                // A lone modifier press keeps listening, so holding Ctrl and then pressing S
                // records one combination.
                if (actualKey == Key.LeftCtrl || actualKey == Key.RightCtrl || actualKey == Key.LeftAlt || actualKey == Key.RightAlt || actualKey == Key.LeftShift || actualKey == Key.RightShift || actualKey == Key.LWin || actualKey == Key.RWin) return; // Ignore modifier-only presses

                var modifiers = Keyboard.Modifiers;
                string txt = "";
                // Modifiers are always written in the order CTRL, SHIFT, ALT regardless of press
                // order: Shift+Ctrl+S becomes "CTRL + SHIFT + S". The Windows key is not included
                // in the text.
                if (modifiers.HasFlag(ModifierKeys.Control)) txt += "CTRL + ";
                if (modifiers.HasFlag(ModifierKeys.Shift)) txt += "SHIFT + ";
                if (modifiers.HasFlag(ModifierKeys.Alt)) txt += "ALT + ";
                BtnHotkey.Content = txt + actualKey.ToString().ToUpper();
                _isListeningForHotkey = false;
            }
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // Only an OK result changes the save location; cancelling keeps the current text.
            using (var dialog = new Forms.FolderBrowserDialog { Description = "Select default save folder", UseDescriptionForTitle = true })
            {
                if (dialog.ShowDialog() == Forms.DialogResult.OK) TxtSaveLocation.Text = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Set while the preset hotkey button is waiting for a key, and read by BtnSave_Click like
        /// _isListeningForHotkey.
        /// </summary>
        private bool _isCapturingPresetHotkey = false;
        private void BtnPresetHotkey_Click(object sender, RoutedEventArgs e) { _isCapturingPresetHotkey = true; BtnPresetHotkey.Content = "Listening..."; }
        private void BtnPresetHotkey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!_isCapturingPresetHotkey) return;
            e.Handled = true;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Unlike the main hotkey handler, LWin and RWin are not in this skip list, so a
            // Windows key press is recorded as the key itself.
            if (key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt || key == Key.LeftShift || key == Key.RightShift) return;

            ModifierKeys mods = Keyboard.Modifiers;
            string txt = "";
            if (mods.HasFlag(ModifierKeys.Control)) txt += "CTRL + ";
            if (mods.HasFlag(ModifierKeys.Shift)) txt += "SHIFT + ";
            if (mods.HasFlag(ModifierKeys.Alt)) txt += "ALT + ";

            BtnPresetHotkey.Content = txt + key.ToString().ToUpper();
            _isCapturingPresetHotkey = false;
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Rejects any typed text containing a character outside 0-9, so "12a" is refused as a
            // whole; BtnAddPreset_Click still parses the fields with int.TryParse.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Cancel discards every unsaved change
            SettingsManager.Load();
            Utils.ThemeManager.ApplyTheme(SettingsManager.Current.DarkMode);
            (System.Windows.Application.Current as App)?.RefreshTrayMenu();
            Close();
        }

        private void BtnCloseModal_Click(object sender, RoutedEventArgs e)
        {
            UpdateModalOverlay.Visibility = Visibility.Collapsed;
        }

        private async void BtnDownloadUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The sender check lets the same handler run from any source, but only a Button gets
            // its caption and enabled state changed.
            if (sender is Button btn)
            {
                btn.Content = "Downloading...";
                btn.IsEnabled = false;
            }

            await UpdateManager.PerformUpdateAsync();

            // Once PerformUpdateAsync returns, the button shows "Download Failed" and is enabled
            // again.
            if (sender is Button btnEnd)
            {
                btnEnd.Content = "Download Failed";
                btnEnd.IsEnabled = true;
            }
        }

        private void UpdateModalOverlay_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void TxtSearchSettings_TextChanged(object sender, TextChangedEventArgs e)
        {
            // PanelRegister is not checked here because it is not one of the searchable pages.
            if (PanelGeneral == null || PanelToolbar == null || PanelPresets == null
                || PanelExport == null || PanelShortcuts == null || PanelAuth == null || PanelExperimental == null)
            {
                return;
            }

            var query = TxtSearchSettings.Text.Trim();
            var pages = new[] { PanelGeneral, PanelToolbar, PanelPresets, PanelExport, PanelShortcuts, PanelAuth, PanelExperimental };

            // An empty query unhides every card, then ApplyNavSelection collapses the pages again
            // and shows only the selected one.
            if (string.IsNullOrEmpty(query))
            {
                // Show all cards, restore nav selection
                foreach (var page in pages)
                {
                    foreach (var child in GetSearchableCards(page))
                    {
                        child.Visibility = Visibility.Visible;
                    }
                }
                ApplyNavSelection();
                return;
            }

            bool anyResults = false;
            foreach (var page in pages)
            {
                bool pageHasResults = false;
                foreach (var child in GetSearchableCards(page))
                {
                    var sb = new StringBuilder();
                    CollectSearchText(child, sb);
                    // A card matches when its collected text contains the query, ignoring case: a
                    // card holding "Dark Mode" and a checkbox labelled "Enable" yields "Dark Mode
                    // Enable ", which matches "mode".
                    bool match = sb.ToString().Contains(query, StringComparison.OrdinalIgnoreCase);
                    child.Visibility = match ? Visibility.Visible : Visibility.Collapsed;
                    if (match)
                    {
                        pageHasResults = true;
                        anyResults = true;
                    }
                }
                // A page stays visible during search only if at least one of its cards matched, so
                // results from several pages appear together.
                page.Visibility = pageHasResults ? Visibility.Visible : Visibility.Collapsed;
            }

            TxtMainHeader.Text = anyResults ? "Search Results" : $"No settings found for \"{query}\"";
        }

        /// <summary>
        /// Yields direct Border and Grid children, plus Border and Grid children one level inside a
        /// StackPanel; any other element is never hidden or shown by search.
        /// </summary>
        private static IEnumerable<FrameworkElement> GetSearchableCards(Panel panel)
        {
            foreach (var child in panel.Children)
            {
                if (child is Border || child is Grid)
                {
                    yield return (FrameworkElement)child;
                }
                else if (child is StackPanel sp)
                {
                    foreach (var inner in sp.Children)
                    {
                        if (inner is Border || inner is Grid)
                        {
                            yield return (FrameworkElement)inner;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gathers TextBlock text and string Content of content controls such as checkboxes and
        /// buttons, recursing through Border children and Panel children, Grids included. It does
        /// not descend into non-string Content, so text nested inside a control's content is not
        /// searched.
        /// </summary>
        private static void CollectSearchText(object element, StringBuilder sb)
        {
            switch (element)
            {
                case TextBlock tb when !string.IsNullOrEmpty(tb.Text):
                    sb.Append(tb.Text).Append(' ');
                    break;
                case ContentControl cc when cc.Content is string s:
                    sb.Append(s).Append(' ');
                    break;
            }

            if (element is Border border && border.Child != null)
            {
                CollectSearchText(border.Child, sb);
            }
            else if (element is Panel panel)
            {
                foreach (var child in panel.Children)
                {
                    CollectSearchText(child, sb);
                }
            }
        }
    }
}
