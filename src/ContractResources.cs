namespace Solo.Butler;

/// <summary>
/// Сообщения об ошибках библиотеки.
/// </summary>
internal static class ContractResources
{
    public const string PublicKeyError = "Ошибка получения публичного ключа Butler";
    public const string PublicKeyEmpty = "Файл публичного ключа Butler пуст";
}
