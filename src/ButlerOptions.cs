/*
 * Holds settable configuration for Butler, including the API host, fake-mode switches, public key
 * path, audiences, OAuth resource and service account credentials.
 */
using System;

namespace Solo.Butler;

public sealed class ButlerOptions
{
    public Uri ApiHost { get; set; }
    public bool UseFakes { get; set; }
    public string PublicKeyPath { get; set; }
    public Guid? ServiceId { get; set; }
    public Uri? PublicHost { get; set; }
    public string[]? ValidAudiences { get; set; }
    public string? OAuthResource { get; set; }
    public bool UseHybridFakes { get; set; }
    public Options.ServiceAccountCredentials? ServiceAccountCredentials { get; set; }
}
