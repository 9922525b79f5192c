using Solo.Butler.Common.WellKnown;

namespace Solo.Butler.Common.Keys;

/// <inheritdoc />
internal sealed class FakePublicKeyProvider : IButlerPublicKeyProvider
{
	/// <inheritdoc />
	public Task<string> GetAsync(CancellationToken ct = default) => Task.FromResult(Fakes.PublicKey);
}
