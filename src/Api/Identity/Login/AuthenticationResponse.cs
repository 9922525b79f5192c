namespace Solo.Butler.Api.Identity.Login;

/// <summary>
/// Returned by the obsolete login call. The code is a Guid and is passed to
/// ExchangeAuthorizationCodeAsync to get a token.
/// </summary>
public sealed class AuthenticationResponse
{
    /// <summary>
    /// Авторизационный код, который можно обменять на access token
    /// </summary>
    public required Guid AuthorizationCode { get; set; }
}
