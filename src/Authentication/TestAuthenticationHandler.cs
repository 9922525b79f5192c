using System.Security.Claims;
using System.Text.Encodings.Web;

using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Solo.Butler.Common.Jwt;
using Claims = Solo.Butler.Common.WellKnown.JwtClaimNames;

namespace Solo.Butler.Authentication;

/// <summary>
/// The "Test" scheme of the fake mode: every request is signed in as the identity that
/// IJwtIdentityProvider gives.
/// </summary>
internal sealed class TestAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
	private readonly IJwtIdentityProvider _identityProvider;

	public TestAuthenticationHandler(
		IOptionsMonitor<AuthenticationSchemeOptions> options,
		ILoggerFactory logger,
		UrlEncoder encoder,
		IJwtIdentityProvider identityProvider)
		: base(options, logger, encoder)
	{
		_identityProvider = identityProvider;
	}

	protected override Task<AuthenticateResult> HandleAuthenticateAsync()
	{
		var info = _identityProvider.Get(string.Empty);

		// The same claims that JwtIdentityProvider reads from a real token.
		var claims = new List<Claim>
		{
			new(Claims.UserId, info.Id.ToString()),
			new(ClaimTypes.NameIdentifier, info.Username),
			new(ClaimTypes.Email, info.Email),
			new(Claims.LoginProvider, info.LoginProvider),
			new(Claims.AccountType, info.AccountType.ToString()),
		};
		claims.AddRange(info.Roles.Select(role => new Claim(ClaimTypes.Role, role)));

		var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, Scheme.Name));
		return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name)));
	}
}
