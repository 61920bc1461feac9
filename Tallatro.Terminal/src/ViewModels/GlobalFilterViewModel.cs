using System.Collections.ObjectModel;
using ObservableObject = Tallatro.WpfUI.Infrastructure.ObservableObject;

namespace Tallatro.Terminal.ViewModels;

/// <summary>
/// Фильтр, общий для вкладок: код клиента (счёт) и строка поиска по тикеру и краткому названию.
/// </summary>
public sealed class GlobalFilterViewModel : ObservableObject
{
    /// <summary>Первый пункт списка: фильтр по клиенту не задан.</summary>
    public const string AllClients = "Все счета";

    public event EventHandler? FilterChanged;

    public ObservableCollection<string> ClientCodes { get; } = new() { AllClients };

    private string _selectedClientCode = AllClients;
    public string SelectedClientCode
    {
        get => _selectedClientCode;
        // The list may reset the selection to null; that means all clients.
        set { _selectedClientCode = value ?? AllClients; OnPropertyChanged(); FilterChanged?.Invoke(this, EventArgs.Empty); }
    }

    private string _searchText = string.Empty;
    public string SearchText
    {
        get => _searchText;
        set { _searchText = value ?? string.Empty; OnPropertyChanged(); FilterChanged?.Invoke(this, EventArgs.Empty); }
    }

    public void AddClientCode(string code)
    {
        if (string.IsNullOrEmpty(code) || ClientCodes.Contains(code)) return;
        ClientCodes.Add(code);
    }

    public bool MatchesClient(string accountId) =>
        _selectedClientCode == AllClients
        || string.Equals(_selectedClientCode, accountId, StringComparison.OrdinalIgnoreCase);

    public bool Matches(string ticker, string accountId, string shortName)
    {
        if (!MatchesClient(accountId)) return false;
        var text = _searchText.Trim();
        return text.Length == 0
            || ticker.Contains(text, StringComparison.OrdinalIgnoreCase)
            || shortName.Contains(text, StringComparison.OrdinalIgnoreCase);
    }
}
