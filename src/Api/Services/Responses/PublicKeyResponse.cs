namespace Solo.Butler.Api.Services.Responses;

/// <summary>
/// Ответ с публичным ключом
/// </summary>
public sealed class PublicKeyResponse
{
    /// <summary>
    /// Публичный ключ аутентификации.
    /// </summary>
    public required string Key { get; init; }
}
