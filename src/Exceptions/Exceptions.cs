/*
 * Holds an HTTP status with a message, and the JSON body sent on failure.
 */
using System.Net;
using Microsoft.AspNetCore.Http;

namespace Solo.Butler.Exceptions;

public readonly record struct Error(HttpStatusCode StatusCode, string Message);

public sealed class FailureResponse
{
    public required string Message { get; set; }
}
