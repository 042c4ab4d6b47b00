/*
 * Categories a transfer limit can apply to, with None as the zero default.
 */
namespace Syromex.Common.Register
{
	public enum TransferLimitedType
	{
		None,
		Medias,
		Photos,
		Contacts,
		Informations
	}
}
