/*
 * Adds or removes the running executable in the current user's Run registry key, so that Windows
 * starts it at sign-in.
 */
using System;
using Microsoft.Win32;

namespace Galretor.Services;

public static class StartupManager
{
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string ValueName = "Galretor";

    public static void SetRunOnStartup(bool enabled)
    {
        // CreateSubKey opens the key when it already exists.
        using var key = Registry.CurrentUser.CreateSubKey(RunKeyPath);
        if (enabled)
            key.SetValue(ValueName, $"\"{Environment.ProcessPath}\"");
        else
            key.DeleteValue(ValueName, throwOnMissingValue: false);
    }
}
