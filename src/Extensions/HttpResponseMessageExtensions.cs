/*
 * Turns HTTP responses into ButlerResult or ButlerValueResult values. A success status carries the
 * status code, and for the generic form also the deserialized body. Any other status goes through
 * ToErrorModelAsync, which builds an Error from the body's message, or from the parser's message
 * when the body is not valid JSON for FailureResponse.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Solo.Butler.Converters;
using Solo.Butler.Exceptions;

namespace Solo.Butler.Extensions;

internal static class HttpResponseMessageExtensions
{
    public static async Task<ButlerResult> ReadAsResultAsync(this HttpResponseMessage response, 
        CancellationToken ct = default)
    {
        if (response.IsSuccessStatusCode)
            return ButlerResult.Success(response.StatusCode);

        return ButlerResult.Failure(await ToErrorModelAsync(response, ct));
    }

    public static async Task<ButlerValueResult<T>> ReadAsResultAsync<T>(this HttpResponseMessage response,
        CancellationToken ct = default)
    {
        if (response.IsSuccessStatusCode)
        {
            // Deserialized with GetOptions, which adds a Guid converter and enums written as names
            // on top of web defaults (camelCase, case-insensitive property names).
            var value = await response.Content
                .ReadFromJsonAsync<T>(GetOptions(), ct);
            return ButlerValueResult<T>.Success(value, response.StatusCode);
        }
        
        return ButlerValueResult<T>.Failure(await ToErrorModelAsync(response, ct));
    }

    private static async Task<Error> ToErrorModelAsync(HttpResponseMessage response, CancellationToken ct)
    {
        // Only JsonException is caught; other failures while reading propagate to the caller.
        try
        {
            var content = await response.Content.ReadFromJsonAsync<FailureResponse>(ct);
            return new Error(response.StatusCode, content!.Message);
        }
        catch (JsonException exception)
        {
            return new Error(response.StatusCode, exception.Message);
        }
    }

    private static JsonSerializerOptions GetOptions()
    {
        var options = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        options.Converters.Add(new GuidConverter());
        options.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());
        
        return options;
    }
}
