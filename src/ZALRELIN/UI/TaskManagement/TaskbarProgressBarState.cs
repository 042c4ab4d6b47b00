/*
 * Taskbar progress states, whose power-of-two values match the native taskbar progress flags.
 */
namespace ZALRELIN.UI.TaskManagement
{
	internal enum TaskbarProgressBarState
	{
		NoProgress = 0,
		Indeterminate = 1,
		Normal = 2,
		Error = 4,
		Paused = 8
	}
}
