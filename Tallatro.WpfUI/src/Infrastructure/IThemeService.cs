using System;

namespace Tallatro.WpfUI.Infrastructure;

/// <summary>
/// Сервис управления темой приложения — подменяет ResourceDictionary в Application.Current.Resources.
/// Реализация должна заменить старый словарь новым всегда (DynamicResource ссылки
/// в XAML подхватят новые значения автоматически, StaticResource — нет).
/// </summary>
public interface IThemeService
{
    /// <summary>Текущая активная тема (после последнего Apply).</summary>
    TallatroTheme Current { get; }

    /// <summary>Применить тему без сохранения в UserPrefs.</summary>
    void Apply(TallatroTheme theme);

    /// <summary>Применить тему И сохранить выбор в UserPrefs.</summary>
    void ApplyAndSave(TallatroTheme theme);

    /// <summary>Переключить base между Dark и Light, сохранив accent.</summary>
    void ToggleBase();

    /// <summary>Загрузить тему из UserPrefs и применить. Вызывается из App.OnStartup.</summary>
    TallatroTheme Load();

    /// <summary>Срабатывает после смены темы (нужен для ViewModel-ов которые строят состояние в коде).</summary>
    event EventHandler<TallatroTheme> ThemeChanged;
}

/// <summary>Базовая палитра — Dark или Light.</summary>
public enum ThemeBase { Dark, Light }

/// <summary>Цветовой акцент. AccentBrush становится выбранным цветом.</summary>
public enum ThemeAccent { Amber, Ocean, Violet, Rose, Classic }
