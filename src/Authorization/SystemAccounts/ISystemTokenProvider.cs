/*
 * Contract for obtaining a bearer token for the configured service account.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Solo.Butler.Authorization.SystemAccounts;

public interface ISystemTokenProvider
{
    Task<string> GetAsync(CancellationToken ct = default);
}
