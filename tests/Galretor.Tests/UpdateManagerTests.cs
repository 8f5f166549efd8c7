/*
 * Drives UpdateManager against a LoopbackServer that serves only /latest.json. The check tests
 * cover a newer version, an equal or older one, a server that is gone and an answer that is not
 * JSON. The last test shows that a failed installer download returns without marking the settings
 * as updated.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Galretor.Services;
using Xunit;

namespace Galretor.Tests;

public class UpdateManagerTests : TestSettingsFile
{
    private static LoopbackServer ServerOffering(string latestJson) =>
        new(new Dictionary<string, string> { ["/latest.json"] = latestJson });

    [Fact]
    public async Task Check_NewerVersion_ReturnsTrueWithServersVersionAndMandatory()
    {
        using var server = ServerOffering("{\"version\": \"1.10.0\", \"mandatory\": true}");
        UpdateManager.BaseUrl = server.BaseUrl;

        // Version compares the parts as numbers: 1.10.0 is newer than 1.9.0, though it would sort
        // first as text.
        Assert.True(await UpdateManager.CheckForUpdatesAsync("1.9.0"));

        Assert.NotNull(UpdateManager.LatestUpdate);
        Assert.Equal("1.10.0", UpdateManager.LatestUpdate.Version);
        Assert.True(UpdateManager.LatestUpdate.Mandatory);
    }

    [Theory]
    [InlineData("1.2.0")]
    [InlineData("1.10.0")]
    public async Task Check_SameOrOlderVersion_ReturnsFalseAndKeepsTheOfferedUpdate(string currentVersion)
    {
        using var server = ServerOffering("{\"version\": \"1.2.0\", \"mandatory\": false}");
        UpdateManager.BaseUrl = server.BaseUrl;
        // This first check, against 1.0.0, sets LatestUpdate to 1.2.0; the theory then runs with
        // an equal and with a newer current version.
        await UpdateManager.CheckForUpdatesAsync("1.0.0");

        Assert.False(await UpdateManager.CheckForUpdatesAsync(currentVersion));

        // An open update modal still downloads what it offers
        Assert.Equal("1.2.0", UpdateManager.LatestUpdate?.Version);
    }

    [Fact]
    public async Task Check_UnreachableServer_ReturnsFalseAndKeepsTheOfferedUpdate()
    {
        using (var server = ServerOffering("{\"version\": \"2.0.0\", \"mandatory\": false}"))
        {
            UpdateManager.BaseUrl = server.BaseUrl;
            await UpdateManager.CheckForUpdatesAsync("1.0.0");
        }
        // Nothing listens on the freshly freed port, so the request fails to connect and
        // CheckForUpdatesAsync catches the exception.
        UpdateManager.BaseUrl = LoopbackServer.UnreachableUrl();

        Assert.False(await UpdateManager.CheckForUpdatesAsync("1.0.0"));

        Assert.Equal("2.0.0", UpdateManager.LatestUpdate?.Version);
    }

    [Fact]
    public async Task Check_MalformedAnswer_ReturnsFalse()
    {
        using var server = ServerOffering("<html>maintenance</html>");
        UpdateManager.BaseUrl = server.BaseUrl;

        Assert.False(await UpdateManager.CheckForUpdatesAsync("1.0.0"));
    }

    [Fact]
    public async Task Perform_InstallerNotFound_ReturnsAndLeavesJustUpdatedFalse()
    {
        using var server = ServerOffering("{\"version\": \"2.0.0\", \"mandatory\": false}");
        UpdateManager.BaseUrl = server.BaseUrl;
        Assert.True(await UpdateManager.CheckForUpdatesAsync("1.0.0"));

        // The installer URL /versions/2.0.0/Galretor-Setup.exe is not among the server's paths, so
        // the download gets a 404. PerformUpdateAsync then returns before starting anything or
        // calling Environment.Exit, which would end the test run.
        await UpdateManager.PerformUpdateAsync();

        Assert.False(SettingsManager.Current.JustUpdated);
        // Reloading shows that nothing was saved to the file either.
        SettingsManager.Load();
        Assert.False(SettingsManager.Current.JustUpdated);
    }
}
