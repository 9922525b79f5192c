using Solo.Butler.Api.Services.Responses;
using Solo.Butler.Common.WellKnown;
using Solo.Butler.Exceptions;


namespace Solo.Butler.Api.Services;

/// <inheritdoc/>
internal sealed class FakeServicesApiClient : IButlerServicesApiClient
{
    
    /// <inheritdoc/>
    public Task<ButlerValueResult<PublicKeyResponse>> GetPublicKeyAsync(CancellationToken ct = default)
        => Task.FromResult(ButlerValueResult<PublicKeyResponse>.Success(new PublicKeyResponse() { Key = Fakes.PublicKey }, System.Net.HttpStatusCode.OK));
}
