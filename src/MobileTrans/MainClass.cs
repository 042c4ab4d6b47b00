/*
 * Starts the app: sets the working directory to the executable's folder, loads bundled frameworks
 * and one dylib from the bundle's Frameworks folder with dlopen, then starts the Cocoa application
 * loop. The libraries are loaded before NSApplication.Init and Main run.
 */
using System;
using System.IO;
using MonoMac.AppKit;
using MonoMac.ObjCRuntime;

using DORLAVIO.Localization;
using BaseConnection;

using System.Runtime;

namespace MobileTrans
{
	class MainClass
	{
		private static bool LoadFramework(string frameworkName)
		{
			DirectoryInfo bundlePath = Directory.GetParent (Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString());
			// For "WAFKit" the path is {bundle}/Frameworks/WAFKit.framework/WAFKit, the binary
			// inside the framework folder.
			String dylibPath = String.Format("{0}/Frameworks/{1}.framework/{2}", bundlePath, frameworkName, frameworkName);
			IntPtr dylibPtr = Dlfcn.dlopen (dylibPath, 0);
			// True only when dlopen returned a non-zero handle.
			return (dylibPtr != IntPtr.Zero);
		}
		
		private static bool LoadDylib(string dylibName)
		{
			DirectoryInfo bundlePath = Directory.GetParent(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).ToString());
			// Unlike frameworks, a plain dylib sits directly in Frameworks, e.g.
			// {bundle}/Frameworks/RegisterManager.dylib.
			String dylibPath = String.Format("{0}/Frameworks/{1}.dylib", bundlePath, dylibName);
			IntPtr dylibPtr = Dlfcn.dlopen (dylibPath, 0);
			return (dylibPtr != IntPtr.Zero);
		}

		static void Main (String[] args)
		{
			// Relative paths used later resolve against the executable's own folder.
			Environment.CurrentDirectory = Path.GetDirectoryName(Syromex.Forms.SimpleApplication.ExecutablePath);
			
			LoadFramework("FoundationEx");
			LoadFramework("Transface");
			LoadFramework ("WAFKit");
			LoadFramework("Transface");
			LoadFramework("RegisterDlg");
			LoadDylib("RegisterManager");
			
			NSApplication.Init ();
			NSApplication.Main(args);
		}
	}
}
