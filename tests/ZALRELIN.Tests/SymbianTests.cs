using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.Symbian;
using ZALRELIN.ThirdParty.Nokia;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// The items the Symbian part makes of the records the phone's content access API hands over;
	/// the records are built here in native memory the way the library fills them.
	/// </summary>
	public class SymbianTests
	{
		private readonly List<IntPtr> allocated = new List<IntPtr>();

		private IntPtr Alloc(int size)
		{
			IntPtr p = Marshal.AllocCoTaskMem(size);
			allocated.Add(p);
			return p;
		}

		private IntPtr Str(string s)
		{
			IntPtr p = Marshal.StringToCoTaskMemUni(s);
			allocated.Add(p);
			return p;
		}

		private IntPtr Struct(object value)
		{
			IntPtr p = Alloc(Marshal.SizeOf(value));
			Marshal.StructureToPtr(value, p, false);
			return p;
		}

		private static CA_DATA_ITEM Field(int type, int subType, int fieldId, IntPtr data)
		{
			return new CA_DATA_ITEM { iSize = Marshal.SizeOf(typeof(CA_DATA_ITEM)), iFieldId = fieldId, iFieldType = type, iFieldSubType = subType, pCustomData = data };
		}

		private IntPtr Fields(params CA_DATA_ITEM[] items)
		{
			int size = Marshal.SizeOf(typeof(CA_DATA_ITEM));
			IntPtr p = Alloc(size * items.Length);
			for (int i = 0; i < items.Length; i++)
			{
				Marshal.StructureToPtr(items[i], p + i * size, false);
			}
			return p;
		}

		private CA_ITEM_ID ItemId(int folder, int temporaryId, params byte[] uid)
		{
			CA_ITEM_ID id = new CA_ITEM_ID { iSize = Marshal.SizeOf(typeof(CA_ITEM_ID)), iFolderId = folder, iTemporaryID = temporaryId, iUidLen = uid.Length, pbUid = Alloc(Math.Max(1, uid.Length)) };
			Marshal.Copy(uid, 0, id.pbUid, uid.Length);
			return id;
		}

		private void FreeAll()
		{
			foreach (IntPtr p in allocated)
			{
				Marshal.FreeCoTaskMem(p);
			}
			allocated.Clear();
		}

		[Fact]
		public void TextMessageRecordBecomesSmsItem()
		{
			try
			{
				DateTime sent = new DateTime(2012, 11, 3, 18, 45, 7);
				CA_DATA_MSG msg = new CA_DATA_MSG();
				msg.iSize = Marshal.SizeOf(msg);
				CADataDefinitions.CA_SET_DATA_FORMAT(ref msg.iInfoField, (uint)SymbianConstants.SMSConstants.CA_DATA_MSG_FORMAT_TEXT);
				CADataDefinitions.CA_SET_DATA_CODING(ref msg.iInfoField, (uint)SymbianConstants.SMSConstants.CA_TEXTCODING_GSM7BIT);
				CADataDefinitions.CA_SET_MESSAGE_STATUS(ref msg.iInfoField, (int)SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_READ);
				msg.iDataLength = "See you at 8".Length * 2;
				msg.pbData = Str("See you at 8");
				CA_DATA_ADDRESS[] addresses =
				{
					new CA_DATA_ADDRESS { iSize = Marshal.SizeOf(typeof(CA_DATA_ADDRESS)), pstrAddress = Str("+8613800000001") },
					new CA_DATA_ADDRESS { iSize = Marshal.SizeOf(typeof(CA_DATA_ADDRESS)), pstrAddress = Str("10086") },
				};
				int addressSize = Marshal.SizeOf(typeof(CA_DATA_ADDRESS));
				msg.pAddress = Alloc(addressSize * 2);
				Marshal.StructureToPtr(addresses[0], msg.pAddress, false);
				Marshal.StructureToPtr(addresses[1], msg.pAddress + addressSize, false);
				msg.bAddressCount = 2;
				PCSuitFormat.ConvertDateTime2CADataDate(sent, ref msg.messageDate);

				SmsItem item = new SmsItem(msg, ItemId(2, 17, 0x0A, 0x0B, 0x0C));

				Assert.Equal("See you at 8", item.Body);
				Assert.Equal("+8613800000001;10086;", item.Number);
				Assert.True(item.Read);
				Assert.Equal(sent, item.Time);
				Assert.Equal(SmsType.SMS, item.SmsType);
				Assert.Equal(2, item.FolderId);
				Assert.Equal(17, item.ItemId);
				Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, item.ItemUID);
			}
			finally
			{
				FreeAll();
			}
		}

		[Fact]
		public void MessageStatusSetsSendStateOrReadFlag()
		{
			try
			{
				foreach (var c in new[] { Tuple.Create(SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_SENT, SmsSendState.Sent, false),
					Tuple.Create(SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_UNREAD, SmsSendState.Unknow, false),
					Tuple.Create(SymbianConstants.SMSConstants.CA_DATA_MSG_STATUS_FAILED, SmsSendState.Failed, false) })
				{
					CA_DATA_MSG msg = new CA_DATA_MSG();
					CADataDefinitions.CA_SET_MESSAGE_STATUS(ref msg.iInfoField, (int)c.Item1);
					SmsItem item = new SmsItem(msg, ItemId(1, 1));
					Assert.Equal(c.Item2, item.SendState);
					Assert.Equal(c.Item3, item.Read);
					Assert.Equal(string.Empty, item.Number);
					Assert.Null(item.Body);
				}
			}
			finally
			{
				FreeAll();
			}
		}

		[Fact]
		public void ContactRecordBecomesContactAndIsWrittenBack()
		{
			try
			{
				DateTime birthday = new DateTime(1980, 2, 29);
				CA_DATA_DATE date = new CA_DATA_DATE { iSize = Marshal.SizeOf(typeof(CA_DATA_DATE)), wYear = 1980, bMonth = 2, bDay = 29 };
				CA_DATA_POSTAL_ADDRESS postal = new CA_DATA_POSTAL_ADDRESS { iSize = Marshal.SizeOf(typeof(CA_DATA_POSTAL_ADDRESS)), pstrStreet = "Storgatan 1", pstrCity = "Lund", pstrPostalCode = "22100", pstrCountry = "Sweden" };

				CA_DATA_CONTACT record = new CA_DATA_CONTACT();
				record.iSize = Marshal.SizeOf(record);
				record.pPIFields = Fields(Field(1, 2, 0, Str("Anna")), Field(1, 4, 0, Str("Berg")), Field(1, 7, 0, Str("Acme")), Field(1, 9, 31, Struct(date)));
				record.bPICount = 4;
				record.pNumberFields = Fields(Field(2, 64, 5, Str("+46701234567")), Field(2, 33, 6, Str("046-123456")));
				record.bNumberCount = 2;
				record.pAddressFields = Fields(Field(3, 0x103, 7, Str("anna@example.com")), Field(3, 0x100, 8, Struct(postal)), Field(3, 0x110, 9, Str("http://example.com")));
				record.bAddressCount = 3;
				record.pGeneralFields = Fields(Field(4, 0x200, 0, Str("met at the fair")));
				record.bGeneralCount = 1;
				CA_ITEM_ID id = ItemId(0, 44, 1, 2);

				Contact contact = new Contact(null, record, id);
				AssertContact(contact, birthday);
				Assert.Equal(44, contact.ItemId);
				Assert.Equal(new byte[] { 1, 2 }, contact.ItemUID);

				// What the contact writes back to the phone reads as the same contact again.
				((Contact.NormalProperty)contact.PhoneNumbers[1]).Delete();
				CA_DATA_CONTACT written = contact.GetCADataContact();
				try
				{
					Assert.Equal(1, written.bNumberCount);
					Contact again = new Contact(null, written, id);
					AssertContact(again, birthday);
					Assert.Single(again.PhoneNumbers);
				}
				finally
				{
					PCSuitFormat.FreeContactWriteBuffers(ref written);
				}
			}
			finally
			{
				FreeAll();
			}
		}

		private static void AssertContact(Contact contact, DateTime birthday)
		{
			Assert.Equal("Anna", contact.GivenName);
			Assert.Equal("Berg", contact.FamilyName);
			Assert.Equal("Acme", contact.Organizations.Single().Company);
			Assert.Equal("+46701234567", contact.PhoneNumbers[0].Value);
			Assert.Equal("64", contact.PhoneNumbers[0].Name);
			Assert.Equal("anna@example.com", contact.Emails.Single().Value);
			Assert.Equal("http://example.com", contact.Websites.Single().Value);
			IAddressProperty address = contact.Addresses.Single();
			Assert.Equal("Lund", address.City);
			Assert.Equal("Storgatan 1", address.Street);
			Assert.Equal("22100", address.PostalCode);
			Assert.Equal("Sweden", address.Country);
			Assert.Equal("met at the fair", contact.Notes.Single().Value);
			Assert.Equal(birthday, contact.Dates.Single().Value);
		}
	}
}
