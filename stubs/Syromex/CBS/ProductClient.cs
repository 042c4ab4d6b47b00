// Stand-in for Syromex.CBS.ProductClient (the product's usage-report and tips client). It keeps
// the product id and version it is started with; it reports nothing and makes no network call.
namespace Syromex.CBS
{
	public static class ProductClient
	{
		private static int productId;
		private static string version;

		public static int ProductId
		{
			get { return productId; }
		}

		/// <summary>
		/// Whether tips from the product service may be shown; the stand-in fetches none.
		/// </summary>
		public static bool EnableShowTips { get; set; }

		public static void Init(int pid, string productVersion, string channel)
		{
			productId = pid;
			version = productVersion;
		}

		/// <summary>
		/// Starts the client; the stand-in only notes it in the trace.
		/// </summary>
		public static void Start()
		{
			System.Diagnostics.Trace.WriteLine(string.Format("Product client started for product {0}, version {1}; nothing is reported.", productId, version));
		}

		/// <summary>
		/// Changes the product id (after the customisation or language names another).
		/// </summary>
		public static void ChangPID(int pid)
		{
			if (pid != 0)
				productId = pid;
		}
	}
}
