/*
 * Checks that settings survive a save and reload, and that loading replaces the in-memory
 * settings. Each test starts from the defaults in a fresh temporary file set up by
 * TestSettingsFile. The round-trip test sets every setting away from its default. The two other
 * tests show that a missing or unreadable file gives the defaults checked by AssertDefaults.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Galretor.Services;
using Xunit;

namespace Galretor.Tests;

public class SettingsManagerTests : TestSettingsFile
{
    [Fact]
    public void SaveThenLoad_GivesEveryValueBack_AndDropsUnsavedEdits()
    {
        var s = SettingsManager.Current;
        s.StartWithWindows = true;
        s.CheckForUpdates = false;
        s.UpdateCheckIntervalMinutes = 720;
        s.CopyToClipboard = true;
        s.ShowDimensions = true;
        s.AskBeforeSaving = true;
        s.DarkMode = true;
        s.SaveLocation = @"D:\Shots";
        s.HotkeyText = "CTRL + SHIFT + S";
        s.ImageFormat = "JPEG";
        s.BackupToCloud = true;
        s.ImageQuality = 55;
        s.LimitColors256 = true;
        s.AskPresetSizeOnHotkey = true;
        s.ActivePresetIndex = 1;
        s.PresetHotkeyText = "F9";
        s.ApiKey = "key-123";
        s.Presets = new List<CapturePreset>
        {
            new() { Name = "Square", Width = 800, Height = 800 },
            new() { Name = "Banner", Width = 1500, Height = 500 }
        };
        s.UseCompactToolbar = true;
        s.ShowToolPen = false;
        s.ShowToolArrow = false;
        s.ShowToolLine = false;
        s.ShowToolHighlighter = false;
        s.ShowToolRectangle = false;
        s.ShowToolBlur = false;
        s.ShowToolText = false;
        s.ShowToolCopy = false;
        s.ShowToolPrint = false;
        s.ShowToolShare = false;
        s.ExperimentalFeaturesEnabled = true;
        s.UseWindowsGraphicsCapture = true;
        s.UseExperimentalUi = true;
        s.JustUpdated = true;

        SettingsManager.Save();
        // Serializing both sides compares every public property, the preset list included, in one
        // assertion; the snapshot is taken right after saving, before the edits below.
        string saved = JsonSerializer.Serialize(s);

        // What Cancel in the settings windows throws away
        s.DarkMode = false;
        // Editing the list in place makes the test fail if Load kept the old preset list.
        s.Presets.Add(new CapturePreset { Name = "Unsaved", Width = 20, Height = 20 });

        SettingsManager.Load();

        // Load builds a new instance, so anything still holding the old one keeps the discarded
        // edits.
        Assert.NotSame(s, SettingsManager.Current);
        Assert.Equal(saved, JsonSerializer.Serialize(SettingsManager.Current));
    }

    [Fact]
    public void Load_WithoutFile_GivesDefaults()
    {
        // A non-default value is set first, so the check fails if Load leaves Current as it was
        // when no file exists.
        SettingsManager.Current.HotkeyText = "F1";

        SettingsManager.Load();

        AssertDefaults(SettingsManager.Current);
    }

    [Fact]
    public void Load_CorruptFile_GivesDefaultsWithoutThrowing()
    {
        // The temporary folder is fresh, so it has to be created before the file is written; the
        // JSON is cut off in the middle of a value.
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        File.WriteAllText(SettingsPath, "{ \"DarkMode\": tru");
        SettingsManager.Current.DarkMode = true;

        SettingsManager.Load();

        AssertDefaults(SettingsManager.Current);
    }

    private static void AssertDefaults(AppSettings s)
    {
        Assert.False(s.DarkMode);
        Assert.True(s.CheckForUpdates);
        Assert.Equal(240, s.UpdateCheckIntervalMinutes);
        Assert.Equal("PRTSC", s.HotkeyText);
        Assert.Equal("CTRL + PRTSC", s.PresetHotkeyText);
        Assert.Equal("PNG", s.ImageFormat);
        Assert.Equal(90, s.ImageQuality);
        // Only the folder's own name is compared, so the check does not depend on the parent path.
        Assert.Equal("Galretor", Path.GetFileName(s.SaveLocation));
        Assert.True(s.ShowToolPen && s.ShowToolArrow && s.ShowToolLine && s.ShowToolHighlighter && s.ShowToolRectangle
            && s.ShowToolBlur && s.ShowToolText && s.ShowToolCopy && s.ShowToolPrint && s.ShowToolShare);
        var preset = Assert.Single(s.Presets);
        Assert.Equal(("Full HD", 1920, 1080), (preset.Name, preset.Width, preset.Height));
    }
}
