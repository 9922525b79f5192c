/*
 * Runs as an OpenIddict validation handler. It parses each raw token as a JWT and passes its
 * audiences, its claims and the configured service id, valid audiences and OAuth resource to
 * ServiceTokenAudienceValidator, then rejects the token as invalid_token when that check fails.
 */
using Microsoft.IdentityModel.JsonWebTokens;

using OpenIddict.Abstractions;
using OpenIddict.Validation;

using Solo.Butler.Common;

namespace Solo.Butler.Authentication;

/// <summary>
/// Rejects an OAuth token whose audiences and claims ServiceTokenAudienceValidator refuses for this
/// service.
/// </summary>
internal sealed class ValidateButlerOAuthClaims : IOpenIddictValidationHandler<OpenIddictValidationEvents.ValidateTokenContext>
{
	private readonly ButlerOptions _options;

	public ValidateButlerOAuthClaims(ButlerOptions options)
	{
		_options = options;
	}

	public ValueTask HandleAsync(OpenIddictValidationEvents.ValidateTokenContext context)
	{
		var token = new JsonWebToken(context.Token!);

		if (!ServiceTokenAudienceValidator.Validate(
			token.Audiences,
			token,
			_options.ServiceId?.ToString(),
			_options.ValidAudiences ?? [],
			_options.OAuthResource))
		{
			context.Reject(
				error: OpenIddictConstants.Errors.InvalidToken,
				description: "The token is not meant for this service.");
		}

		return default;
	}
}
