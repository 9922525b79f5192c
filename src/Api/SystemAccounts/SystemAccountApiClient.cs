using Solo.Butler.Api.Common.Tokens;
using Solo.Butler.Common.WellKnown;
using Solo.Butler.Exceptions;
using Solo.Butler.Extensions;
using System.Net.Http.Json;

namespace Solo.Butler.Api.SystemAccounts;

/// <inheritdoc />
internal sealed class SystemAccountApiClient : IButlerSystemAccountApiClient
{
    private readonly HttpClient _httpClient;


    /// <summary>
    /// Инициализирует новый экземпляр клиента web API системных аккаунтов.
    /// </summary>
    /// <param name="httpClient">
    /// Http клиент, который будет использоваться для запросов.
    /// </param>
    public SystemAccountApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }


    /// <inheritdoc />
    public async Task<ButlerValueResult<RefreshTokenResponse>> RefreshTokenAsync(
        string token, 
        CancellationToken ct = default)
    {
        // The response is disposed when the method returns, so ReadAsResultAsync must finish
        // reading it before then.
        using var response = await this._httpClient.PostAsJsonAsync(Routes.Services.Account.RefreshToken, new RefreshTokenRequest()
        {
            Token = token
        }, ct);

        // Non-success statuses are turned into the result by ReadAsResultAsync; this method has no
        // status check of its own.
        return await response.ReadAsResultAsync<RefreshTokenResponse>(ct);
    }
}
