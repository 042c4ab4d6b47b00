/*
 * Return codes for data tracking: 0 is success, and failures fall into bands starting at 101, 201
 * and 301.
 */
namespace Syromex.DraveBex.Common.DataTracker
{
	public enum DATA_RET
	{
		DATA_SUCESS = 0,
		DATA_RE_INIT = 101,
		DATA_DIR,
		DATA_LACK_INFO,
		DATA_INVALID_SEG,
		DATA_NEED_INIT,
		DATA_NEED_BASE_INFO,
		DATA_BASE_EXT,
		DATA_THREAD = 201,
		/// <summary>
		/// Members count up from 201, so DATA_EXCEPT is 210.
		/// </summary>
		DATA_MEM,
		DATA_FILE,
		DATA_SERVER_RET,
		DATA_NET,
		DATA_ANA_CNF,
		DATA_NOT_READY,
		DATA_FULL,
		DATA_OFF,
		DATA_EXCEPT,
		DATA_ERR = 301
	}
}
