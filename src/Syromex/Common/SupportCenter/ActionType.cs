/*
 * Kinds of action a support-center item can take: opening a URL, feedback or suggestion.
 */
namespace Syromex.Common.SupportCenter
{
	public enum ActionType
	{
		OpenUrl,
		FeedBack,
		Suggesstion
	}
}
