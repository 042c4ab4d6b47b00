using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The program's tests start phone stand-ins on fixed local ports (usbmuxd, adb) that every device scan
// sees, so the test classes run one after another, and the phone stand-ins' collection runs last.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("ZALRELIN.Tests.PhonesLastOrderer", "ZALRELIN.Tests")]

namespace ZALRELIN.Tests
{
	public class PhonesLastOrderer : ITestCollectionOrderer
	{
		public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
		{
			return testCollections.OrderBy(c => c.DisplayName == "usbmuxd" ? 1 : 0).ThenBy(c => c.DisplayName);
		}
	}
}
