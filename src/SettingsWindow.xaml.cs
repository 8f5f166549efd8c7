/*
 * Code-behind for the settings window: it fills every control from the settings store when the
 * window opens, writes control values back only when Save is pressed, and reloads from disk on
 * close so unsaved edits are dropped. Some actions save immediately on their own: adding or
 * deleting a preset, saving the API key, and clearing the just-updated flag. A background update
 * check switches between an update button and a changelog button. Changelog and update modals load
 * their text over HTTP. A sidebar plus a search box decide which setting rows are visible. A side
 * window follows this window while the experimental option is on.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WinForms = System.Windows.Forms;

namespace Galretor;

public partial class SettingsWindow : Window
{
    /// <summary>
    /// True from a click on the hotkey button until a non-modifier key is captured; while it is
    /// set, Save keeps the stored hotkey instead of reading the button's placeholder text.
    /// </summary>
    private bool _isListeningForHotkey = false;
    /// <summary>
    /// Created on first need and then reused, being hidden and shown again rather than recreated;
    /// it is closed together with this window.
    /// </summary>
    private ExperimentalMenuWindow? _experimentalMenuWindow;
    /// <summary>
    /// Width and height used to place the side window flush with this window's bottom edge, 20 px
    /// to its left.
    /// </summary>
    private const double ExperimentalMenuVisibleWidth = 320;
    private const double ExperimentalMenuVisibleHeight = 600;
    /// <summary>
    /// Margin around the outer border in normal state; it is removed when maximized and also used
    /// in the side window's vertical placement.
    /// </summary>
    private const double MainWindowOuterMargin = 15;

    /// <summary>
    /// showUpdateModal opens the update modal at the end of construction, after settings are loaded
    /// and handlers are attached.
    /// </summary>
    public SettingsWindow(bool showUpdateModal = false)
    {
        InitializeComponent();

        // Settings must be in the controls before anything reads them; the toggle events raised
        // here reach SyncExperimentalMenuWindow but do nothing because the window is not loaded
        // yet.
        LoadCurrentSettings();
        LoadSystemInformation();

        // Not awaited: the method waits one second and then updates the buttons later, so the
        // constructor finishes at once.
        CheckForUpdatesAsync();

        // Instantly bind the maximize button interceptor
        WindowMaximizeBehavior.EnableWorkAreaMaximize(this);

        // When maximized, the margin and rounded corners go to zero so the border fills the work
        // area; the maximize icon switches between two path shapes.
        StateChanged += (s, e) => // Handle maximized paddings
        {
            bool isMax = WindowState == WindowState.Maximized;
            OuterBorder.Margin = new Thickness(isMax ? 0 : MainWindowOuterMargin);
            OuterBorder.CornerRadius = new CornerRadius(isMax ? 0 : 16);
            MaximizeIcon.Data = Geometry.Parse(isMax ? "M6,3 H17 V14 M3,6 H14 V17 H3 Z" : "M5,5 H19 V19 H5 Z");
        };
        // Location, state and load changes all re-place the side window; the first real sync
        // happens on Loaded because earlier calls return early.
        Loaded += (s, e) => SyncExperimentalMenuWindow();
        LocationChanged += (s, e) => SyncExperimentalMenuWindow();
        StateChanged += (s, e) => SyncExperimentalMenuWindow();
        // The side window is owned by this one, so it is closed here rather than left hidden when
        // this window goes away.
        Closed += (s, e) => _experimentalMenuWindow?.Close();

        // Show changelog modal if user just updated
        if (SettingsManager.Current.JustUpdated)
        {
            // The flag is cleared and saved before the modal opens, so the success changelog shows
            // once per update even if fetching it fails.
            SettingsManager.Current.JustUpdated = false;
            SettingsManager.Save();
            ShowCurrentChangelogModal("  Update Successful!", "Galretor has been successfully updated to the latest version. Here is what is new:", "Awesome!");
        }

        // Show update modal if requested by startup launch
        if (showUpdateModal)
        {
            ShowUpdateModal();
        }
    }

    /// <summary>
    /// Returns a string in every case: the body on a success status, a not-found note on any other
    /// status, and a connection note on any exception, including the 10-second timeout cancelling
    /// the request.
    /// </summary>
    private async Task<string> FetchChangelogAsync(string version)
    {
        try
        {
            // The token source bounds the whole request to 10 seconds and is disposed when the
            // method returns.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            string url = $"https://updates.example/dev/versions/{version}/changelog.txt";
            var response = await SharedHttp.Client.GetAsync(url, cts.Token);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }
            return $"*Changelog not found for version {version}.*";
        }
        catch
        {
            return "*Failed to connect to the Galretor server to fetch the changelog.*";
        }
    }

    /// <summary>
    /// async void: the overlay and a placeholder appear at once, and the fetched text replaces the
    /// placeholder when the request finishes. Nothing here blocks the UI thread.
    /// </summary>
    private async void ShowCurrentChangelogModal(string title, string description, string buttonText)
    {
        TxtSuccessTitle.Text = title;
        TxtSuccessDesc.Text = description;
        BtnCloseSuccessModal.Content = buttonText;
        TxtChangelog.Text = "Fetching release notes...";
        UpdateSuccessModalOverlay.Visibility = Visibility.Visible;

        var version = Assembly.GetExecutingAssembly().GetName().Version;
        string versionStr = version != null ? $"{version.Major}.{version.Minor}.{version.Build}" : "1.0.0";

        string changelog = await FetchChangelogAsync(versionStr);
        DiscordMarkdownParser.Render(TxtChangelog, changelog);
    }

    private void BtnViewChangelog_Click(object sender, RoutedEventArgs e)
    {
        ShowCurrentChangelogModal("  Changelog", "Here are the release notes and changes for your current version of Galretor:", "Close");
    }

    /// <summary>
    /// Flips the preview panel and keeps the button arrow in step with it; ShowUpdateModal resets
    /// both to collapsed each time it opens.
    /// </summary>
    private void BtnToggleChangelog_Click(object sender, RoutedEventArgs e)
    {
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
    /// Shows the overlay even when no update info exists; the close button, description and
    /// changelog preview are only set when UpdateManager.LatestUpdate is not null.
    /// </summary>
    internal async void ShowUpdateModal()
    {
        UpdateModalOverlay.Visibility = Visibility.Visible;
        PanelUpdateChangelog.Visibility = Visibility.Collapsed;
        BtnToggleChangelog.Content = "Preview Changelog ▾";

        if (UpdateManager.LatestUpdate != null)
        {
            // A mandatory update hides the close button. Mouse-downs on the overlay are swallowed,
            // so the modal cannot be dismissed that way either.
            if (UpdateManager.LatestUpdate.Mandatory)
            {
                BtnCloseModal.Visibility = Visibility.Collapsed;
                if (TxtUpdateModalDesc != null)
                    TxtUpdateModalDesc.Text = $"A critical update (Galretor {UpdateManager.LatestUpdate.Version}) is required. You must install it to continue using the application.";
            }
            else
            {
                BtnCloseModal.Visibility = Visibility.Visible;
                if (TxtUpdateModalDesc != null)
                    TxtUpdateModalDesc.Text = "A new version of Galretor is ready to be installed. Download it now to get the latest features and bug fixes.";
            }

            // Fetch changelog for newest version
            TxtUpdateChangelogPreview.Text = "Fetching preview...";
            // The preview is fetched for the new version string, not for the running assembly's
            // version.
            string changelog = await FetchChangelogAsync(UpdateManager.LatestUpdate.Version);
            DiscordMarkdownParser.Render(TxtUpdateChangelogPreview, changelog);
        }
    }

    private void BtnCloseSuccessModal_Click(object sender, RoutedEventArgs e)
    {
        UpdateSuccessModalOverlay.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Marks the event handled so a click on the modal does not bubble up to Window_MouseDown and
    /// start dragging the window.
    /// </summary>
    private void UpdateSuccessModalOverlay_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        e.Handled = true;
    }

    private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // DragMove only works while the left button is down, so other buttons are ignored.
        if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            DragMove();
    }

    private void BtnMinimize_Click(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void BtnMaximize_Click(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
    }

    private void ChkExperimentalFeatures_Toggled(object sender, RoutedEventArgs e)
    {
        SyncExperimentalMenuWindow();
    }

    private void ChkUseWgc_Toggled(object sender, RoutedEventArgs e)
    {
        SyncExperimentalMenuWindow();
    }

    /// <summary>
    /// Shows the side window only when the experimental box is checked and the window is in normal
    /// state. It is hidden when minimized, maximized or unchecked. It is called from load, move,
    /// state changes and both toggles.
    /// </summary>
    private void SyncExperimentalMenuWindow()
    {
        // Toggle events fire while LoadCurrentSettings runs in the constructor; this guard keeps
        // them from creating the side window before this window has loaded.
        if (!IsLoaded)
        {
            return;
        }

        // IsChecked is bool?, so comparing with true treats an indeterminate state as off.
        bool shouldShow = ChkExperimentalFeatures.IsChecked == true && WindowState == WindowState.Normal;
        if (shouldShow)
        {
            _experimentalMenuWindow ??= new ExperimentalMenuWindow { Owner = this };
            // The right edge sits 20 px left of this window: with Left = 500, the menu Left is 500
            // − 320 − 20 = 160.
            _experimentalMenuWindow.Left = Left - ExperimentalMenuVisibleWidth - 20;
            // Aligns the bottom of the side window with the inner bottom of the border: with Top =
            // 100 and Height = 800, the menu Top is 100 + 800 − 15 − 600 = 285.
            _experimentalMenuWindow.Top = Top + Height - MainWindowOuterMargin - ExperimentalMenuVisibleHeight;
            // The side window is told the ChkUseWgc state on every sync, so toggling that box
            // updates it at once.
            _experimentalMenuWindow.SetActiveEngine(ChkUseWgc.IsChecked == true);
            if (!_experimentalMenuWindow.IsVisible)
            {
                _experimentalMenuWindow.Show();
            }

            return;
        }

        // Hides rather than closes, so the same instance can be shown again.
        _experimentalMenuWindow?.Hide();
    }

    /// <summary>
    /// Reads from disk first, so any in-memory changes not yet saved (such as a live dark-mode
    /// preview) are replaced by stored values before the controls are filled.
    /// </summary>
    private void LoadCurrentSettings()
    {
        SettingsManager.Load(); // Refresh from disk
        var settings = SettingsManager.Current;

        // Instantly sync theme on load
        ThemeManager.ApplyTheme(settings.DarkMode);
        (System.Windows.Application.Current as App)?.RefreshTrayMenu();

        ChkStartWithWindows.IsChecked = settings.StartWithWindows;
        ChkAutoUpdate.IsChecked = settings.CheckForUpdates;

        // Maps stored minutes to combo positions: 5→0, 30→1, 60→2, 720→4, 1440→5. Any other value,
        // such as 240 or 15, selects index 3.
        if (settings.UpdateCheckIntervalMinutes == 5) CboUpdateInterval.SelectedIndex = 0;
        else if (settings.UpdateCheckIntervalMinutes == 30) CboUpdateInterval.SelectedIndex = 1;
        else if (settings.UpdateCheckIntervalMinutes == 60) CboUpdateInterval.SelectedIndex = 2;
        else if (settings.UpdateCheckIntervalMinutes == 720) CboUpdateInterval.SelectedIndex = 4;
        else if (settings.UpdateCheckIntervalMinutes == 1440) CboUpdateInterval.SelectedIndex = 5;
        else CboUpdateInterval.SelectedIndex = 3;

        ChkCopyToClipboard.IsChecked = settings.CopyToClipboard;
        ChkShowDimensions.IsChecked = settings.ShowDimensions;
        ChkAskBeforeSaving.IsChecked = settings.AskBeforeSaving;
        ChkDarkMode.IsChecked = settings.DarkMode;
        TxtSaveLocation.Text = settings.SaveLocation;
        BtnHotkey.Content = settings.HotkeyText;

        // Only the exact string "JPEG" selects JPEG; any other value, including a different
        // casing, shows PNG.
        if (settings.ImageFormat == "JPEG") RadFormatJpeg.IsChecked = true;
        else RadFormatPng.IsChecked = true;

        ChkBackupToCloud.IsChecked = settings.BackupToCloud;
        SldQuality.Value = settings.ImageQuality;
        ChkLimitColors.IsChecked = settings.LimitColors256;

        ChkAskPresetSize.IsChecked = settings.AskPresetSizeOnHotkey;
        BtnPresetHotkey.Content = settings.PresetHotkeyText;

        TxtApiKey.Password = settings.ApiKey;
        RefreshPresetLists();

        ChkUseCompactToolbar.IsChecked = settings.UseCompactToolbar;
        ChkToolPen.IsChecked = settings.ShowToolPen;
        ChkToolArrow.IsChecked = settings.ShowToolArrow;
        ChkToolLine.IsChecked = settings.ShowToolLine;
        ChkToolHighlighter.IsChecked = settings.ShowToolHighlighter;
        ChkToolRectangle.IsChecked = settings.ShowToolRectangle;
        ChkToolBlur.IsChecked = settings.ShowToolBlur;
        ChkToolText.IsChecked = settings.ShowToolText;
        ChkToolCopy.IsChecked = settings.ShowToolCopy;
        ChkToolPrint.IsChecked = settings.ShowToolPrint;
        ChkToolShare.IsChecked = settings.ShowToolShare;
        ChkExperimentalFeatures.IsChecked = settings.ExperimentalFeaturesEnabled;
        ChkUseWgc.IsChecked = settings.UseWindowsGraphicsCapture;
        ChkUseExperimentalUi.IsChecked = settings.UseExperimentalUi;
    }

    /// <summary>
    /// Setting ItemsSource to null first makes both controls rebuild their items even though the
    /// same collection instance is assigned again.
    /// </summary>
    private void RefreshPresetLists()
    {
        var settings = SettingsManager.Current;

        LstPresets.ItemsSource = null;
        LstPresets.ItemsSource = settings.Presets;

        CboDefaultPreset.ItemsSource = null;
        CboDefaultPreset.ItemsSource = settings.Presets;

        // Clamps the stored index into range, so 7 with 3 presets selects 2 and −1 selects 0. With
        // no presets the selection is left as it is.
        if (settings.Presets.Count > 0)
        {
            CboDefaultPreset.SelectedIndex = Math.Clamp(settings.ActivePresetIndex, 0, settings.Presets.Count - 1);
        }
    }

    /// <summary>
    /// Adds and saves at once, outside the Save button. Dimensions are checked before the name is
    /// used, and fields are cleared only on success.
    /// </summary>
    private void BtnAddPreset_Click(object sender, RoutedEventArgs e)
    {
        // A blank or whitespace-only name becomes "Custom Preset"; duplicate names are allowed.
        string name = TxtNewPresetName.Text.Trim();
        if (string.IsNullOrEmpty(name))
            name = "Custom Preset";

        // Both fields must parse as int, otherwise the numeric error toast is shown.
        // NumberValidationTextBox limits typed input to digits.
        if (int.TryParse(TxtNewPresetWidth.Text, out int w) && int.TryParse(TxtNewPresetHeight.Text, out int h))
        {
            // Each side must be strictly greater than 10: 10×500 is rejected, 11×500 is accepted.
            if (w <= 10 || h <= 10)
            {
                ShowToast("Dimensions must be > 10px.", true);
                return;
            }

            SettingsManager.Current.Presets.Add(new CapturePreset
            {
                Name = name,
                Width = w,
                Height = h
            });

            // The new preset is written to disk immediately, then both lists are rebound so it
            // appears in the list and the default-preset combo.
            SettingsManager.Save();

            TxtNewPresetName.Clear();
            TxtNewPresetWidth.Clear();
            TxtNewPresetHeight.Clear();

            RefreshPresetLists();
            ShowToast("Preset added successfully.");
        }
        else
        {
            ShowToast("Enter valid numeric dimensions.", true);
        }
    }

    /// <summary>
    /// The delete button's Tag carries its preset; clicks from anything else are ignored.
    /// </summary>
    private void BtnDeletePreset_Click(object sender, RoutedEventArgs e)
    {
        if (sender is System.Windows.Controls.Button btn && btn.Tag is CapturePreset preset)
        {
            // At least one preset must remain, so deleting from a list of one only shows an error.
            if (SettingsManager.Current.Presets.Count <= 1)
            {
                ShowToast("You must keep at least 1 preset.", true);
                return;
            }

            // The change is saved at once. The combo selection is re-clamped by
            // RefreshPresetLists, while the stored ActivePresetIndex is only rewritten by Save.
            SettingsManager.Current.Presets.Remove(preset);
            SettingsManager.Save();
            RefreshPresetLists();
            ShowToast("Preset deleted.");
        }
    }

    /// <summary>
    /// Shows the same three-part version as the changelog requests, prefixed with "v", plus the OS
    /// description and architecture.
    /// </summary>
    private void LoadSystemInformation()
    {
        var version = Assembly.GetExecutingAssembly().GetName().Version;

        string appVersionStr = version != null
            ? $"v{version.Major}.{version.Minor}.{version.Build}"
            : "v1.0.0";

        TxtAppVersion.Text = $"Galretor {appVersionStr}";

        TxtOsInfo.Text = $"{RuntimeInformation.OSDescription} ({RuntimeInformation.OSArchitecture})";
    }

    /// <summary>
    /// async void with a catch-all, so a failed check leaves the buttons as they are. When checking
    /// is off, the method returns before touching them.
    /// </summary>
    private async void CheckForUpdatesAsync()
    {
        try
        {
            if (!SettingsManager.Current.CheckForUpdates)
                return;

            // The one-second wait lets the window appear before the network call starts.
            await Task.Delay(1000);

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            string appVersionStr = version != null
                ? $"{version.Major}.{version.Minor}.{version.Build}"
                : "1.0.0";

            bool updateAvailable = await UpdateManager.CheckForUpdatesAsync(appVersionStr);

            // Exactly one of the two buttons stays visible: the update button when a newer version
            // is reported, otherwise the changelog button.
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
        catch
        {
            // Fail silently
        }
    }

    private void BtnUpdateApp_Click(object sender, RoutedEventArgs e)
    {
        ShowUpdateModal();
    }

    /// <summary>
    /// Copies only the API key into the settings, but Save writes the whole current settings
    /// object, including any dark-mode value set by the toggle.
    /// </summary>
    private void BtnSaveApiKey_Click(object sender, RoutedEventArgs e)
    {
        SettingsManager.Current.ApiKey = TxtApiKey.Password;
        SettingsManager.Save();
        ShowToast("API Key saved successfully.");
    }

    /// <summary>
    /// Copies every control into the shared settings, saves, then applies side effects in order:
    /// startup registration, hotkey re-registration, update timer and tray menu. Any exception
    /// shows the error toast, possibly after earlier steps have already run.
    /// </summary>
    private void BtnSave_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var settings = SettingsManager.Current;

            settings.StartWithWindows = ChkStartWithWindows.IsChecked == true;
            settings.CheckForUpdates = ChkAutoUpdate.IsChecked == true;

            // 240 is kept only when the selected item has no Tag; otherwise the value TryParse
            // produces from the Tag is stored.
            int updateInterval = 240;
            // The pattern match also covers a null SelectedItem.
            if (CboUpdateInterval.SelectedItem is ComboBoxItem selectedItem && selectedItem.Tag != null)
            {
                int.TryParse(selectedItem.Tag.ToString(), out updateInterval);
            }
            settings.UpdateCheckIntervalMinutes = updateInterval;

            settings.CopyToClipboard = ChkCopyToClipboard.IsChecked == true;
            settings.ShowDimensions = ChkShowDimensions.IsChecked == true;
            settings.AskBeforeSaving = ChkAskBeforeSaving.IsChecked == true;
            settings.DarkMode = ChkDarkMode.IsChecked == true;
            settings.SaveLocation = TxtSaveLocation.Text;
            // While a capture is still waiting, the button shows listening text, so the stored
            // hotkey is kept instead; the preset hotkey below uses the same rule.
            settings.HotkeyText = _isListeningForHotkey ? settings.HotkeyText : BtnHotkey.Content.ToString() ?? "PRTSC";
            settings.ImageFormat = RadFormatJpeg.IsChecked == true ? "JPEG" : "PNG";
            settings.BackupToCloud = ChkBackupToCloud.IsChecked == true;
            settings.ImageQuality = (int)SldQuality.Value;
            settings.LimitColors256 = ChkLimitColors.IsChecked == true;
            settings.AskPresetSizeOnHotkey = ChkAskPresetSize.IsChecked == true;
            // No selection (−1) is stored as 0.
            settings.ActivePresetIndex = CboDefaultPreset.SelectedIndex >= 0 ? CboDefaultPreset.SelectedIndex : 0;
            settings.PresetHotkeyText = _isCapturingPresetHotkey ? settings.PresetHotkeyText : BtnPresetHotkey.Content.ToString() ?? "CTRL + PRTSC";
            settings.ApiKey = TxtApiKey.Password;
            settings.UseCompactToolbar = ChkUseCompactToolbar.IsChecked == true;
            settings.ShowToolPen = ChkToolPen.IsChecked == true;
            settings.ShowToolArrow = ChkToolArrow.IsChecked == true;
            settings.ShowToolLine = ChkToolLine.IsChecked == true;
            settings.ShowToolHighlighter = ChkToolHighlighter.IsChecked == true;
            settings.ShowToolRectangle = ChkToolRectangle.IsChecked == true;
            settings.ShowToolBlur = ChkToolBlur.IsChecked == true;
            settings.ShowToolText = ChkToolText.IsChecked == true;
            settings.ShowToolCopy = ChkToolCopy.IsChecked == true;
            settings.ShowToolPrint = ChkToolPrint.IsChecked == true;
            settings.ShowToolShare = ChkToolShare.IsChecked == true;
            settings.ExperimentalFeaturesEnabled = ChkExperimentalFeatures.IsChecked == true;
            settings.UseWindowsGraphicsCapture = ChkUseWgc.IsChecked == true;
            settings.UseExperimentalUi = ChkUseExperimentalUi.IsChecked == true;

            // Settings must be on disk before the app components below reread them.
            SettingsManager.Save();

            StartupManager.SetRunOnStartup(settings.StartWithWindows);
            App.CurrentHotKeyManager?.ApplySettingsHotkey();

            if (System.Windows.Application.Current is App appObj)
            {
                appObj.ConfigureUpdateTimer();
                appObj.RefreshTrayMenu();
            }

            ShowToast("Settings saved successfully.");
        }
        catch
        {
            // The message is generic; settings set before the failure stay changed in memory until
            // the window reloads.
            ShowToast("Error saving settings.", true);
        }
    }

    /// <summary>
    /// The null check covers ValueChanged firing during InitializeComponent, before the label field
    /// is assigned. The value is cut to an int, so 74.9 shows "74%".
    /// </summary>
    private void SldQuality_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (TxtQualityValue != null)
            TxtQualityValue.Text = $"{(int)e.NewValue}%";
    }

    /// <summary>
    /// Applies the theme as a live preview and changes only the in-memory setting. It is saved by
    /// Save, and BtnClose reloads from disk and reverts it.
    /// </summary>
    private void ChkDarkMode_Click(object sender, RoutedEventArgs e)
    {
        bool isDark = ChkDarkMode.IsChecked == true;
        SettingsManager.Current.DarkMode = isDark;

        ThemeManager.ApplyTheme(isDark);
        (System.Windows.Application.Current as App)?.RefreshTrayMenu();
    }

    /// <summary>
    /// Each call builds a new storyboard: the toast slides up from bottom margin −100 to 30 and
    /// fades in over 0.4 s. It holds until 1.5 s, then slides back and fades out by 1.9 s.
    /// </summary>
    private void ShowToast(string message, bool isError = false)
    {
        ToastText.Text = message;
        // The error flag picks one of two fixed fill colors for the icon.
        ToastIcon.Fill = new SolidColorBrush(isError ? System.Windows.Media.Color.FromRgb(239, 68, 68) : System.Windows.Media.Color.FromRgb(16, 185, 129));

        var sb = new Storyboard();

        var slide = new ThicknessAnimation(new Thickness(0, 0, 0, -100), new Thickness(0, 0, 0, 30), TimeSpan.FromSeconds(0.4))
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };

        var fade = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.4));

        // BeginTime delays the exit animations relative to the storyboard start, so all four can
        // run in one storyboard without chaining.
        var slideOut = new ThicknessAnimation(new Thickness(0, 0, 0, 30), new Thickness(0, 0, 0, -100), TimeSpan.FromSeconds(0.4))
        {
            BeginTime = TimeSpan.FromSeconds(1.5),
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
        };

        var fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(0.4))
        {
            BeginTime = TimeSpan.FromSeconds(1.5)
        };

        sb.Children.Add(slide);
        sb.Children.Add(fade);
        sb.Children.Add(slideOut);
        sb.Children.Add(fadeOut);

        Storyboard.SetTarget(slide, ToastNotification);
        Storyboard.SetTargetProperty(slide, new PropertyPath("Margin"));

        Storyboard.SetTarget(fade, ToastNotification);
        Storyboard.SetTargetProperty(fade, new PropertyPath("Opacity"));

        Storyboard.SetTarget(slideOut, ToastNotification);
        Storyboard.SetTargetProperty(slideOut, new PropertyPath("Margin"));

        Storyboard.SetTarget(fadeOut, ToastNotification);
        Storyboard.SetTargetProperty(fadeOut, new PropertyPath("Opacity"));

        // The animations target ToastNotification directly through SetTarget, so no names need
        // registering.
        sb.Begin();
    }

    /// <summary>
    /// When a search is active, clearing the box raises TextChanged, which already calls
    /// ApplyNavSelection; returning here avoids applying it twice.
    /// </summary>
    private void Nav_Checked(object sender, RoutedEventArgs e)
    {
        if (TxtSearchSettings != null && !string.IsNullOrEmpty(TxtSearchSettings.Text))
        {
            TxtSearchSettings.Text = string.Empty;
            return;
        }

        ApplyNavSelection();
    }

    /// <summary>
    /// Shows the panel for the selected sidebar nav item and hides every other settings panel.
    /// </summary>
    private void ApplyNavSelection()
    {
        // Checked can fire while InitializeComponent is still building the tree, before later
        // panels are assigned, so the method does nothing until all exist.
        if (PanelGeneral is null || PanelToolbar is null || PanelPresets is null ||
            PanelExport is null || PanelShortcuts is null || PanelAuth is null || PanelRegister is null ||
            PanelExperimental is null) return;

        // Hide all panels
        PanelGeneral.Visibility = Visibility.Collapsed;
        // PanelRegister is collapsed too but no nav item shows it; only BtnSwitchToRegister_Click
        // does.
        PanelToolbar.Visibility = Visibility.Collapsed;
        PanelPresets.Visibility = Visibility.Collapsed;
        PanelExport.Visibility = Visibility.Collapsed;
        PanelShortcuts.Visibility = Visibility.Collapsed;
        PanelAuth.Visibility = Visibility.Collapsed;
        PanelRegister.Visibility = Visibility.Collapsed;
        PanelExperimental.Visibility = Visibility.Collapsed;

        // Show selected panel and update toolbar header
        if (NavGeneral.IsChecked == true)
        {
            // If no nav item is checked, every panel stays collapsed and the header is left
            // unchanged.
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

    /// <summary>
    /// Filters every setting row across all panels by the search query by collapsing
    /// non-matching rows (and hiding empty panels), or restoring the nav view when the box is cleared.
    /// </summary>
    private void TxtSearchSettings_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Same early-load guard as ApplyNavSelection. PanelRegister is not searched and keeps
        // whatever visibility it had.
        if (PanelGeneral is null || PanelToolbar is null || PanelPresets is null ||
            PanelExport is null || PanelShortcuts is null || PanelAuth is null || PanelExperimental is null) return;

        // The query is trimmed, so "  dark " and "dark" give the same results; a whitespace-only
        // query counts as cleared.
        var query = TxtSearchSettings.Text.Trim();

        // Every searchable panel
        StackPanel[] panels =
        {
            PanelGeneral, PanelToolbar, PanelPresets,
            PanelExport, PanelShortcuts, PanelAuth, PanelExperimental
        };

        // Rows are made visible before nav runs, because a previous search may have collapsed rows
        // inside the panel nav is about to show.
        if (string.IsNullOrEmpty(query))
        {
            // Cleared: show every row again and let nav decide what is visible
            foreach (var panel in panels)
                foreach (var row in GetSearchableCards(panel))
                    row.Visibility = Visibility.Visible;

            ApplyNavSelection();
            return;
        }

        // Search ignores the nav choice: every panel with a match is shown at once.
        bool anyMatch = false;

        foreach (var panel in panels)
        {
            bool panelHasMatch = false;

            foreach (var row in GetSearchableCards(panel))
            {
                var sb = new StringBuilder();
                CollectSearchText(row, sb);

                // Case-insensitive substring test on all text under the row: "dark" matches a row
                // whose text contains "Dark Mode".
                bool rowMatches = sb.ToString().Contains(query, StringComparison.OrdinalIgnoreCase);
                row.Visibility = rowMatches ? Visibility.Visible : Visibility.Collapsed;

                panelHasMatch |= rowMatches;
            }

            // A panel with no matching rows is collapsed so empty sections do not show.
            panel.Visibility = panelHasMatch ? Visibility.Visible : Visibility.Collapsed;
            anyMatch |= panelHasMatch;
        }

        // With no match anywhere every panel is collapsed and the header quotes the trimmed query.
        TxtMainHeader.Text = anyMatch ? "Search Results" : $"No settings found for \"{query}\"";
    }

    /// <summary>
    /// Enumerates a panel's direct card children and the cards nested inside child stack panels, so nested
    /// rows are searched individually while panel-level cards are searched as a whole.
    /// </summary>
    private static IEnumerable<FrameworkElement> GetSearchableCards(Panel panel)
    {
        // Descends one level only: a StackPanel inside a StackPanel-nested group is not searched,
        // and children of other types are skipped.
        foreach (var child in panel.Children)
        {
            // Border and Grid children count as rows.
            if (child is Border || child is Grid)
            {
                yield return (FrameworkElement)child;
            }
            else if (child is StackPanel inner)
            {
                // Rows grouped in a child StackPanel are returned one by one, so each can be
                // hidden on its own.
                foreach (var innerChild in inner.Children)
                {
                    if (innerChild is Border || innerChild is Grid)
                        yield return (FrameworkElement)innerChild;
                }
            }
        }
    }

    /// <summary>
    /// Walks the UI tree and appends every readable string (TextBlock text or string content of a
    /// content control) to the supplied builder.
    /// </summary>
    private static void CollectSearchText(object element, StringBuilder sb)
    {
        // The first switch records the element's own text; the second, separate one recurses, so a
        // Border or Panel is both read and descended into.
        switch (element)
        {
            case TextBlock tb when !string.IsNullOrEmpty(tb.Text):
                sb.Append(tb.Text).Append(' ');
                break;
            case ContentControl cc when cc.Content is string s:
                sb.Append(s).Append(' ');
                break;
        }

        // Only a Border's child and a Panel's children are followed; content that is an element
        // inside a ContentControl is not searched.
        switch (element)
        {
            case Border b when b.Child is not null:
                CollectSearchText(b.Child, sb);
                break;
            // Example: a Grid with a TextBlock "Dark mode" and a CheckBox whose content is
            // "Enable" yields "Dark mode Enable ".
            case Panel p:
                foreach (var child in p.Children)
                    CollectSearchText(child, sb);
                break;
        }
    }

    // --- Auth Handlers ---
    private void BtnLogin_Click(object sender, RoutedEventArgs e)
    {
        // Shown with the error style.
        ShowToast("Login coming soon...", true);
    }

    private void BtnRegister_Click(object sender, RoutedEventArgs e)
    {
        ShowToast("Registration coming soon...", true);
    }

    /// <summary>
    /// Swaps the auth panel for the register panel directly, without going through
    /// ApplyNavSelection.
    /// </summary>
    private void BtnSwitchToRegister_Click(object sender, RoutedEventArgs e)
    {
        PanelAuth.Visibility = Visibility.Collapsed;
        PanelRegister.Visibility = Visibility.Visible;
    }

    private void BtnSwitchToLogin_Click(object sender, RoutedEventArgs e)
    {
        PanelRegister.Visibility = Visibility.Collapsed;
        PanelAuth.Visibility = Visibility.Visible;
    }

    // --- Shortcuts Handlers ---
    private void BtnHotkey_Click(object sender, RoutedEventArgs e)
    {
        // Focus sends the next key presses to this button, where PreviewKeyDown captures them.
        _isListeningForHotkey = true;
        BtnHotkey.Content = "Listening... Press any key";
        BtnHotkey.Focus();
    }

    /// <summary>
    /// Capture ends at the first non-modifier key and stores its text on the button; it is saved
    /// only when the user presses Save.
    /// </summary>
    private void BtnHotkey_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (_isListeningForHotkey)
        {
            // Handled stops the key from acting on the button or window while listening, including
            // presses of modifiers alone.
            e.Handled = true;

            // Keys pressed with Alt arrive as Key.System, with the real key in SystemKey.
            var key = (e.Key == System.Windows.Input.Key.System) ? e.SystemKey : e.Key;

            // Modifier keys alone do not end the capture, so the user can hold them and then press
            // the main key.
            if (key == System.Windows.Input.Key.LeftCtrl || key == System.Windows.Input.Key.RightCtrl || key == System.Windows.Input.Key.LeftAlt ||
                key == System.Windows.Input.Key.RightAlt || key == System.Windows.Input.Key.LeftShift || key == System.Windows.Input.Key.RightShift ||
                key == System.Windows.Input.Key.LWin || key == System.Windows.Input.Key.RWin)
            {
                return;
            }

            // Modifiers are written in a fixed order: Ctrl+Shift+S gives "CTRL + SHIFT + S". The
            // Windows key is not written as a modifier.
            string hotkeyStr = "";

            if (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Control))
                hotkeyStr += "CTRL + ";
            if (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Shift))
                hotkeyStr += "SHIFT + ";
            if (System.Windows.Input.Keyboard.Modifiers.HasFlag(System.Windows.Input.ModifierKeys.Alt))
                hotkeyStr += "ALT + ";

            // Key names are used as given and uppercased, so the 5 key gives "D5".
            BtnHotkey.Content = hotkeyStr + key.ToString().ToUpper();
            _isListeningForHotkey = false;
        }
    }

    // --- Export Handlers ---
    private void BtnBrowse_Click(object sender, RoutedEventArgs e)
    {
        // Uses the Windows Forms dialog; the chosen path goes to the text box only on OK and is
        // saved by Save.
        using var dialog = new WinForms.FolderBrowserDialog();
        dialog.Description = "Select default save folder";
        dialog.UseDescriptionForTitle = true;

        // Cancel leaves the current path unchanged.
        if (dialog.ShowDialog() == WinForms.DialogResult.OK)
        {
            TxtSaveLocation.Text = dialog.SelectedPath;
        }
    }

    // --- Preset Handlers ---
    private bool _isCapturingPresetHotkey = false;

    /// <summary>
    /// _isCapturingPresetHotkey works like _isListeningForHotkey, for the preset hotkey button.
    /// </summary>
    private void BtnPresetHotkey_Click(object sender, RoutedEventArgs e)
    {
        _isCapturingPresetHotkey = true;
        BtnPresetHotkey.Content = "Listening...";
    }

    /// <summary>
    /// Same capture rules as the main hotkey, but the Windows keys are not filtered, so pressing
    /// one alone records it as the key.
    /// </summary>
    private void BtnPresetHotkey_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (!_isCapturingPresetHotkey) return;
        e.Handled = true;

        var key = (e.Key == System.Windows.Input.Key.System) ? e.SystemKey : e.Key;

        if (key == System.Windows.Input.Key.LeftCtrl || key == System.Windows.Input.Key.RightCtrl || key == System.Windows.Input.Key.LeftAlt ||
            key == System.Windows.Input.Key.RightAlt || key == System.Windows.Input.Key.LeftShift || key == System.Windows.Input.Key.RightShift)
        {
            return;
        }

        var mod = System.Windows.Input.Keyboard.Modifiers;
        string hotkeyStr = "";
        if ((mod & System.Windows.Input.ModifierKeys.Control) != 0) hotkeyStr += "CTRL + ";
        if ((mod & System.Windows.Input.ModifierKeys.Shift) != 0) hotkeyStr += "SHIFT + ";
        if ((mod & System.Windows.Input.ModifierKeys.Alt) != 0) hotkeyStr += "ALT + ";

        // Example: Ctrl+Alt+P gives "CTRL + ALT + P".
        BtnPresetHotkey.Content = hotkeyStr + key.ToString().ToUpper();
        _isCapturingPresetHotkey = false;
    }

    /// <summary>
    /// Rejects typed text containing any non-digit, so minus signs and decimal points cannot be
    /// entered.
    /// </summary>
    private void NumberValidationTextBox(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
        e.Handled = regex.IsMatch(e.Text);
    }

    // --- Window Handlers ---
    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
        // Reloading from disk discards every unsaved edit, including the live theme preview, so
        // the theme and tray menu are reapplied from stored values before closing.
        SettingsManager.Load();
        ThemeManager.ApplyTheme(SettingsManager.Current.DarkMode);
        (System.Windows.Application.Current as App)?.RefreshTrayMenu();
        Close();
    }

    private void BtnCloseModal_Click(object sender, RoutedEventArgs e)
    {
        UpdateModalOverlay.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Disables the button while the update runs, so it cannot be started twice.
    /// </summary>
    private async void BtnDownloadUpdate_Click(object sender, RoutedEventArgs e)
    {
        if (sender is System.Windows.Controls.Button btn)
        {
            btn.Content = "Downloading...";
            btn.IsEnabled = false;
        }

        await UpdateManager.PerformUpdateAsync();

        // The second pattern match re-reads sender after the await; when control returns here, the
        // button is enabled again for another try.
        if (sender is System.Windows.Controls.Button btnEnd)
        {
            btnEnd.Content = "Download Failed";
            btnEnd.IsEnabled = true;
        }
    }

    /// <summary>
    /// Swallows mouse-downs so clicks on the update modal neither close it nor start a window drag.
    /// </summary>
    private void UpdateModalOverlay_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        e.Handled = true;
    }
}
