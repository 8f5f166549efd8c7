using System;
using System.IO;
using Galretor.Services;
using Xunit;

// The services keep their state in statics, so the tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galretor.Tests;

/// <summary>
/// Points SettingsManager at a settings file in a temporary folder, never at the user's own.
/// </summary>
public abstract class TestSettingsFile : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "galretor-tests-" + Guid.NewGuid().ToString("N"));

    protected TestSettingsFile()
    {
        SettingsManager.FilePath = Path.Combine(_folder, "Galretor", "settings.json");
        SettingsManager.Load();
    }

    protected string SettingsPath => SettingsManager.FilePath;

    public void Dispose()
    {
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, recursive: true);
    }
}
