using System;
using System.Collections.Generic;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Phone numbers in the international form the phone's message database keys its handles by
	/// ("+" country calling code, national number), and back. Regions are two-letter country
	/// codes such as "CN" or "US".
	/// </summary>
	public static class TelephoneUtils
	{
		/// <summary>
		/// Region and calling code. Where several regions share a code, the first one listed is
		/// the one a number with that code is taken to belong to.
		/// </summary>
		private static readonly string[,] CallingCodes = new string[,]
		{
			{ "US", "1" }, { "CA", "1" }, { "PR", "1" }, { "DO", "1" }, { "JM", "1" },
			{ "RU", "7" }, { "KZ", "7" },
			{ "EG", "20" }, { "ZA", "27" }, { "GR", "30" }, { "NL", "31" }, { "BE", "32" }, { "FR", "33" },
			{ "ES", "34" }, { "HU", "36" }, { "IT", "39" }, { "VA", "39" }, { "RO", "40" }, { "CH", "41" },
			{ "AT", "43" }, { "GB", "44" }, { "GG", "44" }, { "JE", "44" }, { "IM", "44" }, { "DK", "45" },
			{ "SE", "46" }, { "NO", "47" }, { "PL", "48" }, { "DE", "49" }, { "PE", "51" }, { "MX", "52" },
			{ "CU", "53" }, { "AR", "54" }, { "BR", "55" }, { "CL", "56" }, { "CO", "57" }, { "VE", "58" },
			{ "MY", "60" }, { "AU", "61" }, { "ID", "62" }, { "PH", "63" }, { "NZ", "64" }, { "SG", "65" },
			{ "TH", "66" }, { "JP", "81" }, { "KR", "82" }, { "VN", "84" }, { "CN", "86" }, { "TR", "90" },
			{ "IN", "91" }, { "PK", "92" }, { "AF", "93" }, { "LK", "94" }, { "MM", "95" }, { "IR", "98" },
			{ "MA", "212" }, { "DZ", "213" }, { "TN", "216" }, { "LY", "218" }, { "GM", "220" }, { "SN", "221" },
			{ "MR", "222" }, { "ML", "223" }, { "GN", "224" }, { "CI", "225" }, { "BF", "226" }, { "NE", "227" },
			{ "TG", "228" }, { "BJ", "229" }, { "MU", "230" }, { "LR", "231" }, { "SL", "232" }, { "GH", "233" },
			{ "NG", "234" }, { "TD", "235" }, { "CF", "236" }, { "CM", "237" }, { "CV", "238" }, { "GA", "241" },
			{ "CG", "242" }, { "CD", "243" }, { "AO", "244" }, { "SD", "249" }, { "RW", "250" }, { "ET", "251" },
			{ "SO", "252" }, { "DJ", "253" }, { "KE", "254" }, { "TZ", "255" }, { "UG", "256" }, { "BI", "257" },
			{ "MZ", "258" }, { "ZM", "260" }, { "MG", "261" }, { "RE", "262" }, { "ZW", "263" }, { "NA", "264" },
			{ "MW", "265" }, { "LS", "266" }, { "BW", "267" }, { "SZ", "268" }, { "KM", "269" }, { "ER", "291" },
			{ "AW", "297" }, { "FO", "298" }, { "GL", "299" }, { "GI", "350" }, { "PT", "351" }, { "LU", "352" },
			{ "IE", "353" }, { "IS", "354" }, { "AL", "355" }, { "MT", "356" }, { "CY", "357" }, { "FI", "358" },
			{ "BG", "359" }, { "LT", "370" }, { "LV", "371" }, { "EE", "372" }, { "MD", "373" }, { "AM", "374" },
			{ "BY", "375" }, { "AD", "376" }, { "MC", "377" }, { "SM", "378" }, { "UA", "380" }, { "RS", "381" },
			{ "ME", "382" }, { "XK", "383" }, { "HR", "385" }, { "SI", "386" }, { "BA", "387" }, { "MK", "389" },
			{ "CZ", "420" }, { "SK", "421" }, { "LI", "423" }, { "BZ", "501" }, { "GT", "502" }, { "SV", "503" },
			{ "HN", "504" }, { "NI", "505" }, { "CR", "506" }, { "PA", "507" }, { "HT", "509" }, { "BO", "591" },
			{ "GY", "592" }, { "EC", "593" }, { "PY", "595" }, { "SR", "597" }, { "UY", "598" }, { "BN", "673" },
			{ "PG", "675" }, { "FJ", "679" }, { "HK", "852" }, { "MO", "853" }, { "KH", "855" }, { "LA", "856" },
			{ "BD", "880" }, { "TW", "886" }, { "MV", "960" }, { "LB", "961" }, { "JO", "962" }, { "SY", "963" },
			{ "IQ", "964" }, { "KW", "965" }, { "SA", "966" }, { "YE", "967" }, { "OM", "968" }, { "PS", "970" },
			{ "AE", "971" }, { "IL", "972" }, { "BH", "973" }, { "QA", "974" }, { "BT", "975" }, { "MN", "976" },
			{ "NP", "977" }, { "TJ", "992" }, { "TM", "993" }, { "AZ", "994" }, { "GE", "995" }, { "KG", "996" },
			{ "UZ", "998" }
		};

		/// <summary>
		/// Numbers this short are service numbers that the phone keeps as they are.
		/// </summary>
		private const int MaxServiceNumberLength = 6;

		private static readonly Dictionary<string, string> codeByRegion = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private static readonly Dictionary<string, string> regionByCode = new Dictionary<string, string>(StringComparer.Ordinal);

		static TelephoneUtils()
		{
			for (int i = 0; i < CallingCodes.GetLength(0); i++)
			{
				codeByRegion[CallingCodes[i, 0]] = CallingCodes[i, 1];
				if (!regionByCode.ContainsKey(CallingCodes[i, 1]))
				{
					regionByCode.Add(CallingCodes[i, 1], CallingCodes[i, 0]);
				}
			}
		}

		/// <summary>
		/// Splits a number written in international form ("+8613812345678" or
		/// "008613812345678") into the region its calling code belongs to ("CN") and the national
		/// number ("13812345678"). A number without an international prefix, or with a calling code
		/// not known here, gives false, no region and the number itself as rawNumber.
		/// </summary>
		public static bool ParseNumber(string number, out string regionName, out string rawNumber)
		{
			regionName = null;
			rawNumber = number;
			string digits = InternationalDigits(PhoneNumberUtils.stripSeparators(number));
			if (digits == null)
			{
				return false;
			}
			for (int length = 1; length <= 3 && length < digits.Length; length++)
			{
				string region;
				if (regionByCode.TryGetValue(digits.Substring(0, length), out region))
				{
					regionName = region;
					rawNumber = digits.Substring(length);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The number in international form for the given region: "13812345678" in "CN" gives
		/// "+8613812345678", "030 1234567" in "DE" gives "+49301234567" (the trunk prefix 0 is
		/// dropped; Italy and San Marino keep it), "(555) 123-4567" in "US" gives "+15551234567".
		/// Numbers already international, addresses (with '@' or letters), service numbers of up to
		/// six digits and numbers of an unknown region are given back without separators but
		/// otherwise unchanged.
		/// </summary>
		public static string CombineNumber(string number, string twoLetterRegionName)
		{
			if (string.IsNullOrEmpty(number) || number.IndexOf('@') >= 0)
			{
				return number;
			}
			string stripped = PhoneNumberUtils.stripSeparators(number);
			if (stripped.Length == 0 || !IsDialable(number))
			{
				return number;
			}
			string international = InternationalDigits(stripped);
			if (international != null)
			{
				return "+" + international;
			}
			string code;
			if (string.IsNullOrEmpty(twoLetterRegionName) || !codeByRegion.TryGetValue(twoLetterRegionName, out code)
				|| stripped.Length <= MaxServiceNumberLength || !AllDigits(stripped))
			{
				return stripped;
			}
			string national = stripped;
			if (code == "1")
			{
				if (national.Length == 11 && national[0] == '1')
				{
					national = national.Substring(1);
				}
			}
			else if (code == "7")
			{
				if (national.Length == 11 && national[0] == '8')
				{
					national = national.Substring(1);
				}
			}
			else if (code != "39" && code != "378" && national[0] == '0')
			{
				national = national.Substring(1);
			}
			return "+" + code + national;
		}

		/// <summary>
		/// The digits after "+" or "00", or null when the number is not written internationally.
		/// </summary>
		private static string InternationalDigits(string stripped)
		{
			if (string.IsNullOrEmpty(stripped))
			{
				return null;
			}
			string digits = null;
			if (stripped[0] == '+')
			{
				digits = stripped.Substring(1);
			}
			else if (stripped.StartsWith("00", StringComparison.Ordinal))
			{
				digits = stripped.Substring(2);
			}
			return digits != null && digits.Length > 0 && AllDigits(digits) ? digits : null;
		}

		private static bool AllDigits(string s)
		{
			foreach (char c in s)
			{
				if (c < '0' || c > '9')
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// False for sender names such as "Bank" that have letters in them.
		/// </summary>
		private static bool IsDialable(string number)
		{
			foreach (char c in number)
			{
				if (char.IsLetter(c))
				{
					return false;
				}
			}
			return true;
		}
	}
}
