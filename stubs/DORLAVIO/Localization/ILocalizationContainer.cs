// Stand-in for DORLAVIO.Localization.ILocalizationContainer: a window or control whose texts are
// (re)loaded in the active language.
namespace DORLAVIO.Localization
{
	public interface ILocalizationContainer
	{
		/// <summary>
		/// Loads the container's texts (and those of the containers in it) in the active language.
		/// </summary>
		void ApplyLanguage();
	}
}
