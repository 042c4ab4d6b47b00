using System;
using System.IO;
using Xunit;
using ZALRELIN.Common;

namespace ZALRELIN.Tests
{
	public class CommonTests
	{
		[Fact]
		public void UnixPathJoinsAndSplitsDevicePaths()
		{
			Assert.Equal("/sdcard/DCIM/Camera", UnixPath.Combine("/sdcard", "DCIM", "Camera"));
			Assert.Equal("/sdcard/a.jpg", UnixPath.Combine("/sdcard/", "a.jpg"));
			Assert.Equal("/Media/x", UnixPath.Combine("Documents", "/Media", "x"));
			Assert.Equal("/sdcard/DCIM", UnixPath.GetDirectoryName("/sdcard/DCIM/a.jpg"));
			Assert.Equal("/", UnixPath.GetDirectoryName("/a.jpg"));
			Assert.Equal(string.Empty, UnixPath.GetDirectoryName("a.jpg"));
			Assert.Equal("b.jpg", UnixPath.GetFileName(@"C:\a\b.jpg"));
			Assert.Contains(":", UnixPath.GetPathRoot(@"C:\a\b.jpg"));
			Assert.Equal("/", UnixPath.GetPathRoot("/sdcard/b.jpg"));
		}

		[Fact]
		public void UnixPathHandlesExtensionsAndInvalidNames()
		{
			Assert.Equal("jpg", UnixPath.GetExtensionWithoutDot("/a/b.c/IMG_1.jpg"));
			Assert.Equal(string.Empty, UnixPath.GetExtensionWithoutDot("/a/b.c/IMG_1"));
			Assert.Equal("/DCIM/IMG_1.MOV", UnixPath.ChangeExtension("/DCIM/IMG_1.JPG", ".MOV"));
			Assert.Equal("/DCIM/IMG_1.png", UnixPath.ChangeExtension("/DCIM/IMG_1.JPG", "png"));
			Assert.Equal("12.amr", UnixPath.CombineExtension("12", "amr"));
			Assert.Equal("a_b_c.txt", UnixPath.ReplaceFileNameInvalidChars("a/b:c.txt"));
			Assert.Equal("/sdcard/a b.txt", UnixPath.ReplacePathInvalidChars("/sdcard/a?b.txt", ' '));
			Assert.Equal("/sdcard/a/b", UnixPath.ReplaceDirectorySeparatorChars(@"/sdcard\a\b"));
			Assert.Equal(@"C:\x_y", PathUtils.ReplacePathInvalidChars(@"C:\x*y", '_'));
		}

		[Fact]
		public void BitConvertersWriteTheirByteOrder()
		{
			Assert.Equal(new byte[] { 0x04, 0x03, 0x02, 0x01 }, LEBitConverter.GetBytes(0x01020304u));
			Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04 }, BEBitConverter.GetBytes(0x01020304u));
			Assert.Equal(0x0102030405060708L, LEBitConverter.ToInt64(LEBitConverter.GetBytes(0x0102030405060708L), 0));
			Assert.Equal(0x0102030405060708L, BEBitConverter.ToInt64(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 0));
			Assert.Equal((ushort)0xFFFE, BEBitConverter.ToUInt16(new byte[] { 0xFF, 0xFE }, 0));

			// An AFC header field: the magic written as its 8 low-order bytes at an offset.
			byte[] header = new byte[10];
			LEBitConverter.GetBytes(0x4141504C36414643UL, header, 2, 8);
			Assert.Equal("CFA6LPAA", System.Text.Encoding.ASCII.GetString(header, 2, 8));
			Assert.Equal(3, BitUtils.BitCount3(0xB));
		}

		[Fact]
		public void AppleEpochsCountFrom2001And1970()
		{
			DateTime utc = new DateTime(2001, 1, 2, 0, 0, 0, DateTimeKind.Utc);
			Assert.Equal(86400.0, utc.ToEpoch2001(), 3);
			Assert.Equal(utc, DateTimeUtils.DateTimeFrom2001(86400).ToUniversalTime());
			Assert.Equal(978307200.0, DateTimeUtils.ToEpoch1970(new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc)), 3);
			DateTime local = new DateTime(2019, 5, 6, 7, 8, 9, DateTimeKind.Local);
			Assert.Equal(local, DateTimeUtils.DateTimeFrom2001(local.ToEpoch2001()));
			Assert.Equal(local, DateTimeUtils.DateTimeFrom1970M(local.ToEpoch1970() * 1000));
		}

		[Fact]
		public void GuidBytesAreInNetworkOrder()
		{
			Guid guid = new Guid("00112233-4455-6677-8899-AABBCCDDEEFF");
			byte[] bytes = GuidHelper.GetBytes(guid);
			Assert.Equal(new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0xFF }, bytes);
			Assert.Equal(guid, GuidHelper.Parse(bytes));
			Assert.Equal("00112233-4455-6677-8899-AABBCCDDEEFF", GuidHelper.ToUUIDString(guid));
		}

		[Fact]
		public void ContactMatchingRulesIgnoreSeparatorsAndCountryCode()
		{
			// Contacts transfer finds duplicate numbers with these two rules.
			Assert.Equal("5551234567", StringUtils.SafeReplace("555 123-4567", new string[] { " ", "-" }, string.Empty));
			Assert.Equal("JohnSmith", StringUtils.SafeReplace("John   Smith", " +", ""));
			Assert.True(PhoneNumberUtils.compare("+1 (555) 123-4567", "5551234567", false));
			Assert.False(PhoneNumberUtils.compare("555-123-4567", "555-123-4568", false));
			Assert.False(PhoneNumberUtils.compare("+1 555 123 4567", "5551234567", true));
		}
	}
}
