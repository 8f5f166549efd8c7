namespace Galretor.Services;

/// <summary>
/// The update server's latest.json: {"version": "1.2.0", "mandatory": false}.
/// </summary>
public class UpdateInfo
{
    public string Version { get; set; } = "";
    public bool Mandatory { get; set; }
}
