using Microsoft.Extensions.Options;

using OpenIddict.Validation;

namespace Solo.Butler.Authentication;

/// <summary>
/// Points OpenIddict validation at Butler: the issuer is ApiHost, and the signing keys come from
/// its discovery document.
/// </summary>
internal sealed class ConfigureButlerValidationOptions : IConfigureOptions<OpenIddictValidationOptions>
{
	private readonly ButlerOptions _options;

	public ConfigureButlerValidationOptions(ButlerOptions options)
	{
		_options = options;
	}

	public void Configure(OpenIddictValidationOptions options)
	{
		options.Issuer = _options.ApiHost;
	}
}
