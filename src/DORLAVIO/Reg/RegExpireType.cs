/*
 * Lists the two kinds of registration expiry: one by time, one by count.
 */
namespace DORLAVIO.Reg
{
	public enum RegExpireType
	{
		Time,
		Count
	}
}
