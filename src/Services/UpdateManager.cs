using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Galretor.Services;

public static class UpdateManager
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Layout: {BaseUrl}/latest.json and {BaseUrl}/versions/{version}/Galretor-Setup.exe (and changelog.txt).
    /// </summary>
    public static string BaseUrl { get; set; } = "https://updates.example/dev";

    public static UpdateInfo? LatestUpdate { get; private set; }

    /// <summary>
    /// True, with LatestUpdate set, when the server offers a newer version than currentVersion.
    /// </summary>
    public static async Task<bool> CheckForUpdatesAsync(string currentVersion)
    {
        UpdateInfo? newer = null;
        try
        {
            var latest = await SharedHttp.Client.GetFromJsonAsync<UpdateInfo>($"{BaseUrl}/latest.json", JsonOptions);
            if (latest != null
                && Version.TryParse(latest.Version, out var latestVersion)
                && Version.TryParse(currentVersion, out var current)
                && latestVersion > current)
            {
                newer = latest;
            }
        }
        catch
        {
            // An unreachable server or a bad answer is no update
        }

        // Replaced only by a newer find, so an open update modal keeps its update when a later check fails
        if (newer != null)
            LatestUpdate = newer;
        return newer != null;
    }

    /// <summary>
    /// Downloads and starts the installer of LatestUpdate, then ends the program; returns only when that fails.
    /// </summary>
    public static async Task PerformUpdateAsync()
    {
        var update = LatestUpdate;
        if (update == null)
            return;

        try
        {
            string url = $"{BaseUrl}/versions/{update.Version}/Galretor-Setup.exe";
            byte[] installer = await SharedHttp.Client.GetByteArrayAsync(url);
            string path = Path.Combine(Path.GetTempPath(), "Galretor-Setup.exe");
            await File.WriteAllBytesAsync(path, installer);

            // Marked only once the installer has started: a declined elevation prompt is no update
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            SettingsManager.Current.JustUpdated = true;
            SettingsManager.Save();
        }
        catch
        {
            return;
        }

        Environment.Exit(0);
    }
}
