/*
 * Holds every user setting as plain properties. SettingsManager serializes the whole object to
 * JSON. The property initializers give the defaults, both for a fresh instance and for any
 * property missing from a saved file, because deserialization starts from a new instance.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Galretor.Services;

public class AppSettings
{
    // General
    public bool StartWithWindows { get; set; }
    public bool CheckForUpdates { get; set; } = true;
    /// <summary>
    /// Minutes between update checks, used by App.ConfigureUpdateTimer; the default of 240 means
    /// four hours.
    /// </summary>
    public int UpdateCheckIntervalMinutes { get; set; } = 240;
    public bool CopyToClipboard { get; set; }
    public bool ShowDimensions { get; set; }
    public bool AskBeforeSaving { get; set; }
    public bool DarkMode { get; set; }

    // Export
    public string SaveLocation { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Galretor");
    public string ImageFormat { get; set; } = "PNG";
    public bool BackupToCloud { get; set; }
    /// <summary>
    /// No range is enforced here.
    /// </summary>
    public int ImageQuality { get; set; } = 90;
    public bool LimitColors256 { get; set; }

    // Shortcuts and presets
    public string HotkeyText { get; set; } = "PRTSC";
    public bool AskPresetSizeOnHotkey { get; set; }
    /// <summary>
    /// Index into Presets, starting at 0 for the single default preset. It is not checked against
    /// the list's length here.
    /// </summary>
    public int ActivePresetIndex { get; set; }
    public string PresetHotkeyText { get; set; } = "CTRL + PRTSC";
    /// <summary>
    /// A Presets array in the saved file replaces this default list rather than adding to it.
    /// </summary>
    public List<CapturePreset> Presets { get; set; } = new()
    {
        new CapturePreset { Name = "Full HD", Width = 1920, Height = 1080 }
    };

    // Account
    public string ApiKey { get; set; } = "";

    // Toolbar
    public bool UseCompactToolbar { get; set; }
    public bool ShowToolPen { get; set; } = true;
    public bool ShowToolArrow { get; set; } = true;
    public bool ShowToolLine { get; set; } = true;
    public bool ShowToolHighlighter { get; set; } = true;
    public bool ShowToolRectangle { get; set; } = true;
    public bool ShowToolBlur { get; set; } = true;
    public bool ShowToolText { get; set; } = true;
    public bool ShowToolCopy { get; set; } = true;
    public bool ShowToolPrint { get; set; } = true;
    public bool ShowToolShare { get; set; } = true;

    // Experimental
    public bool ExperimentalFeaturesEnabled { get; set; }
    public bool UseWindowsGraphicsCapture { get; set; }
    /// <summary>
    /// App.OpenSettings reads this each time it opens a window, to pick the window type.
    /// </summary>
    public bool UseExperimentalUi { get; set; }

    // Set once an update's installer has started, so the next settings window shows its changelog
    public bool JustUpdated { get; set; }
}
