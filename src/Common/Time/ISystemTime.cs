namespace Solo.Butler.Common.Time;

/// <summary>
/// Контракт работы с текущим системным временем
/// </summary>
internal interface ISystemTime
{
    /// <summary>
    /// Текущее системное время
    /// </summary>
    DateTime Now { get; }
}
