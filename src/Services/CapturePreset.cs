/*
 * A named width-and-height pair, kept in AppSettings.Presets.
 */
namespace Galretor.Services;

public class CapturePreset
{
    public string Name { get; set; } = "";
    public int Width { get; set; }
    public int Height { get; set; }
}
