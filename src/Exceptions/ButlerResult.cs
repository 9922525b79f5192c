using System.Linq;
using System.Net;

namespace Solo.Butler.Exceptions
{
    /// <summary>
    /// Represents the result of an operation with an error.
    /// Supports aggregation of multiple results into a single result.
    /// </summary>
    public sealed class ButlerResult : ButlerResultBase
    {
        private ButlerResult(bool succeeded, HttpStatusCode statusCode = default, Error? error = null) : base(succeeded, statusCode, error)
        {
        }

        internal ButlerValueResult<T> ToValueResult<T>(T value)
        {
            return Succeeded
                ? ButlerValueResult<T>.Success(value, StatusCode)
                : ButlerValueResult<T>.Failure(Error!.Value);
        }

        internal static ButlerResult Success(HttpStatusCode statusCode = HttpStatusCode.NoContent) => new(true, statusCode);

        internal static ButlerResult Failure(Error error) => new(false, error.StatusCode, error);
        
        /// <summary>
        /// Returns the first failed result, or the first result if all succeeded; an empty array
        /// throws.
        /// </summary>
        public static ButlerResultBase FirstFailedOrSuccess(params ButlerResultBase[] results) =>
            results.FirstOrDefault(x => x.Failed) ?? results.First();
        
        internal static bool AnyFailed(params ButlerResultBase[] results) => results.Any(x => x.Failed);
    }
    
    public abstract class ButlerResultBase
    {
        public Error? Error { get; }

        public HttpStatusCode StatusCode { get; }
        
        public bool Succeeded { get; }

        public bool Failed => !Succeeded;

        internal ButlerResultBase(bool succeeded, HttpStatusCode statusCode = default, Error? error = null)
        {
            Succeeded = succeeded;
            Error = error;
            // With an error, its status code wins over the one passed in, so the status always
            // matches the error.
            StatusCode = error is null ? statusCode : error.Value.StatusCode;
        }
    }
    
    /// <summary>
    /// Represents the result of an operation with a value and error.
    /// </summary>
    /// <typeparam name="T">Type of value.</typeparam>
    public sealed class ButlerValueResult<T> : ButlerResultBase
    {
        public T Value { get; }

        private ButlerValueResult(T value, bool succeeded, HttpStatusCode statusCode = default, Error? error = null) : base(succeeded, statusCode, error)
        {
            Value = value;
        }

        internal static ButlerValueResult<T> Success(T value, HttpStatusCode statusCode = HttpStatusCode.OK) => new(value, true, statusCode);

        /// <summary>
        /// A failure carries default(T) as its value, so Value must not be read without checking
        /// Succeeded.
        /// </summary>
        internal static ButlerValueResult<T> Failure(Error error) => new(default(T)!, false, error.StatusCode, error);

        /// <summary>
        /// Builds a success result that contains a value.
        /// </summary>
        /// <param name="value">The value provided by this operation.</param>
        public static implicit operator ButlerValueResult<T>(T value) => new ButlerValueResult<T>(value, true, HttpStatusCode.OK);

        /// <summary>
        /// Gets the value of the result.
        /// </summary>
        /// <returns>The value.</returns>
        public static implicit operator T(ButlerValueResult<T> value) => value.Value;
    }
}
