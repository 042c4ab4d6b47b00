using System.Text;
using Xunit;
using ZALRELIN.Apple.CoreFoundation;

namespace ZALRELIN.Tests
{
	public class CoreFoundationTests
	{
		[Fact]
		public void PlistTextFromCoreFoundationLosesOnlyTheControlCharactersXmlForbids()
		{
			byte[] data = Encoding.UTF8.GetBytes("<string>a\u0001b\tc\nd\re\u001f</string>");
			CFPropertyList.ReplaceInvalidateXmlCharToSpace(data);
			Assert.Equal("<string>a b\tc\nd\re </string>", Encoding.UTF8.GetString(data));
		}
	}
}
