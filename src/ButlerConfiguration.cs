/*
 * Mutable settings holder; ApiHost defaults to null, UseFakes to false.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Solo.Butler;

public sealed class ButlerConfiguration
{
  public string? ApiHost { get; set; }
  public bool UseFakes { get; set; }
}
