/*
 * Real clock that returns local DateTime.Now on every read of Now.
 */
namespace Solo.Butler.Common;

internal class SystemTime : Time.ISystemTime
{
	public DateTime Now => DateTime.Now;
}
