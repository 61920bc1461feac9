using System.Threading.Tasks;

namespace Tallatro.WpfUI.Infrastructure.Dialogs;

/// <summary>
/// Сервис модальных подтверждений — замена MessageBox.
/// Реализация показывает модальное окно с двумя кнопками (Да/Отмена).
/// </summary>
public interface IConfirmService
{
    /// <summary>
    /// Показать подтверждение пользователю. Возвращает true если выбрана
    /// кнопка confirmText, иначе false.
    /// </summary>
    /// <param name="title">Заголовок диалога.</param>
    /// <param name="message">Тело диалога.</param>
    /// <param name="confirmText">Текст кнопки подтверждения. По умолчанию «Да».</param>
    /// <param name="cancelText">Текст кнопки отмены. По умолчанию «Отмена».</param>
    Task<bool> ConfirmAsync(
        string title,
        string message,
        string confirmText = "Да",
        string cancelText = "Отмена");
}
