/*
 * Read-only product customization settings: a set of page addresses, the EnabelAD, EnableUpdate,
 * TipsEnable and EnableProductSuit flags, a language, and the CustomizeType and CBSJumpType
 * choices, plus GetString for a named item and OpenUrl for an address.
 */
namespace ZALRELIN.Addins
{
	#region Using Directives
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	#endregion

	#region IAddinProductionCustomize
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("5EC466B5-BEA2-490F-9825-BFCA0BCE7FAF")]
	[ComVisible(true)]
	[Obfuscation(ApplyToMembers = false)]
	public interface IAddinProductionCustomize
	{
		string			GetString(string itemName);
		/// <summary>
		/// This PID is a string, unlike the int PID on IAddinHost.
		/// </summary>
		string			PID { get; }
		string			OrderPage { get; }
		string			InstallJumpPage { get; }
		string			UninstallJumpPage { get; }
		string			RegisterJumpPage { get; }
		string			UpdateJumpPage { get; }
		string			HomePage { get; }
		string			ProductPage { get; }
		string			SupportPage { get; }
		string			ContactPage { get; }
		string			HelpOnlinePage { get; }
		CustomizeType	CustomizeType { get; }
		CBSJumpType		CBSJumpType { get; }
		string			AID { get; }
		bool			EnabelAD { get; }
		bool			EnableUpdate { get; }
		bool			TipsEnable { get; }
		bool			EnableProductSuit { get; }
		string			Language {get;}
		void			OpenUrl(string url, bool hide);
	}
	#endregion
}
