/*
 * Adds a JSON configuration source that is read from a resource embedded in an assembly, which
 * defaults to this library's own assembly. The resource is found by its name suffix, copied into
 * memory and passed to the builder as a JSON stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Configuration;

namespace Tallatro.Routing;

public static class ConfigurationBuilderExtensions
{
    public static IConfigurationBuilder AddTallatroDefaults(
        this IConfigurationBuilder builder,
        string resourceSuffix = "tallatro.defaults.json",
        Assembly? assembly = null)
    {
        var asm = assembly ?? typeof(ConfigurationBuilderExtensions).Assembly;
        var names = asm.GetManifestResourceNames();
        // The match ignores case, and if several names end with the suffix, the first one listed
        // is used.
        var resourceName = names.FirstOrDefault(n =>
            n.EndsWith(resourceSuffix, StringComparison.OrdinalIgnoreCase));

        if (resourceName is null)
        {
            var hint =
                "Проверьте, что:\n" +
                "1) файл находится именно в проекте Tallatro.Routing;\n" +
                "2) у файла Build Action = Embedded resource;\n" +
                "3) путь к файлу влияет на имя ресурса (папки становятся сегментами через точку).";

            throw new InvalidOperationException(
                $"Embedded resource '{resourceSuffix}' not found in assembly '{asm.GetName().Name}'.\n\n" +
                $"{hint}\n\n" +
                $"Available resources:\n- {string.Join("\n- ", names)}");
        }

        using var stream = asm.GetManifestResourceStream(resourceName) ??
                     throw new InvalidOperationException($"Resource stream for '{resourceName}' is null.");

        // The copy lets the resource stream be disposed at method exit, while the builder later
        // reads the in-memory data from position zero.
        var ms = new MemoryStream();
        stream.CopyTo(ms);
        ms.Position = 0;

        return builder.AddJsonStream(ms);
    }
}
