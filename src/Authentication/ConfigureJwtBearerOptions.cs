/*
 * Sets up JWT bearer authentication so the token is read from a cookie, and an expired one is
 * swapped for a fresh token during the request. On each request, the message-received handler
 * validates the cookie token itself. A usable token is handed on as is; otherwise the refresh
 * coordinator supplies a replacement, which is written back as a cookie and used for this request.
 * Challenges and failures both answer 401 with a JSON body pointing at the login page on the API
 * host.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Solo.Butler.Api.Identity;
using Solo.Butler.Authentication.Responses;
using Solo.Butler.Common;
using Solo.Butler.Extensions;
using Microsoft.IdentityModel.Tokens;
using Solo.Butler.Api.Identity.RefreshTokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using ISystemTime = Solo.Butler.Common.Time.ISystemTime;

namespace Solo.Butler.Authentication;

internal sealed class ConfigureJwtBearerOptions : IConfigureNamedOptions<JwtBearerOptions>
{
	private readonly TokenValidationParameters _tokenValidationParameters;
	private readonly ButlerOptions _butlerOptions;
	private readonly UserTokenRefreshCoordinator _refreshCoordinator;
	private readonly ICookieNameProvider _cookieNameProvider;
	private readonly ISystemTime _systemTime;

	public ConfigureJwtBearerOptions(
		TokenValidationParameters tokenValidationParameters,
		ButlerOptions butlerOptions,
		UserTokenRefreshCoordinator refreshCoordinator,
		ICookieNameProvider cookieNameProvider,
		ISystemTime systemTime)
	{
		_tokenValidationParameters = tokenValidationParameters;
		_butlerOptions = butlerOptions;
		_refreshCoordinator = refreshCoordinator;
		_cookieNameProvider = cookieNameProvider;
		_systemTime = systemTime;
	}

	/// <summary>
	/// The unnamed overload configures the default bearer scheme.
	/// </summary>
	public void Configure(JwtBearerOptions options) => Configure(JwtBearerDefaults.AuthenticationScheme, options);

	public void Configure(string name, JwtBearerOptions options)
	{
		options.SaveToken = true;
		options.RequireHttpsMetadata = true;
		// The same parameters instance is reused by the local check below, so both validate by
		// identical rules.
		options.TokenValidationParameters = _tokenValidationParameters;

		options.Events = new JwtBearerEvents
		{
			OnMessageReceived = async context =>
			{
				// The token comes from the cookie named by the provider; a missing cookie gives
				// null.
				var token = context.Request.Cookies[_cookieNameProvider.GetCurrent()];
				var tokenPrincipal = GetPrincipalFromToken(token);

				// Blank tokens, and tokens whose principal HasExpiredOrNull does not flag, pass
				// through unchanged; any other token triggers a refresh.
				if (string.IsNullOrWhiteSpace(token) || !tokenPrincipal.HasExpiredOrNull(_systemTime.Now))
				{
					context.Token = token;
				}
				else
				{
					// A failed refresh yields null, leaving no cookie token for this request.
					context.Token = await RefreshToken(token, context.HttpContext);
				}
			},

			OnChallenge = async context =>
			{
				// Suppresses the default challenge response so only this 401 JSON body is written.
				context.HandleResponse();
				context.Response.StatusCode = StatusCodes.Status401Unauthorized;

				await context.Response.WriteAsJsonAsync(
					AuthenticationServiceResponse.Create(_butlerOptions.ApiHost, "/#/login"));
			},

			OnAuthenticationFailed = async context =>
			{
				if (context.Exception is SecurityTokenExpiredException)
				{
					// Only expiry clears the cookie; other failures keep it.
					context.Response.Cookies.Delete(_cookieNameProvider.GetCurrent());
				}

				context.HttpContext.RequestServices.GetRequiredService<ILogger<ConfigureJwtBearerOptions>>()
					.LogInformation("AuthenticationFailed: {Message}", context.Exception.Message);

				context.Response.StatusCode = StatusCodes.Status401Unauthorized;
				await context.Response.WriteAsJsonAsync(
					AuthenticationServiceResponse.Create(_butlerOptions.ApiHost, "/#/login"));
			}
		};
	}

	private async Task<string?> RefreshToken(string token, HttpContext context)
	{
		RefreshTokenResponse? response = await _refreshCoordinator.RefreshAsync(token);
		if (response is null)
		{
			return null;
		}

		// The new cookie is hidden from scripts, sent same-site only, and expires with the new
		// token's lifetime.
		context.Response.Cookies.Append(_cookieNameProvider.GetCurrent(), response.Token, new CookieOptions
		{
			HttpOnly = true,
			SameSite = SameSiteMode.Strict,
			IsEssential = true,
			Expires = DateTimeOffset.Now.Add(response.TokenLifetime),
		});

		context.RequestServices
			.GetRequiredService<ILogger<ConfigureJwtBearerOptions>>()
			.LogDebug("Token refreshed");

		return response.Token;
	}

	private ClaimsPrincipal? GetPrincipalFromToken(string? token)
	{
		var tokenHandler = new JwtSecurityTokenHandler();

		try
		{
			// Any validation error, including one from a null token, is swallowed and returns
			// null.
			ClaimsPrincipal principal = tokenHandler.ValidateToken(token,
				_tokenValidationParameters, out SecurityToken validatedToken);

			return IsJwtWithValidSecurityAlgorithm(validatedToken)
				? principal
				: null;
		}
		catch
		{
			return null;
		}
	}

	private bool IsJwtWithValidSecurityAlgorithm(SecurityToken validatedToken)
	{
		// Accepts only JWTs whose header algorithm is RS256, compared ignoring case.
		return validatedToken is JwtSecurityToken jwtSecurityToken && jwtSecurityToken.Header.Alg.Equals(
			SecurityAlgorithms.RsaSha256,
			StringComparison.InvariantCultureIgnoreCase);
	}
}
