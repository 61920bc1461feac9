using System.IO;
using System.Text.Json;

namespace Tallatro.WpfUI.Infrastructure;

/// <summary>User preferences kept as a JSON file in the application data folder (Tallatro).</summary>
public sealed class UserPrefs : IUserPrefs
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tallatro", "userprefs.json");

    private readonly Data _data = new();

    /// <summary>A missing or unreadable file leaves the defaults.</summary>
    public UserPrefs()
    {
        try
        {
            if (File.Exists(FilePath))
                _data = JsonSerializer.Deserialize<Data>(File.ReadAllText(FilePath)) ?? new Data();
        }
        catch (JsonException) { }
    }

    public string LastViewKey { get => _data.LastViewKey; set => _data.LastViewKey = value; }

    public Dictionary<int, bool> ConnectorStates { get => _data.ConnectorStates; set => _data.ConnectorStates = value; }

    public TallatroTheme? Theme { get => _data.Theme; set => _data.Theme = value; }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(_data));
    }

    private sealed class Data
    {
        public string LastViewKey { get; set; } = string.Empty;
        public Dictionary<int, bool> ConnectorStates { get; set; } = new();
        public TallatroTheme? Theme { get; set; }
    }
}
