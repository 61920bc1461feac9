using System.Collections.Generic;

namespace Tallatro.WpfUI.Infrastructure;

/// <summary>
/// Сервис пользовательских настроек. Хранит последнюю открытую страницу
/// и состояние фоновых коннекторов.
/// </summary>
public interface IUserPrefs
{
    /// <summary>Ключ последней активной страницы.</summary>
    string LastViewKey { get; set; }

    /// <summary>Состояния коннекторов: Id -> IsEnabled.</summary>
    Dictionary<int, bool> ConnectorStates { get; set; }

    /// <summary>Сохранённая тема; null — тема по умолчанию.</summary>
    TallatroTheme? Theme { get; set; }

    /// <summary>Принудительная запись на диск. Обычно вызывается перед выходом из приложения.</summary>
    void Save();
}
