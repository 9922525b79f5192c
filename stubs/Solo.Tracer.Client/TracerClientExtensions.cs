// Stand-in for the maker's tracing client (Solo.Tracer.Client), which no registry serves:
// only the members the library calls. It logs each outgoing call and passes it on.
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Solo.Tracer.Client;

/// <summary>
/// Registers the tracing services and the handler that traces outgoing HTTP calls.
/// </summary>
public static class TracerClientExtensions
{
    /// <summary>
    /// Registers the services the tracing handler needs.
    /// </summary>
    public static IServiceCollection AddSoloTracerClientServices(this IServiceCollection services)
    {
        services.AddLogging();
        services.AddTransient<TracerHttpHandler>();
        return services;
    }

    /// <summary>
    /// Adds the tracing handler to the client's pipeline.
    /// </summary>
    public static IHttpClientBuilder AddSoloTracerHttpHandler(this IHttpClientBuilder builder)
        => builder.AddHttpMessageHandler<TracerHttpHandler>();
}

/// <summary>
/// Logs the method, address, status and elapsed time of each outgoing call.
/// </summary>
public sealed class TracerHttpHandler(ILogger<TracerHttpHandler> logger) : DelegatingHandler
{
    /// <inheritdoc />
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var watch = Stopwatch.StartNew();
        var response = await base.SendAsync(request, cancellationToken);
        logger.LogInformation("{Method} {Uri} -> {Status} in {Elapsed} ms",
            request.Method, request.RequestUri, (int)response.StatusCode, watch.ElapsedMilliseconds);
        return response;
    }
}
