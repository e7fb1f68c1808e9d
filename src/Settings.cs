using System.Text.Json;
using Aether.Services;

namespace Aether;

/// <summary>The user's choices, kept as JSON in DataDir; a missing or unreadable file gives the defaults.</summary>
public class Settings
{
    public string Theme { get; set; } = "Dark";
    public string Accent { get; set; } = "#3B82F6";
    public string Language { get; set; } = "en";

    static string FileName => Path.Combine(Backend.DataDir, "settings.json");

    public static Settings Load()
    {
        try { return JsonSerializer.Deserialize<Settings>(File.ReadAllText(FileName)) ?? new(); }
        catch { return new(); }
    }

    public void Save()
    {
        try { File.WriteAllText(FileName, JsonSerializer.Serialize(this)); }
        catch { }
    }
}
