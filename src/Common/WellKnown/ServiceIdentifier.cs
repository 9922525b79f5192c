namespace Solo.Butler.Common.WellKnown;

/// <summary>
/// Идентификаторы городских сервисов.
/// </summary>
public enum ServiceIdentifier
{
    Butler,
}
