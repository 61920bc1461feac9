namespace Tallatro.WpfUI.Infrastructure;

/// <summary>
/// Опциональный контракт ViewModel — заголовок страницы.
/// MainWindow заголовок статичный; контент показывает название страницы через binding.
/// </summary>
public interface IHasPageTitle
{
    /// <summary>
    /// The binding reads this once unless the implementing ViewModel raises change notification.
    /// </summary>
    string PageTitle { get; }
}
