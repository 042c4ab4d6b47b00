/*
 * Tells whether a purchase click is a new buy or a renewal.
 */
namespace SyroMex.DraveBexBackpMac
{
	public enum BuyClickedType
	{
		BuyClickedType_Buy,
		BuyClickedType_Renew
	}
}
