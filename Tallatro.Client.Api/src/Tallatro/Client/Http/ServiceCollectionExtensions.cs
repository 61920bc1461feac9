using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Refit;
using Tallatro.Routing;

namespace Tallatro.Client.Http;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddTallatroApiCore(this IServiceCollection services)
        => services.AddTransient<BearerTokenHandler>();

    /// <summary>
    /// ApiOptions from the "Api" section, routes from the "Routes" section.
    /// </summary>
    public static IServiceCollection AddApiRoutesFromConfig(this IServiceCollection services, IConfiguration config)
        => services
            .AddSingleton(config.GetSection("Api").Get<ApiOptions>()
                ?? throw new InvalidOperationException("Section 'Api' is not configured."))
            .AddSingleton(ApiRoutesOptions.From(config));

    /// <summary>
    /// The client's base address is the API base address joined with the route, with no trailing
    /// slash, because Refit appends the method's path ("/", "/all", "/{id}") to it.
    /// </summary>
    public static IServiceCollection AddApiClient<T>(this IServiceCollection services, ApiRoute route, bool authRequired = true)
        where T : class
    {
        var builder = services.AddRefitClient<T>()
            .ConfigureHttpClient((sp, client) => client.BaseAddress = new Uri(
                sp.GetRequiredService<ApiOptions>().BaseUrl.TrimEnd('/') + "/" + sp.GetRequiredService<ApiRoutesOptions>().Get(route)));
        if (authRequired)
            builder.AddHttpMessageHandler<BearerTokenHandler>();
        return services;
    }
}
