/*
 * Lists the kinds of product form that IAddinProductionFormsRelay.ShowDialog can be asked to show.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System.Reflection;
	#endregion

	#region AddinProductionFormsType
	[Obfuscation( ApplyToMembers = true )]
	public enum AddinProductionFormsType
	{
		AboutForm,
		SettingsForm,
		UpdateForm,
		FeedBackForm,
		TrialForm
	}
	#endregion
}
