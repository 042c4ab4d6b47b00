/*
 * States of one transfer detail step, from waiting through conversion and upload to failure,
 * cancellation or finish.
 */
namespace ZALRELIN.UI.Transfer
{
	public enum DetialStepStates
	{
		Normal,
		Waiting,
		Loading,
		Loaded,
		Start,
		Downloading,
		Converting,
		Uploading,
		Failed,
		Cancelled,
		Finish
	}
}
