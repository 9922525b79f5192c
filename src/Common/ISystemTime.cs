/*
 * Abstraction over the clock, exposing the current time as a DateTime.
 */
namespace Solo.Butler.Common;

internal interface ISystemTime
{
	DateTime Now { get; }
}
