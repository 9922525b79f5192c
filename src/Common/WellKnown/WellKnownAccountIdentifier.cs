namespace Solo.Butler.Common.WellKnown;

/// <summary>
/// Идентификаторы записей учетных записей.
/// </summary>
public static class WellKnownAccountIdentifier
{
	/// <summary>
	/// Основная учетная запись.
	/// </summary>
	public static Guid Solo => new("96C68CBC-138E-4945-A9FF-6B06F304257C");

	/// <summary>
	/// Внешний источник учетных данных для пользователей оргструктуры.
	/// </summary>
	public static Guid OrgStructure => new("5E77EB62-ED81-4904-B947-3AC184DE2BAB");
}
