/*
 * Writes one brush per palette entry into the application resources, choosing the light or dark
 * colour for each key. Entries with the same key are overwritten, so calling it again switches the
 * theme.
 */
using System.Windows;
using System.Windows.Media;

namespace Galretor.Utils;

public static class ThemeManager
{
    // The palette the message boxes look up: key, light colour, dark colour
    private static readonly (string Key, Color Light, Color Dark)[] Palette =
    {
        ("CardPink", Color.FromRgb(0xFF, 0xA3, 0xC4), Color.FromRgb(0xE0, 0x6C, 0x95)),
        ("CardYellow", Color.FromRgb(0xFF, 0xE0, 0x7A), Color.FromRgb(0xE0, 0xB8, 0x4A)),
        ("CardGreen", Color.FromRgb(0x9C, 0xE8, 0xB8), Color.FromRgb(0x5F, 0xC2, 0x8A)),
        ("CardBlue", Color.FromRgb(0xA5, 0xC8, 0xFF), Color.FromRgb(0x6E, 0x9B, 0xE8)),
        ("ModernChipPink", Color.FromRgb(0xFC, 0xE7, 0xF3), Color.FromArgb(0x33, 0xEC, 0x48, 0x99)),
        ("ModernChipGreen", Color.FromRgb(0xD1, 0xFA, 0xE5), Color.FromArgb(0x33, 0x10, 0xB9, 0x81)),
        ("ModernChipBlue", Color.FromRgb(0xDB, 0xEA, 0xFE), Color.FromArgb(0x33, 0x3B, 0x82, 0xF6)),
        ("ModernIconPink", Color.FromRgb(0xDB, 0x27, 0x77), Color.FromRgb(0xF4, 0x72, 0xB6)),
        ("ModernIconGreen", Color.FromRgb(0x05, 0x96, 0x69), Color.FromRgb(0x34, 0xD3, 0x99)),
        ("ModernIconBlue", Color.FromRgb(0x25, 0x63, 0xEB), Color.FromRgb(0x60, 0xA5, 0xFA)),
    };

    public static void ApplyTheme(bool isDark)
    {
        // Application.Current must already exist, which holds once App.OnStartup is running.
        ResourceDictionary resources = Application.Current.Resources;
        foreach (var (key, light, dark) in Palette)
            resources[key] = new SolidColorBrush(isDark ? dark : light);
    }
}
