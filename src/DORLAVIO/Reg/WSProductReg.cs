/*
 * Tracks either a trial period in days or a number of uses, plus a registration serial, for one
 * application. All of this state lives in static fields and is stored as one binary "Data" value
 * under a CLSID Info registry key named by a caller-supplied GUID. Init stores the key numbers and
 * GUID, then LoadRegistryValues reads the stored RegInfo struct back into the fields, or restarts
 * the trial when nothing usable is stored. Queries such as Expired, DaysLeft and Registered
 * compute their answers from those fields and may write updated state back through
 * SaveRegistryValues. The nested RSAKeyCodec checks a 32-digit hex serial against the email and
 * product. Because everything is static and shared, Init must run before any other member.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Globalization;

namespace DORLAVIO.Reg {
	/// <summary>
	/// Summary description for WSProductReg.
	/// </summary>
	public static class WSProductReg {
		#region Private data
		/// <summary>
		/// Selects the countdown: Time counts calendar days up to expireTime, Count counts
		/// remaining uses held in lastCountDown.
		/// </summary>
		private static RegExpireType expireType = RegExpireType.Time;
		/// <summary>
		/// In Time mode, the day the trial ends; it is stored through DateTime.ToBinary.
		/// </summary>
		private static DateTime expireTime = DateTime.Today;
		/// <summary>
		/// Trial length in days or uses that SetUnregistered restarts from; Init overwrites the
		/// default of 30.
		/// </summary>
		private static int expireCount = 30;
		private static uint keyn;            // N of the RSA Key Pair
		private static uint keyd;            // D of the RSA Key Pair 
		/// <summary>
		/// Must pass ValidateGUID, or loading and saving return without doing anything.
		/// </summary>
		private static string progGuid;     // Registry location
		/// <summary>
		/// Serial last loaded or accepted; it is emptied whenever VerifySN rejects it.
		/// </summary>
		private static string regCode;
		/// <summary>
		/// When false, GetDaysLeft reports -1 for an unregistered, untampered Time trial instead of
		/// counting down.
		/// </summary>
		private static bool timebomb = true;
		private static bool checkTamper = true;
		/// <summary>
		/// When true, the HKEY_CLASSES_ROOT CLSID path is tried before the per-user
		/// Software\Classes path.
		/// </summary>
		private static bool compatibleRegStore=false;
		/// <summary>
		/// Time mode: days left as of the last save, used to spot a clock moved backwards. Count
		/// mode: uses left.
		/// </summary>
		private static int lastCountDown = 0;
		private static string email;
		private static string product;
		/// <summary>
		/// DoRegistration rejects emails longer than maxChars; with minChars at -1 the lower bound
		/// rejects nothing.
		/// </summary>
		private const int maxChars = 50;
		private const int minChars = -1;
		/// <summary>
		/// A brace, 36 characters of 8-4-4-4-12 hex with dashes, and a closing brace.
		/// </summary>
		private const int GUIDLENGTH = 38;
		#endregion
		#region Public properties and methods
		/// <summary>
		/// Marshalled byte for byte into and out of the registry Data value. The strings are
		/// fixed-size inline buffers, so changing any field, size or order changes the byte layout
		/// that LoadRegistryValues expects.
		/// </summary>
		private struct RegInfo {
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public String License;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public String Organization;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public String RegCode;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public String Email;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public String Product;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
			public String StrExp2;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
			public String RegVersion;
			public int LastCountDown;
			public int LicenseType;
			public int IntExp3;
			public int IntExp4;
			public int IntExp5;
			public long ExpireTime;
			public long TimeExp5;
		} //struct RegInfo

		public static DateTime ExpireTime { 
			get { return expireTime; } 
		}
		public static RegExpireType ExpireType { 
			get { return expireType; } 
		}
		// Check if register expired
		public static bool Expired {
			// Reading this calls GetDaysLeft, which can rewrite the registry.
			get { return GetExpired(); }
		}
		// Check if registered	
		public static bool Registered {
			// Runs VerifySN on every read and clears regCode when the check fails.
			get { return  GetRegistered(); }
		}
		public static int DaysLeft {
			// -1 means no time limit applies, either because the product is registered or because
			// timebomb is off.
			get { return GetDaysLeft(); }
		}
		public static int TimesLeft {
			get { return GetTimesLeft(); }
		}
		public static bool Timebomb {
			get { return timebomb; }
			set { timebomb = value; }
		}
		public static bool CheckTamper {
			get { return checkTamper; }
			set { checkTamper = value; }
		}
		public static string Email {
			get { return email; }
		}
		public static string Product {
			get { return product; }
		}
		public static string RegCode {
			get { return regCode; }
		}
		/// <summary>
		/// The configured trial length, not the days remaining.
		/// </summary>
		public static int Days{
			get { return expireCount; }
		}

		public static bool CompatibleRegStore{
			set{compatibleRegStore = value;}
			get{ return compatibleRegStore; }
		}

		// Clear Registration Information
		private static void ClearLicenseInfo() {
			// Only the serial is cleared; email, product and the countdown keep their values.
			regCode = string.Empty;
		}
		// Check to see if clock is tampered
		private static bool CheckClockTampered() {
			// checktamper ensures that it will be always false (if applicable)
			if(checkTamper && (expireTime.Subtract(DateTime.Today).Days > lastCountDown))
				return true;
			// Not tampered when checking is off, or when expireTime is no further away than the
			// last saved count.
			return false;
		}
		
		/// <summary>
		/// In Time mode, a clock moved back yields 0; for example, a saved count of 5 with
		/// expireTime now 8 days away gives 0. An unregistered trial with timebomb on gives the
		/// days until expireTime, floored at 0, and any other case gives -1. Count mode hands off
		/// to GetTimesLeft, which reads lastCountDown without calling back here.
		/// </summary>
		private static int GetDaysLeft() {
			int daysLeft = 0;
			if(expireType == RegExpireType.Time) {
				bool wasTampered = CheckClockTampered();
				if( wasTampered )	{
					TimeSpan t = expireTime.Subtract(DateTime.Today);
					if (t.Days > lastCountDown) {
						daysLeft = 0;
					}
					else {
						daysLeft = Math.Min(t.Days, lastCountDown);
						if(daysLeft < 0)
							daysLeft = 0;
					}
				}
				else if(!Registered && timebomb) {
					daysLeft = expireTime.Subtract(DateTime.Today).Days;
					if(daysLeft < 0)
						daysLeft = 0;
				}
				else
					daysLeft = -1;

				// Re-anchors expireTime to today plus the new count and saves it, so the next
				// check compares against fresh values. For example, a saved count of 10 and 7 days
				// left now stores 7 with expireTime at today plus 7.
				if( daysLeft != -1 && (wasTampered || daysLeft != lastCountDown) ) {
					lastCountDown = daysLeft;
					expireTime = DateTime.Today.AddDays(lastCountDown);
					SaveRegistryValues();
				}
  			}
			else {

				daysLeft = GetTimesLeft();
			}
			
			return daysLeft;
		}
		private static int GetTimesLeft() {
			int timesLeft = 0;
			
			if(expireType == RegExpireType.Time) {
				timesLeft = GetDaysLeft();
			}
			else {
				timesLeft = lastCountDown;
			}
			
			return timesLeft;
		}
		/// <summary>
		/// Expired when the remaining days or uses computed above are zero or below.
		/// </summary>
		private static bool GetExpired() {
			if(expireType == RegExpireType.Time) {
				return(GetDaysLeft() <= 0);
			}
			return (GetTimesLeft() <= 0);
		}
		// Check register key
		private static bool GetRegistered() {
			// Verifies using the stored key numbers, email and product, with an empty version. A
			// failure clears regCode, so later calls return false without verifying again.
			if(!string.IsNullOrEmpty(regCode)) {
				bool isRegistered = RSAKeyCodec.VerifySN(keyn, keyd, regCode, email, product, string.Empty);
				if(!isRegistered) {
						ClearLicenseInfo();
				}
				return  isRegistered;
			}
			return false;
		}
		// Set to unregistered
		private static void SetUnregistered() {
			// Restarts the trial. Count mode parks expireTime one day past the count, Time mode
			// with timebomb sets today plus expireCount (for example, 30 gives a date 30 days
			// ahead), and otherwise uses tick 0. The count is then reset and persisted.
			ClearLicenseInfo();
			if(expireType == RegExpireType.Count) {
				expireTime = DateTime.Today.AddDays(expireCount + 1);
			}
			else if(timebomb) {
				expireTime = DateTime.Today.AddDays(expireCount);
			}
			else {
				expireTime = new DateTime(0);
			}
			lastCountDown = expireCount;
			SaveRegistryValues();
		}
		// Load registry
		private static void LoadRegistryValues() {
			// An invalid GUID leaves the field defaults untouched.
			if(!ValidateGUID(progGuid))
				return;
			string subKeyStr;
			RegistryKey subKey = null;

			if(compatibleRegStore){
				subKeyStr = string.Format("CLSID\\{0}\\Info" , progGuid);
				subKey = Registry.ClassesRoot.OpenSubKey(subKeyStr,false);
			}

			// Falls back to the per-user key when the compatible store is off or its key is
			// absent.
			if(subKey == null){
				subKeyStr = string.Format("Software\\Classes\\CLSID\\{0}\\Info" , progGuid);
				subKey = Registry.CurrentUser.OpenSubKey(subKeyStr,false);
			}

			if(subKey != null) {
				using(subKey) {
					byte[] valArr = subKey.GetValue("Data") as byte[];
					// A missing value, or one that is not binary, restarts the trial.
					if(valArr != null) {
						RegInfo rinfo = new RegInfo();
						try {
							// Copies exactly SizeOf(RegInfo) bytes; a shorter stored value throws
							// inside Marshal.Copy and lands in the catch.
							int regInfoSize = Marshal.SizeOf(rinfo);
							IntPtr pPar1 = Marshal.AllocHGlobal(regInfoSize);
							Marshal.Copy(valArr,0,pPar1,regInfoSize);
							rinfo = (RegInfo)Marshal.PtrToStructure(pPar1,typeof(RegInfo));
							Marshal.FreeHGlobal(pPar1);
						}
						catch(Exception ex) {						
							MessageBox.Show(ex.Message);
							SetUnregistered();
						}
						regCode   = rinfo.RegCode;
						email = rinfo.Email;
						product = rinfo.Product;
						// ExpireTime was written with ToBinary, so FromBinary restores the same
						// DateTime.
						expireTime = DateTime.FromBinary(rinfo.ExpireTime);
						lastCountDown = rinfo.LastCountDown;
						// Data saved under the other expire type is discarded and the trial
						// restarts.
						if((int)expireType != rinfo.LicenseType) {
							// The read-only handle is closed before SetUnregistered opens the key
							// again for writing.
							subKey.Close();
							SetUnregistered();
							return;
						}
					}
					else {
						SetUnregistered();
					}
				}
			}
			else {
				SetUnregistered();
			}
		}
		//Save registry
		private static void SaveRegistryValues() {
			if(!ValidateGUID(progGuid))
				return;
			string subKeyStr;
			RegistryKey subKey = null;

			//Try to write to Hkcr firstly when the compatible store is used

			if(compatibleRegStore) {
				// Opens the HKEY_CLASSES_ROOT key for writing or creates it; any exception, such
				// as denied access, drops through to the per-user key.
				subKeyStr = string.Format("CLSID\\{0}\\Info" , progGuid);
				try{
					subKey = Registry.ClassesRoot.OpenSubKey(subKeyStr,true);
					if(subKey == null) {
                        subKey = Registry.ClassesRoot.CreateSubKey(subKeyStr);
					}
				}
				catch(Exception){
					subKey = null;
				}
			}

			//If Write to Hkcr failed or is not used, write to Hkcu

			if(subKey == null) {
				// Creating the per-user key also covers the first save, when no key exists yet.
				subKeyStr = string.Format("Software\\Classes\\CLSID\\{0}\\Info" , progGuid);
				subKey = Registry.CurrentUser.OpenSubKey(subKeyStr,true);
				//If virtualization on, registery file will be writen to the virtual dir, So it works.
				if(subKey == null) {
					subKey = Registry.CurrentUser.CreateSubKey(subKeyStr);
				}
			}
			// Assuming having permission in either HKCR or HKCU, now write the values to the registry.
			if(subKey != null) {
				using(subKey) {
					RegInfo rinfo = new RegInfo();

					rinfo.LicenseType = (int)expireType;
					rinfo.RegCode     = regCode;
					rinfo.Email = email;
					rinfo.Product = product;
					
					// A registered state stores zero for expiry and count; an unregistered one
					// keeps the date and the remaining count.
					if(!Registered) {
						rinfo.ExpireTime  = expireTime.ToBinary();
						if(expireType == RegExpireType.Time)  {
							// Without tampering, the count is recomputed from expireTime; after
							// tampering, the already reduced lastCountDown is kept.
							if(!CheckClockTampered())
								rinfo.LastCountDown = expireTime.Subtract(DateTime.Today).Days;
							else
								rinfo.LastCountDown = lastCountDown;
						}
						else  {
							rinfo.LastCountDown = lastCountDown;
						}
					}
					else {
						rinfo.ExpireTime  = 0;
						rinfo.LastCountDown = 0;
					}
					
					try {
						// The struct is laid out in unmanaged memory and copied into a byte array.
						// Errors are swallowed, so a failed write leaves the previous data in
						// place.
						int regInfoSize = Marshal.SizeOf(rinfo);
						IntPtr pPar1 = Marshal.AllocHGlobal(regInfoSize);
						Marshal.StructureToPtr(rinfo,pPar1,false);
						byte[] valArr = new byte[regInfoSize];
						Marshal.Copy(pPar1,valArr,0,regInfoSize);
						Marshal.FreeHGlobal(pPar1);

						subKey.SetValue("Data",valArr, RegistryValueKind.Binary);
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Accepts digits, A to F, a to f, and also the letters P through Y.
		/// </summary>
		static bool IsHex(char alphaNumChar) {
			if( (alphaNumChar >= '0' && alphaNumChar <= '9') ||
				(alphaNumChar >= 'A' && alphaNumChar <= 'F') ||
				(alphaNumChar >= 'P' && alphaNumChar <= 'Y') ||
				(alphaNumChar >= 'a' && alphaNumChar <= 'f'))
				return true;
			
			return false;
		}
		// validate GUID
		static bool ValidateGUID(string guid) {
			// Position 0 must be '{', positions 9, 14, 19 and 24 must be '-', position 37 must be
			// '}', and every other position must satisfy IsHex.
			if(string.IsNullOrEmpty(guid) || guid.Length != GUIDLENGTH)
				return false;
			int pos = 0;
			foreach(char c in guid) {
				switch(pos) {
					case 0: 
						if(c != '{')
							return false;
						break;
					case 9: case 14: case 19: case 24: 
						if(c != '-')
							return false;
						break;
					case 37: 
						if(c != '}')
							return false;
						break;
					default:
						if(!IsHex(c))
							return false;
						break;
				}
				pos++;
			}
			return true;
		}

		/// <summary>
		/// 32-bit modular exponentiation over 3-byte blocks; this class only reaches the rest of
		/// the file through VerifySN.
		/// </summary>
		static class RSAKeyCodec {

			// get a random prime number, result >4096 && <61000
			static uint RANDKEY(uint a)
			{
				// Values outside the open range 4096 to 61000 map to 4096 plus a mod 55904, which
				// lands between 4096 and 59999.
				if (a > 4096 && a < 61000)
					return a;
				return 4096 + (a % 55904);
			}

			// get a prime number, >= a, result <61039
			static uint getPrime(uint a)
			{
				// Starts at a, or a+1 if a is even, and steps through odd candidates. A candidate
				// is rejected if any PrimeTable entry divides it; otherwise the odd divisors from
				// 101 up to a tenth of the candidate are tried, and the first candidate with no
				// divisor is returned.
				uint i, select = 9;
				uint j;
				if (a % 2 == 0)
					a++;
				select = a;
				while(true)
				{
					
					for(i=0; i < 24; i++)
					{
						if (select % PrimeTable[i] == 0)
							break;
					}
					if (i >= 24)
					{
						for(j=101; j <= (select/10); j+= 2)
						{
							if (select % j == 0)
								break;
						}
						if (j > select /10)
							return select;
					}
					select += 2;
				}
			}
			// translate hex string to an array of byte
			private static string HexStrToBinary(string pText) {
				// Odd lengths and non-hex pairs give an empty string; each pair becomes one char
				// from 0 to 255, so "4A" becomes char 74.
				if( string.IsNullOrEmpty(pText) || (pText.Length & 1) != 0)
					return string.Empty;
				int i=0;
				int len = pText.Length;
				len /= 2;
				StringBuilder p = new StringBuilder(len );
				p.Length = len;
				for( ; i < len; i++) {
					int value;
					if(!Int32.TryParse(pText.Substring(i * 2, 2),NumberStyles.HexNumber, null, out value))
						return string.Empty;
					p[i] = (char)value;
				}
				return p.ToString();
			}

			// generate a set of code for email
			private static string GenerateCode(string  pEmail, uint nKey, uint nKey2) {
				if(string.IsNullOrEmpty(pEmail))
					return string.Empty;

				// Sums c*i*(i+1)+c+i over the characters, with uint wraparound.
				uint key = 0;
				int i;
				int emailLen = pEmail.Length;

				for(i=0; i < emailLen; i++) {
					key += ((uint)pEmail[i] * (uint)i * (uint)(i + 1) +
						(uint)pEmail[i] + (uint)i);
				}
				StringBuilder pCode = new StringBuilder();
				pCode.Length = 12;
				
				for(i=0; i < 11; i++) {
					// The index mixes nKey*nKey2 with the sum, so one email yields different codes
					// for different key pairs. EncodeProductKey passes zeros, so there it depends
					// on the sum alone.
					int j = (int)((uint)((10 - i + 1) * nKey * nKey2 + (int)key) % (uint)emailLen);
					// Each of the 11 output chars is three email chars plus i and the sum, cut to
					// one byte. Char 11 is always zero, so the result is 12 chars long.
					pCode[i] = (char)(byte)((uint)(pEmail[j] + pEmail[i % emailLen] +
							pEmail[(int)(i * (long)key % emailLen)]) + i + key);
				}
				pCode[11] = (char)0;
				return pCode.ToString();
			}

			/// <summary>
			/// XORs the first 16 chars of data with a repeating 12-char code built from the
			/// upper-cased product and version. XOR undoes itself, so the same call both encodes
			/// and decodes. data needs at least 16 chars; VerifySN supplies exactly 16.
			/// </summary>
			static string EncodeProductKey(string data, string pProduct, string pVersion) {
				StringBuilder productStr = new StringBuilder();
				productStr.Append(pProduct.ToUpper(CultureInfo.InvariantCulture));
				productStr.Append(pVersion.ToUpper(CultureInfo.InvariantCulture));
				if (productStr.Length > 0) {
					string encodeInfo = GenerateCode(productStr.ToString(),0,0);
					StringBuilder sb = new StringBuilder(16);
					sb.Length = 16;
					for (int i=0; i < 16; i++) {
						sb[i] = (char)(data[i] ^ encodeInfo[i % 12]);
					}
					return sb.ToString();
				}
				// With an empty product and version, data is returned unchanged.
				return data;
			} // EncodeProductKey

			// generate a random email
			static string random_mail() {
				string pTemp = "abcdefghijklmnopqrstuvwxyz";
				Random rnd = new Random();
				// Produces 10 to 19 random lowercase letters followed by a fixed domain.
				int len = rnd.Next() % 10 + 10;
				StringBuilder mail = new StringBuilder(len);
				mail.Length = len;
				for (int i = 0; i < len; i++) {
					mail[i] = pTemp[rnd.Next() % 26];
				}
				mail.Append("@mail.example");
				return mail.ToString();
			}

			// translate byte array to hex string
			static string BinaryToHexStr(string data) {
				if (string.IsNullOrEmpty(data))
					return string.Empty;
				StringBuilder p = new StringBuilder();
				p.Length = data.Length * 2;
				foreach(char c in data) {
					// Each char's low byte is written in uppercase hex with no padding.
					p.Append(string.Format("{0:X}", (byte)c));
				}
				return p.ToString();
			}

			// great common divisor
			static long gcd(uint a, uint b) {
				// Binary GCD: swaps so that a is at least b, and a shared factor of 2 is pulled
				// out. For example, gcd(12,8) goes 2*gcd(6,4), then 4*gcd(3,2), which ends at 1,
				// giving 4.
				if (a < b) {
					uint t = a;
					a = b;
					b = t;
				}
				if (b == 0)
					return a;
				if ((a % 2) == 0 && (b % 2) == 0) {
					return 2 * gcd(a/2, b/2);
				}
				if ((a % 2) == 0) {
					return gcd(a/2, b);
				}
				if ((b % 2) == 0) {
					return gcd(a, b/2);
				}
				return gcd((a + b)/2, (a - b)/2);
			}
			// if (x*y)%((p-1)*(q-1)) == 1
			// a=(p-1)*(q-1), find d
			static uint Euclid(uint x, uint y) {
				// Extended Euclid with its three running rows rotated through slots i%3. It
				// returns the t coefficient from the row before the remainder reached zero.
				int i=2;
				uint[] r = new uint[3];
				uint[] q = new uint[3];
				uint[] t = new uint[3];
				uint[] s = new uint[3];
				uint d = 0;

				r[0]=x;
				r[1]=y;
				t[0]=1;
				s[0]=0;
				t[1]=0;
				s[1]=1;
				while(r[(i-1) % 3] != 0) {
					q[i % 3] = r[(i-2) % 3] / r[(i-1) % 3];
					r[i % 3] = r[(i-2) % 3] - q[i % 3] * r[(i-1) % 3];
					t[i % 3] = t[(i-2) % 3] - q[i % 3] * t[(i-1) % 3];
					s[i % 3] = s[(i-2) % 3] - q[i % 3] * s[(i-1) % 3];
					i++;
				}
				d=t[(i-2) % 3];
				if(d < 0)
					d +=y;
				return d;
			}
			/** m << 24 bits
			 be abled to >> */
			static uint rsa32(uint m, uint n, uint e) {
				// Square-and-multiply over all 32 bits of e, giving m^e mod n with 64-bit
				// intermediates. For example, m=2, n=11, e=3 gives 8.
				uint i, result;
				ulong t=(ulong)m;
				result = 1;
				for(i=0; i < 32; i++) {
					if ( (e & 1) !=0 ) {
						result=(uint)((result * t) % n);
					}
					t = (t * t) % n;
					e >>=1;
				}
				return result;
			}
			/** 24 -> 32*/
			static string rsa_encode24_2_32(string pT, uint n, uint e) {
				uint tmp;
				// Packs three chars little-endian into 24 bits and emits the 32-bit result as four
				// chars, low byte first.
				tmp = rsa32((uint)pT[0]|((uint)pT[1] << 8)|((uint)pT[2] << 16), n, e);
				StringBuilder s = new StringBuilder(4);
				s.Length = 4;
				s[0] = (char)(tmp & 0xff);
				s[1] = (char)((tmp & 0xff00) >> 8);
				s[2] = (char)((tmp & 0xff0000) >> 16);
				s[3] = (char)((tmp & 0xff000000) >> 24);
				return s.ToString();
			}

			/** 32 -> 24 */
			static string rsa_decode32_2_24(string cT, uint n, uint d) {
				uint tmp;
				// The reverse step: four chars become 32 bits, and only the low three result bytes
				// are kept.
				tmp = rsa32((uint)cT[0]|((uint)cT[1] << 8)|((uint)cT[2] << 16) |((uint)cT[3] << 24) , n, d);
				StringBuilder s = new StringBuilder(3);
				s.Length = 3;
				s[0] = (char)(tmp & 0xff);
				s[1] = (char)((tmp & 0xff00) >> 8);
				s[2] = (char)((tmp & 0xff0000) >> 16);
				return s.ToString();
			}

			static string rsa_encode(string pT, uint n, uint e) {
				StringBuilder pb = new StringBuilder(pT.Length / 3 * 4);
				int i;
				// Substring throws unless the length is a multiple of 3.
				for(i=0; i < pT.Length; i+=3) {
					pb.Append(rsa_encode24_2_32(pT.Substring(i,3), n, e));
				}
				return pb.ToString();
			}

			/** decode */
			static string rsa_decode(string cT, uint n, uint d) {
				StringBuilder pb = new StringBuilder(cT.Length / 4 * 3);
				int i;
				// 16 input chars become four blocks of three, 12 chars in all.
				for(i = 0; i < cT.Length; i+=4) {
					pb.Append(rsa_decode32_2_24(cT.Substring(i,4), n, d));
				}
				return pb.ToString();
			}

			// Public part to verify the serial number
			internal static bool VerifySN(uint n, uint d, string sn, string email, string product, string version) {
				if(string.IsNullOrEmpty(sn))
					return false;
				if(sn.Length != 32)
					return false;
				if (n == 0 || d == 0 || n == d)
					return false;
				bool rt=false;
				// The 32 hex digits become 16 chars, which are un-XORed with the product code and
				// then RSA-decoded to 12 chars.
				string pSN = HexStrToBinary(sn);
				if(string.IsNullOrEmpty(pSN))
					return false;
				pSN = EncodeProductKey(pSN, product, version);
				string pDecode = rsa_decode(pSN, n, d);
				if(string.IsNullOrEmpty(email))
					email = "";
				StringBuilder pTemp = new StringBuilder();
				// Reference text is one letter, 'A' plus (n+d) mod 26, followed by the code
				// generated from the upper-cased email.
				char rndletter = (char)((byte)((n + d) % 26 + (byte)'A'));
				pTemp.Append(rndletter);
				pTemp.Append(GenerateCode(email.ToUpper(CultureInfo.InvariantCulture), n, d));
				// A decoded first char of zero selects a fixed-marker check that ignores the
				// email. Chars 2, 5, 7 and 10 XORed with d's low byte must spell W, S, R and D,
				// and char 11 XORed with 'S' and n's low byte must equal 'W'.
				if (!string.IsNullOrEmpty(pDecode) && (pDecode[0]) == 0) {
					rt = true;
					if ((uint)'W' != ((uint)pDecode[2] ^ (byte)d))
						rt = false;
					if ((uint)'S' != ((uint)pDecode[5] ^ (byte)d))
						rt = false;
					if ((uint)'R' != ((uint)pDecode[7] ^ (byte)d))
						rt = false;
					if ((uint)'D' != ((uint)pDecode[10] ^ (byte)d))
						rt = false;
					if ((uint)'W' != ((uint)pDecode[11] ^ (uint)'S' ^ (byte)n))
						rt = false;
				}
				else {
					// Otherwise the whole decoded text must equal the reference, case-sensitively.
					rt = String.Compare(pTemp.ToString(), pDecode, false ) == 0;
				}

				return rt;
			} // bool VerifySN

			/// <summary>
			/// The 24 divisors getPrime tests before its trial division.
			/// </summary>
			private static byte[] PrimeTable = {
				3,  5,  7,  11, 13,
				17, 19, 23, 29, 31,
				37, 41, 43, 47, 53,
				59, 61, 67, 71, 73,
				79, 83, 89, 97
				};
		}

		// Do registration
		public static bool DoRegistration(string email, string product, string regCode) {
			// Rejects an empty email, an email over 50 chars and an empty serial before any work
			// is done.
			if(string.IsNullOrEmpty(email) || email.Length > maxChars || email.Length < minChars || string.IsNullOrEmpty(regCode))
				return false;

			// Polls every 100 ms until about one second has passed, so each attempt takes at least
			// that long.
			uint startTicket = (uint)Environment.TickCount;
			do {
				System.Threading.Thread.Sleep(100);
			} while((uint)Environment.TickCount < (startTicket + 1000));

			bool isRegistered = RSAKeyCodec.VerifySN(keyn, keyd, regCode, email, product, string.Empty);
	
			// Only an accepted serial is stored and saved; on failure the existing state is left
			// as it was.
			if(isRegistered) {
				WSProductReg.regCode = regCode;
				WSProductReg.email = email;
				WSProductReg.product = product;
				SaveRegistryValues();
			}
			return isRegistered;
		}
		// Do un-registeration
		public static void DoUnregistered() {
			// Restarts the trial from expireCount and saves it.
			SetUnregistered();
		}
		// First thing to execute before distribution
		public static void Init(uint keyn, uint keyd, string progGuid) {
			// Defaults to a 30-day Time trial.
			Init(keyn,keyd,progGuid,RegExpireType.Time,30);
		}
		public static void Init(uint keyn, uint keyd, string progGuid, int days) {
			Init(keyn, keyd, progGuid, RegExpireType.Time, days);
		}
		public static void Init(uint keyn, uint keyd, string progGuid, RegExpireType expireType, int expire) {
			WSProductReg.keyn = keyn;
			WSProductReg.keyd = keyd;
			// The key numbers are already set at this point, but progGuid stays unset, so loading
			// and saving are skipped.
			if(string.IsNullOrEmpty(progGuid)) {
				MessageBox.Show("GUID不能为空!");
				return;
			}
			// Values over 38 chars are cut to 38; shorter ones make Substring throw.
			WSProductReg.progGuid = progGuid.Substring(0,GUIDLENGTH);
			WSProductReg.expireType = expireType;
			expireCount = expire;

			LoadRegistryValues();
		}

		public static void Init(string keyn, string keyd, string progGuid, RegExpireType expireType, int expire) {
			// Both numbers are parsed as hex with optional surrounding whitespace; a "0x" prefix
			// or a bad digit throws FormatException.
			uint keynv = uint.Parse(keyn, NumberStyles.AllowLeadingWhite|NumberStyles.AllowTrailingWhite|NumberStyles.AllowHexSpecifier);
			uint keydv = uint.Parse(keyd, NumberStyles.AllowLeadingWhite|NumberStyles.AllowTrailingWhite|NumberStyles.AllowHexSpecifier);
			Init(keynv, keydv, progGuid, expireType, expire);
		}

		public static void Save() {
			// Take away grace period
			if(expireType == RegExpireType.Count && lastCountDown > 0) {
				lastCountDown--;
			}
			SaveRegistryValues();
		}
		/// <summary>
		/// Count mode adds uses. Time mode moves expireTime and recomputes the count from today, so
		/// the tamper check accepts the larger value; for example, 3 days left plus 7 gives 10.
		/// </summary>
		public static void SaveGrace(int daysOfGrace) {
			if(expireType == RegExpireType.Count) {
				lastCountDown += daysOfGrace;
			}
			else {
				expireTime = expireTime.AddDays(daysOfGrace);
				lastCountDown = expireTime.Subtract(DateTime.Today).Days;
			}
			SaveRegistryValues();
		}
		#endregion
	} // class WSProductReg
}
