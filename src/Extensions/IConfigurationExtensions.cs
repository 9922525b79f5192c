/*
 * Fetches a configuration section by key and throws ArgumentException, with a message naming the
 * key, when the section does not exist.
 */
using Microsoft.Extensions.Configuration;

namespace Solo.Butler.Extensions;

public static class IConfigurationExtensions
{
    public static IConfigurationSection TryGetSection(this IConfiguration configuration, string key)
    {
        var section = configuration.GetSection(key);
        
        return section.Exists() ? section : throw new ArgumentException("Не найдено поле " + key + " в конфигурации");
    }
}
