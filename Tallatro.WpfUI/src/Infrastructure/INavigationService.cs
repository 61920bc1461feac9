using System;

namespace Tallatro.WpfUI.Infrastructure;

/// <summary>
/// Навигация между страницами приложения.
/// MainWindowViewModel и App вместе используют этот сервис для смены контента.
/// </summary>
public interface INavigationService
{
    /// <summary>Текущая ViewModel отображаемой страницы; null до первого Navigate.</summary>
    object? CurrentViewModel { get; }

    /// <summary>Срабатывает после успешной смены текущей страницы (например для обновления заголовка).</summary>
    event EventHandler CurrentViewModelChanged;

    /// <summary>Перейти на страницу по типу ViewModel.</summary>
    void NavigateTo<TViewModel>() where TViewModel : class;

    /// <summary>Перейти на страницу по типу ViewModel (для динамического NavigationItem).</summary>
    void NavigateTo(Type viewModelType);
}
