/*
 * Callback signature for reporting progress as a current value against a maximum, both 64-bit.
 */
namespace Syromex.Common.Register
{
	public delegate void DownloadProgress(long value, long max);
}
