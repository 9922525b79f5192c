using Solo.Butler.Api.Services.Responses;
using Solo.Butler.Common.WellKnown;
using Solo.Butler.Exceptions;
using Solo.Butler.Extensions;

namespace Solo.Butler.Api.Services;

/// <inheritdoc />
internal sealed class ServicesApiClient : IButlerServicesApiClient
{
    private readonly HttpClient _httpClient;


    /// <summary>
    /// Инициализирует новый экземпляр клиента web API сервисов.
    /// </summary>
    /// <param name="httpClient">
    /// Http клиент, который будет использоваться для запросов.
    /// </param>
    public ServicesApiClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }


    /// <inheritdoc />
    public async Task<ButlerValueResult<PublicKeyResponse>> GetPublicKeyAsync(CancellationToken ct = default)
    {
        using var response = await _httpClient.GetAsync(Routes.Services.PublicKey, ct);
        // This throws HttpRequestException on any non-success status, so unlike the other clients
        // a failure never comes back as a failed result.
        response.EnsureSuccessStatusCode();

        // Only a success response gets this far, so the result built here always holds a 2xx
        // status.
        return await response.ReadAsResultAsync<PublicKeyResponse>(ct);
    }
}
