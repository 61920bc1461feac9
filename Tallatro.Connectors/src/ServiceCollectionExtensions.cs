using Microsoft.Extensions.DependencyInjection;
using Tallatro.Connectors.Abstractions;

namespace Tallatro.Connectors;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Регистрирует инфраструктуру коннекторов. Сами коннекторы создаются
    /// фабрикой по типу через <see cref="IConnectorFactory.Create"/>.
    /// </summary>
    public static IServiceCollection AddTallatroConnectors(this IServiceCollection services)
    {
        // Singletons: the manager owns its connectors for the whole app lifetime, so all consumers
        // share one registry.
        // The factory and the manager take loggers, so logging is registered here too.
        services.AddLogging();
        services.AddSingleton<IConnectorFactory, ConnectorFactory>();
        services.AddSingleton<IConnectorManager, ConnectorManager>();
        // Registered as a concrete type; it needs IConnectorCredentialsApi and
        // IDataProtectionProvider registered elsewhere.
        services.AddSingleton<ConnectorConfigService>();

        return services;
    }
}
