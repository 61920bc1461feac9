using System.Reflection;

namespace Tallatro.WpfUI.Infrastructure;

/// <summary>
/// Версия и выходные данные приложения — читаются из метаданных сборки.
/// </summary>
public static class AppInfo
{
    /// <summary>
    /// GetEntryAssembly can return null, so the executing assembly is used as a fallback.
    /// </summary>
    private static readonly Assembly Asm =
        Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

    /// <summary>Версия без служебного суффикса коммита: 1.2.3.</summary>
    public static string Version
    {
        get
        {
            string? info = Asm.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion;
            if (!string.IsNullOrEmpty(info))
            {
                // Cuts at the first plus sign, so "1.2.3+abc" becomes "1.2.3"; a value without a
                // plus is returned unchanged.
                int plus = info.IndexOf('+');
                return plus < 0 ? info : info[..plus];
            }
            return Asm.GetName().Version?.ToString() ?? "0.0.0";
        }
    }

    /// <summary>Версия для отображения в интерфейсе: «Версия 1.2.3».</summary>
    public static string DisplayVersion => $"Версия {Version}";

    public static string Product => Asm.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "Tallatro Terminal";
    public static string Company => Asm.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "Tallatro";

    /// <summary>
    /// The fallback year comes from the clock at the moment the property is read.
    /// </summary>
    public static string Copyright =>
        Asm.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? $"© Tallatro, {DateTime.Now.Year}";
}
