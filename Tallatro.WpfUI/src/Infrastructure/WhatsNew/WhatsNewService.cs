using System.IO;
using System.Reflection;
using System.Windows;

namespace Tallatro.WpfUI.Infrastructure.WhatsNew;

public sealed class WhatsNewOptions
{
    /// <summary>Assembly whose embedded resources hold the change notes.</summary>
    public required Assembly SourceAssembly { get; init; }

    /// <summary>Part of the resource name that marks a note; the version follows it, e.g. ".Changelog.1.2.0.md".</summary>
    public required string ResourceMarker { get; init; }

    public required string AppTitle { get; init; }
}

public sealed record WhatsNewItem(Version Version, string Text);

/// <summary>Reads one change note per version from embedded resources and shows them in a window.</summary>
public sealed class WhatsNewService(WhatsNewOptions options) : IWhatsNewService
{
    /// <summary>Notes newest version first; a resource whose name holds no version is skipped.</summary>
    public IReadOnlyList<WhatsNewItem> Load()
    {
        var items = new List<WhatsNewItem>();
        foreach (var name in options.SourceAssembly.GetManifestResourceNames())
        {
            int at = name.LastIndexOf(options.ResourceMarker, StringComparison.Ordinal);
            if (at < 0) continue;
            var tail = name[(at + options.ResourceMarker.Length)..];
            // "1.2.0.md" carries an extension; "1.2.0" does not.
            if (!Version.TryParse(tail, out var version) && !Version.TryParse(Path.GetFileNameWithoutExtension(tail), out version))
                continue;
            using var reader = new StreamReader(options.SourceAssembly.GetManifestResourceStream(name)!);
            items.Add(new WhatsNewItem(version, reader.ReadToEnd().Trim()));
        }
        return items.OrderByDescending(i => i.Version).ToList();
    }

    public bool TryGetLatest(out Version version)
    {
        var latest = Load().FirstOrDefault();
        version = latest?.Version ?? new Version(0, 0);
        return latest is not null;
    }

    public bool? Show(Window? owner = null)
    {
        var window = new WhatsNewWindow
        {
            Title = $"{options.AppTitle} — что нового",
            DataContext = Load(),
        };
        if (owner is { IsVisible: true })
            window.Owner = owner;
        return window.ShowDialog();
    }
}
