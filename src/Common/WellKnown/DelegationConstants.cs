namespace Solo.Butler.Common.WellKnown;

/// <summary>
/// Константы для работы с delegation токенами (RFC 8693)
/// </summary>
public static class DelegationConstants
{
    /// <summary>
    /// Claim для цепочки delegation (актор, действующий от имени других)
    /// </summary>
    public const string ActorClaim = "act";

    /// <summary>
    /// Настройка домена для валидации subject токена
    /// </summary>
    public const string SubjectTokenAudienceSetting = "solo:subject_token_audience";
}
