// Stand-in for Syromex.Forms.SimpleApplication: the running program's identity and a plain run
// loop for windowless programs (the converter server).
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace Syromex.Forms
{
	public static class SimpleApplication
	{
		private static readonly ManualResetEvent exitEvent = new ManualResetEvent(false);

		private static Assembly ProgramAssembly
		{
			get { return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly(); }
		}

		/// <summary>
		/// The full path of the running program.
		/// </summary>
		public static string ExecutablePath
		{
			get
			{
				Assembly entry = Assembly.GetEntryAssembly();
				if (entry != null && !string.IsNullOrEmpty(entry.Location))
					return entry.Location;
				return Process.GetCurrentProcess().MainModule.FileName;
			}
		}

		public static string ProductName
		{
			get
			{
				AssemblyProductAttribute attribute = (AssemblyProductAttribute)Attribute.GetCustomAttribute(ProgramAssembly, typeof(AssemblyProductAttribute));
				if (attribute != null && !string.IsNullOrEmpty(attribute.Product))
					return attribute.Product;
				return ProgramAssembly.GetName().Name;
			}
		}

		public static string ProductTitle
		{
			get
			{
				AssemblyTitleAttribute attribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(ProgramAssembly, typeof(AssemblyTitleAttribute));
				if (attribute != null && !string.IsNullOrEmpty(attribute.Title))
					return attribute.Title;
				return ProductName;
			}
		}

		public static string CompanyName
		{
			get
			{
				AssemblyCompanyAttribute attribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(ProgramAssembly, typeof(AssemblyCompanyAttribute));
				if (attribute != null && !string.IsNullOrEmpty(attribute.Company))
					return attribute.Company;
				return ProductName;
			}
		}

		public static string ProductVersion
		{
			get { return ProgramAssembly.GetName().Version.ToString(); }
		}

		/// <summary>
		/// Blocks the calling thread until Exit is called.
		/// </summary>
		public static void Run()
		{
			exitEvent.WaitOne();
		}

		public static void Exit()
		{
			exitEvent.Set();
		}
	}
}
