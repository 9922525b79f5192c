namespace Solo.Butler.Common.WellKnown;

/// <summary>
/// Идентификаторы кук городских сервисов
/// </summary>
public static class CustomCookies
{
    /// <summary>
    /// Основная кука, которой будут делиться все городские сервисы
    /// </summary>
    public const string CommonAuthToken = "solo_authToken";
    
    /// <summary>
    /// Кука, которая используется городским сервисом Butler
    /// </summary>
    public const string ButlerAuthToken = "fnwwSAaNGU6XNEvnXlnxHA_authToken";
}
