namespace Solo.Butler.Api.Identity;

/// <summary>
/// Внешний сценарий аутентификации.
/// </summary>
public sealed record OpenIdConnectProvider(string DisplayName);
