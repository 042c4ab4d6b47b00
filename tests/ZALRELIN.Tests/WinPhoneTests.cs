using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// The Windows Phone device's contacts, read from the cloud account's contact reply. The reply is
	/// served here over local HTTP; the cloud manager's service address is pointed at it. Also the
	/// local ids of its MTP device.
	/// </summary>
	public class WinPhoneTests
	{
		private const string Reply = @"{""data"":[
			{""first_name"":""Ann"",""last_name"":""Lee"",""is_favorite"":true,
			 ""phones"":{""personal"":""555-0101"",""business"":null,""mobile"":""555-0199""},
			 ""emails"":{""account"":""ann@example.com"",""personal"":null,""business"":null,""other"":null},
			 ""addresses"":{
				""personal"":{""street"":""1 Main St"",""city"":""Springfield"",""state"":""IL"",""postal_code"":""62701"",""region"":""US""},
				""business"":{""street"":null,""city"":""Chicago"",""state"":null,""postal_code"":null,""region"":null}}},
			{""first_name"":""Bo"",""last_name"":null,""is_favorite"":false,
			 ""phones"":{""personal"":null,""business"":""555-0300"",""mobile"":null},
			 ""emails"":{""account"":null,""personal"":null,""business"":""bo@example.com"",""other"":null},
			 ""addresses"":{
				""personal"":{""street"":null,""city"":null,""state"":null,""postal_code"":null,""region"":null},
				""business"":{""street"":null,""city"":null,""state"":null,""postal_code"":null,""region"":null}}}]}";

		private static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		[Fact]
		public void ContactsAreMadeFromTheCloudReplyOnceATokenIsSet()
		{
			int port = FreePort();
			List<string> requests = new List<string>();
			HttpListener server = new HttpListener();
			server.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			server.Start();
			Thread serving = new Thread(() =>
			{
				try
				{
					while (true)
					{
						HttpListenerContext ctx = server.GetContext();
						lock (requests) requests.Add(ctx.Request.Url.PathAndQuery);
						byte[] body = Encoding.UTF8.GetBytes(Reply);
						ctx.Response.ContentType = "application/json";
						ctx.Response.OutputStream.Write(body, 0, body.Length);
						ctx.Response.Close();
					}
				}
				catch (Exception)
				{
					// The listener was stopped.
				}
			});
			serving.IsBackground = true;
			serving.Start();

			FieldInfo apiUrl = typeof(CloudServeManager).GetField("apiUrl", BindingFlags.NonPublic | BindingFlags.Static);
			object oldUrl = apiUrl.GetValue(null);
			apiUrl.SetValue(null, string.Format("http://127.0.0.1:{0}/v5.0/", port));
			try
			{
				// The manager only keeps its device, so none is needed to read the reply.
				var cloud = new CloudServeManager(null, null);
				var manager = new ContactManager(null);

				// Without a token nothing is asked of the service.
				Assert.Null(cloud.LoadContent<ContactRecord>());
				lock (requests) Assert.Empty(requests);

				cloud.UpdateAccessToken("tok-123");
				ContactRecord[] records = cloud.LoadContent<ContactRecord>();
				lock (requests) Assert.Equal(new[] { "/v5.0/me/contacts?access_token=tok-123" }, requests.ToArray());

				IContact[] contacts = records.Select(r => (IContact)new Contact(manager, r)).ToArray();
				Assert.Equal(2, contacts.Length);

				IContact ann = contacts[0];
				Assert.Equal("Ann", ann.GivenName);
				Assert.Equal("Lee", ann.FamilyName);
				Assert.Equal("AnnLee", ann.FullName);
				Assert.True(ann.Favorited);
				// Numbers the reply leaves null are dropped; the others keep the reply's slot name.
				Assert.Equal(new[] { "personal:555-0101", "mobile:555-0199" }, ann.PhoneNumbers.Select(p => p.Name + ":" + p.Value).ToArray());
				Assert.Equal(new[] { "account:ann@example.com" }, ann.Emails.Select(p => p.Name + ":" + p.Value).ToArray());
				// Addresses with any part set are kept; region is the country and state the province.
				IAddressProperty[] addresses = ann.Addresses.ToArray();
				Assert.Equal(2, addresses.Length);
				IAddressProperty home = addresses[0];
				Assert.Equal("personal", home.Name);
				Assert.Equal("1 Main St", home.Street);
				Assert.Equal("Springfield", home.City);
				Assert.Equal("IL", home.Province);
				Assert.Equal("US", home.Country);
				Assert.Equal("62701", home.PostalCode);
				// An address with only a city is kept too.
				IAddressProperty work = addresses[1];
				Assert.Equal("business", work.Name);
				Assert.Null(work.Street);
				Assert.Equal("Chicago", work.City);

				IContact bo = contacts[1];
				Assert.Equal("Bo", bo.FullName);
				Assert.False(bo.Favorited);
				Assert.Equal(new[] { "business:555-0300" }, bo.PhoneNumbers.Select(p => p.Name + ":" + p.Value).ToArray());
				Assert.Equal(new[] { "business:bo@example.com" }, bo.Emails.Select(p => p.Name + ":" + p.Value).ToArray());
				Assert.Empty(bo.Addresses);
			}
			finally
			{
				apiUrl.SetValue(null, oldUrl);
				server.Stop();
			}
		}

		/// <summary>
		/// A USB device's base info that reads no hardware: the base Refresh asks the system's USB
		/// helper, which this test host does not have.
		/// </summary>
		private class NoHardwareInfo : USBDeviceBaseInfo
		{
			public NoHardwareInfo(string id)
				: base(id, "", "", "", "", MobilePlatformID.WindowsPhone, "", "", false)
			{
			}

			public override void Refresh()
			{
			}
		}

		[Fact]
		public void AFailedCloudRequestFailsTheContactsLoad()
		{
			FieldInfo apiUrl = typeof(CloudServeManager).GetField("apiUrl", BindingFlags.NonPublic | BindingFlags.Static);
			object oldUrl = apiUrl.GetValue(null);
			// Nothing listens on this port, so the contacts request fails.
			apiUrl.SetValue(null, string.Format("http://127.0.0.1:{0}/v5.0/", FreePort()));
			try
			{
				var device = new WinPhoneBackupDevice(new WPConnection(new NoHardwareInfo("test-wp-1")));
				device.Token = "tok-123";
				SyncResult result = SyncResult.None;
				var done = new ManualResetEvent(false);
				device.ContactManager.Load((sender, e) => { result = e.Result; done.Set(); }, null);
				Assert.True(done.WaitOne(60000));
				Assert.NotEqual(SyncResult.Success, result);
				Assert.Equal(SyncState.Fail, device.ContactManager.SyncState);
			}
			finally
			{
				apiUrl.SetValue(null, oldUrl);
			}
		}

		[Fact]
		public void AContactWithoutPhonesEmailsOrAnAddressIsStillRead()
		{
			MethodInfo parse = typeof(CloudServeManager).GetMethod("ParseContactInfo", BindingFlags.NonPublic | BindingFlags.Instance);
			var records = (ContactRecord[])parse.Invoke(new CloudServeManager(null, null), new object[] { @"{""data"":[
				{""first_name"":""Cy"",""is_favorite"":false},
				{""first_name"":""Di"",""is_favorite"":false,""addresses"":{""personal"":{""city"":""Dover""}}}]}" });
			var manager = new ContactManager(null);
			IContact cy = new Contact(manager, records[0]);
			Assert.Equal("Cy", cy.FullName);
			Assert.Empty(cy.PhoneNumbers);
			Assert.Empty(cy.Emails);
			Assert.Empty(cy.Addresses);
			Assert.Equal(new[] { "personal:Dover" }, new Contact(manager, records[1]).Addresses.Select(a => a.Name + ":" + a.City).ToArray());
		}

		[Fact]
		public void TwoVideosAddedWithOneNameGetDifferentNames()
		{
			var list = new VideoList(null);
			IVideo first = list.Add("clip.mp4"), second = list.Add("clip.mp4");
			Assert.Equal(new[] { "clip.mp4", "clip(1).mp4" }, new[] { first.FileName, second.FileName });
		}

		[Fact]
		public void MtpIdsAskedForFromTwoThreadsAtOnceAllDiffer()
		{
			var device = new ZALRELIN.Device.MTP.MtpDevice(null, null, null, null, null, null, null);
			var ids = new List<string>[] { new List<string>(), new List<string>() };
			Thread[] threads = ids.Select(list => new Thread(() => { for (int n = 0; n < 100000; n++) list.Add(device.GetMtpId()); })).ToArray();
			foreach (Thread t in threads) t.Start();
			foreach (Thread t in threads) t.Join();
			Assert.Equal(200000, ids[0].Concat(ids[1]).Distinct().Count());
		}
	}
}
