namespace Solo.Butler.Api.Services.AuthorizationFlow;


/// <summary>
/// Запрос на инициацию выхода из приложения
/// </summary>
public sealed class InitiateLogoutRequest
{
    /// <summary>
    /// JWT, выданный пользователю
    /// </summary>
    public required string Jwt { get; set; } 
}
