using System.Threading.Tasks;

namespace Tallatro.WpfUI.Infrastructure.Dialogs;

/// <summary>
/// Сервис оповещений — замена MessageBox.Show(text, "Error").
/// </summary>
public interface IAlertService
{
    /// <summary>Информационное оповещение.</summary>
    Task InfoAsync(string title, string message);

    /// <summary>Ошибка.</summary>
    Task ErrorAsync(string title, string message);

    /// <summary>Предупреждение.</summary>
    Task WarningAsync(string title, string message);
}
