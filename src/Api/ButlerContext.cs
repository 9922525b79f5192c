/*
 * Gathers the options, the JWT identity provider and the system-account, services and user API
 * clients into one object. Its properties are set once in the constructor and never reassigned, so
 * callers take a single dependency instead of five.
 */
using Solo.Butler.Api.Identity;
using Solo.Butler.Api.Notifications;
using Solo.Butler.Api.Services;
using Solo.Butler.Api.SystemAccounts;
using Solo.Butler.Common.Jwt;
using Solo.Butler.Options;

namespace Solo.Butler.Api;

/// <inheritdoc/>
internal sealed class ButlerContext : IButlerContext
{
    /// <summary>
    /// Stores each argument as given without null checks, so a null argument surfaces only when its
    /// property is used.
    /// </summary>
    public ButlerContext(
        ButlerOptions options,
        IJwtIdentityProvider identityProvider,

        IButlerSystemAccountApiClient accountApiClient,
        IButlerServicesApiClient servicesApiClient,
        IButlerUserApiClient userApiClient)
    {
        Account = accountApiClient;
        Service = servicesApiClient;
        User = userApiClient;
        IdentityProvider = identityProvider;

        Options = options;
    }

    /// <inheritdoc />
    public IButlerSystemAccountApiClient Account { get; }

    /// <inheritdoc />
    public IButlerServicesApiClient Service { get; }

    /// <inheritdoc />
    public IButlerUserApiClient User { get; }

    /// <inheritdoc />
    public IJwtIdentityProvider IdentityProvider { get; }

    /// <inheritdoc />
    public ButlerOptions Options { get; }
}
