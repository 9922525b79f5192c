/*
 * Registers the Butler client into dependency injection: authorization policies, shared singletons
 * and per-request services, and then either real HTTP clients aimed at ApiHost or fake ones. Both
 * AddButler overloads fill a local ButlerOptions, which is read right away while registering (base
 * addresses, credentials, fake switches). They also register the same settings through the options
 * system, which validates them at host start and exposes them as a plain singleton.
 * AddButlerInternal uses the fake switches to choose the real, hybrid or fake branch.
 * AddButlerOAuthValidation is a separate entry point that registers only the OpenIddict validation
 * path, without the API clients.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using OpenIddict.Validation;
using OpenIddict.Validation.AspNetCore;
using Polly;
using Polly.Extensions.Http;
using Solo.Butler.Api;
using Solo.Butler.Api.Identity;
using Solo.Butler.Api.Notifications;
using Solo.Butler.Api.Services;
using Solo.Butler.Api.SystemAccounts;
using Solo.Butler.Authentication;
using Solo.Butler.Authorization;
using Solo.Butler.Common;
using Solo.Butler.Common.Jwt;
using Solo.Butler.Common.Keys;
using Solo.Butler.Common.WellKnown;
using Solo.Butler.ConfidentialClient;
using Solo.Butler.Options;
using Solo.Tracer.Client;
using System.Security.Claims;
using System.Security.Cryptography;
using Polly.Retry;
using Polly.NoOp;
using Solo.Butler.Common.Time;
using IJwtIdentityProvider = Solo.Butler.Common.Jwt.IJwtIdentityProvider;
using IJwtValidationService = Solo.Butler.Common.Jwt.IJwtValidationService;
using ISystemTime = Solo.Butler.Common.Time.ISystemTime;
using Claims = Solo.Butler.Common.WellKnown.JwtClaimNames;
using Solo.Butler.Authorization.SystemAccounts;
namespace Solo.Butler.Extensions;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// A token passes UsersOnly only with AccountType "User" and IntegrationAccountsOnly only with
    /// "Integration"; a token without that claim fails both.
    /// </summary>
    public static IServiceCollection AddButlerPolicies(this IServiceCollection services)
    {
        services.AddAuthorizationBuilder()
            .AddPolicy(ButlerPolicy.UsersOnly, policy => { policy.RequireClaim(Claims.AccountType, "User"); })
            .AddPolicy(ButlerPolicy.IntegrationAccountsOnly, policy => { policy.RequireClaim(Claims.AccountType, "Integration"); });

        return services;
    }

    public static IServiceCollection AddButler(this IServiceCollection services, IConfiguration configuration)
    {
        // Registration needs values before the container exists, so this local copy is bound now;
        // it is never validated, so the code below can run with a missing ApiHost and only startup
        // reports it.
        ButlerOptions options = new ButlerOptions();
        configuration.TryGetSection("Butler")
            .Bind(options);

        // The options-system copy is what ValidateButlerOptions checks, and the checks run when
        // the host starts.
        services
            .AddOptions<ButlerOptions>()
            .Bind(configuration.TryGetSection("Butler"))
            .ValidateButlerOptions();
        
        // Exposes the validated options as a plain ButlerOptions singleton, which the token
        // validation parameters factory resolves.
        services.AddSingleton(x => x.GetRequiredService<IOptions<ButlerOptions>>().Value);

        return services.AddButlerInternal(options, configuration);
    }

    public static IServiceCollection AddButler(this IServiceCollection services, Action<ButlerOptions> setupOptions)
    {
        ButlerOptions options = new ButlerOptions();
        // The delegate runs twice, here and again when the options system first builds
        // ButlerOptions, so both copies match only if it gives the same result each call.
        setupOptions(options);
        
        services
            .AddOptions<ButlerOptions>()
            .Configure(setupOptions)
            .ValidateButlerOptions();
        
        services.AddSingleton(x => x.GetRequiredService<IOptions<ButlerOptions>>().Value);

        // Without configuration, the confidential client can only come from
        // ServiceAccountCredentials in the branch below.
        return services.AddButlerInternal(options, configuration: null);
    }

    private static IServiceCollection AddButlerInternal(
        this IServiceCollection services,
        ButlerOptions options,
        IConfiguration? configuration)
    {
        services.AddMemoryCache();
        services.AddHttpContextAccessor();

        // Singletons are shared for the app's lifetime, while the scoped services below get one
        // instance per request scope.
        services.AddSingleton<ITransportDetailsProvider, TransportDetailsProvider>();
        services.AddSingleton<ICookieNameProvider, CookieNameProvider>();
        services.AddSingleton<ISystemTime, SystemTime>();

        services.AddScoped<IButlerPublicHostResolver, ButlerPublicHostResolver>();
        services.AddScoped<IAuthenticationTypeProvider, AuthenticationProxyProvider>();
        services.AddScoped<IAuthenticationMethodsProvider, AuthenticationMethodsProxyProvider>();
        services.AddScoped<IButlerContext, ButlerContext>();
        services.AddScoped<IButlerKeyStorageService, KeyStorageService>();

        // Registered as transient because IHttpClientFactory needs a fresh delegating handler
        // instance for each handler pipeline it builds.
        services.AddTransient<ButlerAuthHandler>();

        services.AddRouting();

        services.AddButlerPolicies();
        services.AddSoloTracerClientServices();

        // A simple hack to avoid complicated registrations in tests.
        if(!options.UseFakes || options.UseHybridFakes)
        {
            // Runs when UseFakes is false, or when UseFakes and UseHybridFakes are both true; in
            // the hybrid case the real key provider and JWT validation stay and only the API
            // clients become fakes.
            services.AddMinimalButlerImplementation(options);

            if(configuration != null)
            {
                // With configuration present, the confidential client is set up from it; in the
                // delegate overload none is registered when ServiceAccountCredentials is null.
                services.TryAddButlerConfidentialClient(configuration);
            }
            else
            {
                ServiceAccountCredentials? credentials = options.ServiceAccountCredentials;
                if(credentials != null)
                {
                    // ApiHost serves as the authority, with the account login and password used as
                    // client id and secret.
                    services.AddButlerConfidentialClient(client =>
                    {
                        client.Authority = options.ApiHost;
                        client.ClientId = credentials.Login;
                        client.ClientSecret = credentials.Password;
                    });
                }
            }
        }

        // UseFakes alone decides between fake and real clients, while UseHybridFakes only affects
        // what the fake branch skips.
        return options.UseFakes ? services.AddButlerTestImplementation(options) : services.AddButlerImplementation(options);
    }

    /// <summary>
    /// Unlike AddButler, it registers no API clients, and startup fails unless UseFakes is false
    /// and ApiHost is absolute.
    /// </summary>
    public static IServiceCollection AddButlerOAuthValidation(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        IConfigurationSection configurationSection = configuration.TryGetSection("Butler");
        services
            .AddOptions<ButlerOptions>()
            .Bind(configurationSection)
            .Validate(
                x => !x.UseFakes && x.ApiHost is { IsAbsoluteUri: true },
                "OAuth validation requires a real Butler ApiHost.")
            .ValidateOnStart();

        services.AddSingleton(x => x.GetRequiredService<IOptions<ButlerOptions>>().Value);
        return services.AddButlerOAuthValidationCore();
    }

    private static IServiceCollection AddButlerOAuthValidationCore(this IServiceCollection services)
    {
        // Registered as IConfigureOptions, so it runs when OpenIddictValidationOptions are first
        // built.
        services.AddSingleton<IConfigureOptions<OpenIddictValidationOptions>, ConfigureButlerValidationOptions>();

        services.AddOpenIddict()
            .AddValidation(validation =>
            {
                // Validation's own HTTP calls neither store cookies nor follow redirects.
                validation.UseSystemNetHttp(http =>
                {
                    http.ConfigureHttpClientHandler(handler =>
                    {
                        handler.UseCookies = false;
                        handler.AllowAutoRedirect = false;
                    });
                });
                validation.UseAspNetCore();
                // An order of ValidateAudiences plus 500 places the Butler claim check after the
                // built-in audience check within token validation.
                validation.AddEventHandler<OpenIddictValidationEvents.ValidateTokenContext>(builder =>
                    builder
                        .UseScopedHandler<ValidateButlerOAuthClaims>()
                        .SetOrder(OpenIddictValidationHandlers.Protection.ValidateAudiences.Descriptor.Order + 500));
            });

        return services;
    }

    private static IServiceCollection AddButlerImplementation(this IServiceCollection services, ButlerOptions options)
    {
        // Both policies are built once and shared by every request the selector below routes to
        // them.
        IAsyncPolicy<HttpResponseMessage> retryPolicy = GetRetryPolicy();
        IAsyncPolicy<HttpResponseMessage> noRetryPolicy = Policy.NoOpAsync<HttpResponseMessage>();

        services.AddSingleton<IJwtIdentityProvider, JwtIdentityProvider>();
        services.AddSingleton<UserTokenRefreshCoordinator>();
        services.AddSingleton<IConfigureOptions<JwtBearerOptions>, ConfigureJwtBearerOptions>();
        // The real branch already includes OAuth validation, so AddButlerOAuthValidation is not
        // needed alongside AddButler.
        services.AddButlerOAuthValidationCore();

        // "Butler" is a policy scheme that forwards each request to the scheme
        // ButlerAuthenticationSelector.Select returns; AddJwtBearer adds the default bearer
        // scheme, configured through ConfigureJwtBearerOptions.
        services.AddAuthentication("Butler")
            .AddPolicyScheme("Butler", displayName: null, policy =>
            {
                policy.ForwardDefaultSelector = ButlerAuthenticationSelector.Select;
            })
            .AddJwtBearer();

        // The auth client has neither ButlerAuthHandler nor a retry policy.
        services.AddHttpClient<IButlerAuthApiClient, AuthApiClient>(client =>
            {
                client.BaseAddress = options.ApiHost;
            })
            .ConfigurePrimaryHttpMessageHandler(() => CreateHttpClientHandler(options))
            .AddSoloTracerHttpHandler();

        services.AddHttpClient<ISystemTokenProvider, SystemTokenProvider>(client =>
            {
                client.BaseAddress = options.ApiHost;
            })
            .ConfigurePrimaryHttpMessageHandler(() => CreateHttpClientHandler(options))
            .AddSoloTracerHttpHandler();
        // Registered here, but none of the clients in this method attaches it.
        services.AddTransient<ButlerServiceAuthHandler>();

        // Handlers added first wrap the later ones, so the retry policy sits innermost: retries go
        // out with the headers ButlerAuthHandler set once and are not traced separately.
        services.AddHttpClient<IButlerUserApiClient, UserApiClient>(client =>
            {
                client.BaseAddress = options.ApiHost;
            })
            .ConfigurePrimaryHttpMessageHandler(() => CreateHttpClientHandler(options))
            .AddHttpMessageHandler<ButlerAuthHandler>()
            .AddSoloTracerHttpHandler()
            .AddPolicyHandler(request => ShouldRetryUserApiRequest(request)
                ? retryPolicy
                : noRetryPolicy);

        // Authenticated, but with no retry policy.
        services.AddHttpClient<IButlerSystemAccountApiClient, SystemAccountApiClient>(client => 
            {
                client.BaseAddress = options.ApiHost;
            })
            .ConfigurePrimaryHttpMessageHandler(() => CreateHttpClientHandler(options))
            .AddHttpMessageHandler<ButlerAuthHandler>()
            .AddSoloTracerHttpHandler();
        
        // Unauthenticated but retried; GetRetryPolicy is called again, so this client gets its own
        // policy instance.
        services.AddHttpClient<IButlerServicesApiClient, ServicesApiClient>(client => 
            {
                client.BaseAddress = options.ApiHost;
            })
            .ConfigurePrimaryHttpMessageHandler(() => CreateHttpClientHandler(options))
            .AddSoloTracerHttpHandler()
            .AddPolicyHandler(GetRetryPolicy());

        // Here the tracer wraps ButlerAuthHandler, which wraps the retry policy.
        services.AddHttpClient<IButlerNotificationsApiClient, NotificationsApiClient>(client => 
            {
                client.BaseAddress = options.ApiHost;
            })
            .ConfigurePrimaryHttpMessageHandler(() => CreateHttpClientHandler(options))
            .AddSoloTracerHttpHandler()
            .AddHttpMessageHandler<ButlerAuthHandler>()
            .AddPolicyHandler(GetRetryPolicy());

        return services;
    }

    internal static bool ShouldRetryUserApiRequest(HttpRequestMessage request)
    {
        if(request.Method != HttpMethod.Post || request.RequestUri == null)
        {
            return true;
        }

        string requestPath = request.RequestUri.IsAbsoluteUri
            ? request.RequestUri.AbsolutePath
            : request.RequestUri.OriginalString;
        requestPath = requestPath.TrimStart('/');

        return !requestPath.Equals(Routes.Services.RequestPasswordReset.OriginalString, StringComparison.OrdinalIgnoreCase)
            && !requestPath.Equals(Routes.Services.RefreshUserToken.OriginalString, StringComparison.OrdinalIgnoreCase)
            && !requestPath.Equals("public/api/v1/user/refreshToken", StringComparison.OrdinalIgnoreCase);
    }

    private static void AddMinimalButlerImplementation(this IServiceCollection services, ButlerOptions options)
    {
        // The public key client is retried but carries no auth handler.
        services.AddHttpClient<IButlerPublicKeyProvider, PublicKeyProvider>(client => { client.BaseAddress = options.ApiHost; })
            .ConfigurePrimaryHttpMessageHandler(() => CreateHttpClientHandler(options))
            .AddSoloTracerHttpHandler()
            .AddPolicyHandler(GetRetryPolicy());
        
        services.AddSingleton<IJwtValidationService, JwtValidationService>();

        services.AddTokenValidationParameters(options);
    }

    /// <summary>
    /// In fake mode the default scheme is "Test" instead of "Butler", and every API client becomes
    /// a transient fake.
    /// </summary>
    private static IServiceCollection AddButlerTestImplementation(this IServiceCollection services, ButlerOptions options)
    {
        // For API controller authorization emulation
        services.AddAuthentication("Test")
            .AddScheme<AuthenticationSchemeOptions, TestAuthenticationHandler>("Test", _ => { });
        
        services.AddTransient<IButlerAuthApiClient, FakeAuthApiClient>();
        services.AddTransient<IButlerUserApiClient, FakeUserApiClient>();
        services.AddTransient<IButlerSystemAccountApiClient, FakeSystemAccountApiClient>();
        services.AddTransient<IButlerServicesApiClient, FakeServicesApiClient>();
        services.AddTransient<IButlerNotificationsApiClient, FakeNotificationsApiClient>();
        
        // In hybrid mode the token validation parameters and key provider already come from
        // AddMinimalButlerImplementation, so only pure fake mode adds fake ones.
        if(!options.UseHybridFakes)
        {
            services.AddSingleton<ITokenValidationParametersFactory, FakeTokenValidationParametersFactory>();
            // The TokenValidationParameters singleton is whatever the fake factory's Create
            // returns on first resolution.
            services.AddSingleton(x => x.GetRequiredService<ITokenValidationParametersFactory>().Create());
            services.AddTransient<IButlerPublicKeyProvider, FakePublicKeyProvider>();
        }

        services.AddSingleton<IJwtIdentityProvider, FakeJwtIdentityProvider>();
        
        return services;
    }

    private static void ValidateButlerOptions(this OptionsBuilder<ButlerOptions> builder)
    {
        // Passes when UseFakes is true or ApiHost is an absolute URI, and fails with this message
        // for a null or relative ApiHost.
        builder
            .Validate(x => x.UseFakes || x.ApiHost is { IsAbsoluteUri: true }, "ApiHost должен быть указан при UseFakes false")
            .ValidateOnStart();
    }
    
    private static void AddTokenValidationParameters(this IServiceCollection services, ButlerOptions options)
    {
        services.AddSingleton<ITokenValidationParametersFactory, TokenValidationParametersFactory>();

        // The factory runs on first resolution and blocks until the key is fetched, so the key
        // stays fixed for the container's lifetime, and a failed fetch surfaces from that
        // resolution.
        services.AddSingleton(serviceProvider =>
        {
            ButlerOptions configuredOptions = serviceProvider.GetRequiredService<ButlerOptions>();

            // Issuer checks are off, and audiences go to ServiceTokenAudienceValidator along with
            // ServiceId, the ValidAudiences list (an empty array when null) and OAuthResource.
            return new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = GetRsaPublicKeyAsync(serviceProvider).Result,
                ValidateIssuer = false,
                ValidAudience = configuredOptions.ServiceId?.ToString(),
                ValidAudiences = configuredOptions.ValidAudiences,
                NameClaimType = ClaimTypes.NameIdentifier,
                AudienceValidator = (audiences, securityToken, validationParameters) =>
                    ServiceTokenAudienceValidator.Validate(
                        audiences,
                        securityToken,
                        validationParameters.ValidAudience,
                        validationParameters.ValidAudiences ?? Array.Empty<string>(),
                        configuredOptions.OAuthResource),
                CryptoProviderFactory = new CryptoProviderFactory
                {
                    // https://stackoverflow.com/questions/47077300/idx10638-the-cryptoproviderfactory-cachesignatureproviders-returned-a-signature
                    CacheSignatureProviders = false
                }
            };
        });
    }
    
    private static async Task<RsaSecurityKey> GetRsaPublicKeyAsync(IServiceProvider serviceProvider)
    {
        // The provider is resolved from a temporary scope that is disposed once the key is read,
        // so the typed client does not stay on the root provider.
        using var scope = serviceProvider.CreateScope();

        IButlerPublicKeyProvider publicKeyProvider = scope.ServiceProvider.GetRequiredService<IButlerPublicKeyProvider>();
        string publicKey = await publicKeyProvider.GetAsync();

        var rsa = RSA.Create();
        // Expects PEM text and throws if the provider returns anything else; the RSA instance then
        // belongs to the returned key.
        rsa.ImportFromPem(publicKey);

        return new RsaSecurityKey(rsa);
    }
    
    /// <summary>
    /// Handles HttpRequestException, 5xx and 408 responses, waiting 2, 4 and 8 seconds, so a
    /// request is tried at most four times over about 14 seconds of waiting.
    /// </summary>
    private static AsyncRetryPolicy<HttpResponseMessage> GetRetryPolicy()
    {
        return HttpPolicyExtensions
            .HandleTransientHttpError()
            .WaitAndRetryAsync(3, retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)));
    }

    /// <summary>
    /// With UseCookies off, Set-Cookie headers are never stored and replayed on pooled handlers.
    /// </summary>
    private static HttpClientHandler CreateHttpClientHandler(ButlerOptions options)
    {
        return new HttpClientHandler
        {
            UseCookies = false
        };
    }
    
}
