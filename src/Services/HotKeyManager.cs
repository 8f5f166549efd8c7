using System;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace Galretor.Services;

/// <summary>
/// Registers the settings' hotkeys system-wide on the UI thread; what a hotkey starts lives outside this code.
/// </summary>
public sealed class HotKeyManager : IDisposable
{
    private const int CaptureHotkeyId = 1;
    private const int PresetHotkeyId = 2;
    private const uint ModAlt = 0x0001;
    private const uint ModControl = 0x0002;
    private const uint ModShift = 0x0004;
    private const uint ModNoRepeat = 0x4000;
    private const uint VkSnapshot = 0x2C;

    public void ApplySettingsHotkey()
    {
        UnregisterAll();
        Register(CaptureHotkeyId, SettingsManager.Current.HotkeyText);
        Register(PresetHotkeyId, SettingsManager.Current.PresetHotkeyText);
    }

    public void Dispose() => UnregisterAll();

    private static void Register(int id, string text)
    {
        if (TryParseHotkey(text, out uint modifiers, out uint virtualKey))
            RegisterHotKey(IntPtr.Zero, id, modifiers | ModNoRepeat, virtualKey);
    }

    // An id that is not registered is simply refused
    private static void UnregisterAll()
    {
        UnregisterHotKey(IntPtr.Zero, CaptureHotkeyId);
        UnregisterHotKey(IntPtr.Zero, PresetHotkeyId);
    }

    /// <summary>
    /// Reads the hotkey buttons' text: "CTRL + ", "SHIFT + ", "ALT + ", then an upper-cased WPF Key name or "PRTSC".
    /// </summary>
    private static bool TryParseHotkey(string? text, out uint modifiers, out uint virtualKey)
    {
        modifiers = 0;
        virtualKey = 0;
        if (string.IsNullOrWhiteSpace(text))
            return false;

        foreach (string part in text.Split(" + "))
        {
            if (part == "CTRL") modifiers |= ModControl;
            else if (part == "SHIFT") modifiers |= ModShift;
            else if (part == "ALT") modifiers |= ModAlt;
            else if (part == "PRTSC") virtualKey = VkSnapshot;
            else if (Enum.TryParse(part, ignoreCase: true, out Key key)) virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
            else return false;
        }

        return virtualKey != 0;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
}
