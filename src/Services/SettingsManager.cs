/*
 * Keeps the single AppSettings instance in Current. It is loaded from, and saved to, an indented
 * JSON file under the user's roaming application data. Callers change Current in place and then
 * call Save.
 */
using System;
using System.IO;
using System.Text.Json;

namespace Galretor.Services;

public static class SettingsManager
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public static string FilePath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Galretor", "settings.json");

    public static AppSettings Current { get; private set; } = new();

    /// <summary>
    /// Replaces Current with the saved settings, dropping unsaved edits; a missing or unreadable file gives the defaults.
    /// </summary>
    public static void Load()
    {
        try
        {
            // A file holding the JSON literal null gives null here, which falls back to the
            // defaults.
            Current = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath)) ?? new AppSettings();
        }
        catch
        {
            Current = new AppSettings();
        }
    }

    public static void Save()
    {
        // The folder is created first because File.WriteAllText fails when the directory is
        // missing. Unlike Load, Save lets I/O errors reach the caller.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(Current, JsonOptions));
    }
}
