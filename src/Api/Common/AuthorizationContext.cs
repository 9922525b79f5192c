namespace Solo.Butler.Api.Common;

/// <summary>
/// Определение пользовательского контекста.
/// </summary>
/// <remarks>
/// При вызове операций от имени пользователя с помощью классов api Классов, не следует самостоятельно формировать
/// пользовательский контекст, т.к. это может вызвать уязвимости по безопасности.
/// </remarks>
public sealed class AuthorizationContext
{
    /// <summary>
    /// JSON Web Token (JWT)
    /// </summary>
    public required string Token { get; set; }

    /// <summary>
    /// Создает экземпляр <see cref="AuthorizationContext"/>.
    /// </summary>
    /// <param name="token">JSON Web Token (JWT)</param>
    public static AuthorizationContext Create(string token)
    {
        // The token is stored as given, with no check for null, empty or a malformed JWT.
        return new AuthorizationContext
        {
            Token = token
        };
    }
}
