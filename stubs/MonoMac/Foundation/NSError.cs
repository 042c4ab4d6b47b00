// Stand-in for MonoMac.Foundation.NSError: the domain, code and description of a failure.
namespace MonoMac.Foundation
{
	public class NSError : NSObject
	{
		internal NSError(string domain, int code, string description)
		{
			Domain = domain;
			Code = code;
			LocalizedDescription = description;
		}

		public string Domain { get; private set; }

		public int Code { get; private set; }

		public string LocalizedDescription { get; private set; }

		public override string ToString()
		{
			return LocalizedDescription;
		}
	}
}
