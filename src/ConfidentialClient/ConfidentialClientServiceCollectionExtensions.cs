using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Solo.Butler.Options;

namespace Solo.Butler.ConfidentialClient;

public static class ConfidentialClientServiceCollectionExtensions
{
    /// <summary>
    /// Registers the client-credentials token provider with the given client.
    /// </summary>
    public static IServiceCollection AddButlerConfidentialClient(
        this IServiceCollection services,
        Action<ButlerConfidentialClientOptions> configure)
    {
        services.Configure(configure);
        services.AddHttpClient(nameof(ClientCredentialsTokenProvider));
        services.AddSingleton<IClientCredentialsTokenProvider, ClientCredentialsTokenProvider>();

        return services;
    }

    /// <summary>
    /// Registers the provider from Butler:ApiHost and Butler:ServiceAccountCredentials; does
    /// nothing when either is missing or a provider is already registered.
    /// </summary>
    public static IServiceCollection TryAddButlerConfidentialClient(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        var apiHost = configuration["Butler:ApiHost"];
        var credentials = configuration.GetSection("Butler:ServiceAccountCredentials").Get<ServiceAccountCredentials>();

        if (string.IsNullOrEmpty(apiHost) || credentials is null
            || services.Any(x => x.ServiceType == typeof(IClientCredentialsTokenProvider)))
        {
            return services;
        }

        return services.AddButlerConfidentialClient(client =>
        {
            client.Authority = new Uri(apiHost);
            client.ClientId = credentials.Login;
            client.ClientSecret = credentials.Password;
        });
    }
}
