/*
 * Wraps TransUtils percent encoding and decoding behind IURLCoder; both methods return null, not
 * an empty string, for null or empty input.
 */
using System;
using ZALRELIN.Common;
using MobileTrans.UI;

namespace MobileTrans
{
	public class OCURLCoder:IURLCoder
	{
		public OCURLCoder ()
		{

		}

		#region IURLCoder implementation

		public string RemovingPercentEncoding (string txt)
		{
			if (!String.IsNullOrEmpty (txt)) {
				return TransUtils.RemovingPercentEncoding (txt);
			}
			
			return null;
		}

		public string AddingPercentEncoding (string txt)
		{
			
			if (!String.IsNullOrEmpty (txt)) {
				return TransUtils.AddingPercentEncoding (txt);
			}
			return null;
		}

		#endregion
	}
}
