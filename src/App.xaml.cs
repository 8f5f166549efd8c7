/*
 * Runs the program as a tray icon with no start window. Startup loads the saved settings, applies
 * the theme brushes, builds the tray icon and its menu, registers the hotkeys and starts update
 * polling. At most one settings window is open at a time: it is held in _settingsWindow and
 * cleared when it closes. An update check, run at startup or by the timer, opens that window or
 * brings it forward with its update modal when a newer version is found. OnExit unregisters the
 * hotkeys and disposes the icon.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;

namespace Galretor;

/// <summary>
/// The tray program: no start window, a tray icon whose menu opens settings.
/// </summary>
public partial class App : System.Windows.Application
{
    private WinForms.NotifyIcon? _trayIcon;
    private DispatcherTimer? _updateTimer;
    private Window? _settingsWindow;

    public static HotKeyManager? CurrentHotKeyManager { get; private set; }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Must run first, because every later step reads SettingsManager.Current.
        SettingsManager.Load();
        ThemeManager.ApplyTheme(SettingsManager.Current.DarkMode);

        _trayIcon = new WinForms.NotifyIcon
        {
            Icon = SystemIcons.Application,
            Text = "Galretor",
            Visible = true
        };
        _trayIcon.DoubleClick += (s, args) => OpenSettings();
        // Must come after _trayIcon is assigned, because RefreshTrayMenu returns without building
        // anything while the icon is null.
        RefreshTrayMenu();

        CurrentHotKeyManager = new HotKeyManager();
        CurrentHotKeyManager.ApplySettingsHotkey();

        ConfigureUpdateTimer();
        // A DispatcherTimer's first tick comes only after a full interval, so this call gives the
        // check right at launch.
        if (SettingsManager.Current.CheckForUpdates)
            CheckForUpdates();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        CurrentHotKeyManager?.Dispose();
        _trayIcon?.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Rebuilds the tray menu in the current theme's colours.
    /// </summary>
    public void RefreshTrayMenu()
    {
        if (_trayIcon == null)
            return;

        bool isDark = SettingsManager.Current.DarkMode;
        var menu = new WinForms.ContextMenuStrip
        {
            ShowImageMargin = false,
            BackColor = isDark ? Color.FromArgb(31, 41, 55) : Color.White,
            ForeColor = isDark ? Color.FromArgb(229, 231, 235) : Color.Black
        };
        menu.Items.Add("Settings", null, (s, e) => OpenSettings());
        menu.Items.Add("Exit", null, (s, e) => Shutdown());

        // The new menu is attached before the old one is disposed, so the icon never holds a
        // disposed strip.
        var oldMenu = _trayIcon.ContextMenuStrip;
        _trayIcon.ContextMenuStrip = menu;
        oldMenu?.Dispose();
    }

    /// <summary>
    /// With CheckForUpdates on, checks every UpdateCheckIntervalMinutes; each call replaces the previous timer.
    /// </summary>
    public void ConfigureUpdateTimer()
    {
        // A running DispatcherTimer is kept alive by the dispatcher, so it has to be stopped here.
        // Dropping the reference alone would leave the old timer ticking next to the new one.
        _updateTimer?.Stop();
        _updateTimer = null;

        if (!SettingsManager.Current.CheckForUpdates)
            return;

        // With the default of 240, checks run every four hours. A negative value makes the
        // Interval setter throw.
        _updateTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(SettingsManager.Current.UpdateCheckIntervalMinutes) };
        _updateTimer.Tick += (s, e) => CheckForUpdates();
        _updateTimer.Start();
    }

    private void OpenSettings(bool showUpdateModal = false)
    {
        // An existing window is reused rather than a second one opened. Only the update modal is
        // added when asked for.
        if (_settingsWindow != null)
        {
            if (_settingsWindow.WindowState == WindowState.Minimized)
                _settingsWindow.WindowState = WindowState.Normal;
            _settingsWindow.Activate();
            if (showUpdateModal && _settingsWindow is SettingsWindowModern modern)
                modern.ShowUpdateModal();
            else if (showUpdateModal && _settingsWindow is SettingsWindow classic)
                classic.ShowUpdateModal();
            return;
        }

        Window window = SettingsManager.Current.UseExperimentalUi
            ? new SettingsWindowModern(showUpdateModal)
            : new SettingsWindow(showUpdateModal);
        // Clearing the field on close lets the next call create a fresh window, of whichever kind
        // UseExperimentalUi selects at that time.
        window.Closed += (s, e) => _settingsWindow = null;
        _settingsWindow = window;
        window.Show();
    }

    private async void CheckForUpdates()
    {
        // The running version in the settings windows' "1.0.0" form
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        string versionStr = version != null ? $"{version.Major}.{version.Minor}.{version.Build}" : "1.0.0";

        if (await UpdateManager.CheckForUpdatesAsync(versionStr))
            OpenSettings(showUpdateModal: true);
    }
}
