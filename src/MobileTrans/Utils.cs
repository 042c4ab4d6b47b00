/*
 * Static helpers for file-name checks, count-range labels and lowercasing.
 */
using System;
using System.Text;
using MonoMac.Foundation;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Apple;
using ZALRELIN.Utilities.Language;
using ZALRELIN.Model;
using ZALRELIN.Configuration.MT;
using MonoMac.AppKit;
using MobileTrans.UI;

namespace MobileTrans
{
	public static class Utils
	{
		public static bool CheckFileNameHasRisk(string fileName)
		{
			// Round-trips the name through the default encoding. Characters it can't represent
			// come back as '?', so any '?' flags a risk, including one already in the name.
			string str = System.Text.Encoding.Default.GetString(
	System.Text.Encoding.Convert(
		System.Text.Encoding.Unicode
		, System.Text.Encoding.Default
		, System.Text.Encoding.Unicode.GetBytes(fileName)));

			if(str.IndexOf('?') >= 0)
			{
				return true;	
			}
			else
			{
				return false;	
			}
		}

		/// <summary>
		/// Maps a count to a bucket label; region must be nonzero. For example, 0 gives 0, 5 with
		/// region 10 gives 1-9, 3 with region 5 gives 1-5, and 25 with region 10 gives 20-29.
		/// </summary>
		public static string FormatNumbersRegion (long count,long region)
		{
			string strRes = string.Empty;
			long result = count / region;
			
			if(result == 0)
			{
				if(count == 0)
				{
					strRes = "0";	
				}
				else
				{
					if(region < 10)
					{
						strRes = "1-" + region.ToString();	
					}else
					{
						strRes = "1-" + (region - 1).ToString();							
					}		
				}
			}
			else
			{
				long prev = result * region;
				strRes = prev.ToString() + "-" + ((result + 1) * region - 1).ToString();
			}
			return strRes;
		}
		
		public static string ProcessCBSData(string data)
		{
			// Lowercases using the current culture; a null argument throws.
			return data.ToLower();
		}
	}
}
