using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Xml;
using Xunit;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Common.Apk.res.data;
using ZALRELIN.Device.Android.Common.Apk.res.data.value;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android.Serialization;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// The Android part's two protocols: the adb server's (requests framed as four hex digits of
	/// length and the text, replies as OKAY/FAIL, then a hex length and the text), answered here by
	/// a small server on 127.0.0.1, and the phone-side program's XML packets.
	/// </summary>
	public class AndroidTests
	{
		public AndroidTests()
		{
			// The adb transport reads its trace switch from the program's settings.
			if (BaseConfig.Instance == null)
			{
				new BaseConfig(Path.Combine(Path.GetTempPath(), "android-tests-" + Guid.NewGuid().ToString("N") + ".ini"), 1, "t", "t");
			}
		}

		/// <summary>
		/// Answers adb requests on 127.0.0.1, one request per connection, the way the adb server
		/// does: host:version gives "001f" (31), other requests the text from the reply table.
		/// </summary>
		private sealed class FakeAdbServer : IDisposable
		{
			private readonly TcpListener listener;
			private readonly Thread thread;
			private readonly Dictionary<string, string> replies;
			public readonly List<string> Requests = new List<string>();

			public FakeAdbServer(int port, Dictionary<string, string> replies)
			{
				this.replies = replies;
				listener = new TcpListener(IPAddress.Loopback, port);
				listener.Start();
				thread = new Thread(Serve) { IsBackground = true };
				thread.Start();
			}

			public int Port
			{
				get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
			}

			private void Serve()
			{
				try
				{
					while (true)
					{
						using (TcpClient client = listener.AcceptTcpClient())
						{
							NetworkStream stream = client.GetStream();
							int len = int.Parse(Encoding.ASCII.GetString(ReadFully(stream, 4)), NumberStyles.HexNumber);
							string request = Encoding.UTF8.GetString(ReadFully(stream, len));
							lock (Requests)
							{
								Requests.Add(request);
							}
							string body = request == "host:version" ? "001f" : replies[request];
							byte[] reply = Encoding.UTF8.GetBytes("OKAY" + Encoding.UTF8.GetByteCount(body).ToString("x4") + body);
							stream.Write(reply, 0, reply.Length);
						}
					}
				}
				catch (SocketException)
				{
					// the listener was stopped
				}
				catch (ObjectDisposedException)
				{
				}
			}

			private static byte[] ReadFully(NetworkStream stream, int count)
			{
				byte[] buffer = new byte[count];
				int done = 0;
				while (done < count)
				{
					int n = stream.Read(buffer, done, count - done);
					if (n <= 0)
					{
						throw new SocketException();
					}
					done += n;
				}
				return buffer;
			}

			public void Dispose()
			{
				listener.Stop();
				thread.Join(5000);
			}
		}

		[Fact]
		public void TransportFramesRequestAndReadsReply()
		{
			var replies = new Dictionary<string, string> { { "host:devices", "0123456789ABCDEF\tdevice\n" } };
			using (var server = new FakeAdbServer(0, replies))
			using (var transport = new ADBTransport(string.Empty, new IPEndPoint(IPAddress.Loopback, server.Port)))
			{
				// Connect asks the version first on its own connection, then opens the one for the request.
				Assert.True(transport.Connect(null, true, false));
				Assert.Equal(31, ADBTransport.AdbServerVersion);
				Assert.True(transport.SendRequest("host:devices"));
				AdbResponse response = transport.ReadResponse(true);
				Assert.Equal(AdbResponseStatus.OKAY, response.Status);
				Assert.Equal("0123456789ABCDEF\tdevice\n", response.Message);
				Assert.Equal(new[] { "host:version", "host:devices" }, server.Requests.ToArray());
			}
		}

		[Fact]
		public void AdbHelperListsDevicesFromServer()
		{
			var replies = new Dictionary<string, string>
			{
				{ "host:devices", "0123456789ABCDEF\tdevice\nemulator-5554\toffline\n" },
				{ "host-serial:0123456789ABCDEF:get-state", "unauthorized" },
			};
			FakeAdbServer server;
			try
			{
				// AdbHelper talks to the adb server's own port.
				server = new FakeAdbServer(5037, replies);
			}
			catch (SocketException)
			{
				return; // a real adb server runs on this computer; the transport test covers the framing
			}
			using (server)
			{
				Assert.Equal(new[] { "0123456789ABCDEF", "emulator-5554" }, AdbHelper.GetDevices(null));
				Assert.Equal(AndroidDeviceStatus.Auth, AdbHelper.GetDeviceState(null, "0123456789ABCDEF"));
			}
		}

		[Fact]
		public void DeviceStateTexts()
		{
			Assert.Equal(AndroidDeviceStatus.Device, AdbHelper.GetDeviceState("device"));
			Assert.Equal(AndroidDeviceStatus.Offline, AdbHelper.GetDeviceState("offline\n"));
			Assert.Equal(AndroidDeviceStatus.None, AdbHelper.GetDeviceState(""));
		}

		[Fact]
		public void PagingParamEncodesAndDecodes()
		{
			Assert.Equal("1904514", new IQQuery("sms", 20, 5, 2, 100).param);
			Assert.Equal("2710|2|5|14", new IQQuery("sms", 20, 5, 2, 10000).param);
			Assert.Equal("12c", new IQQuery("sms", 300).param);

			var response = new IQResponse { param = "1904514" };
			Assert.Equal(new[] { 100, 2, 5, 20 }, new[] { response.Total, response.PageIndex, response.PageCount, response.PageSize });
			response.param = "2710|2|5|14";
			Assert.Equal(new[] { 10000, 2, 5, 20 }, new[] { response.Total, response.PageIndex, response.PageCount, response.PageSize });
		}

		[Fact]
		public void PacketRoundTrip()
		{
			// The request as it is written to the phone.
			var item = new BlockedNumberItem { id = 3, originalnumber = "+4912345" };
			var packet = new IQPacket(IQPacketType.set, new BlockedNumberQuery(MediaAction.add, item)) { Id = "7" };
			var doc = new XmlDocument();
			XmlElement iq = doc.CreateElement(packet.NodeName);
			doc.AppendChild(iq);
			packet.Save(iq);
			Assert.Equal("7", iq.GetAttribute("id"));
			Assert.Equal("set", iq.GetAttribute("type"));
			var query = (XmlElement)iq.SelectSingleNode("query");
			Assert.Equal("blocked", query.GetAttribute("ns"));
			Assert.Equal("+4912345", query.SelectSingleNode("blocked/originalnumber").InnerText);
			Assert.Equal("3", ((XmlElement)query.SelectSingleNode("blocked")).GetAttribute("id"));

			// The phone's reply, routed by the dispatcher to the handler waiting for its id.
			var reply = new XmlDocument();
			reply.LoadXml("<iq id=\"7\" type=\"response\"><response ns=\"blocked\" param=\"1904514\">" +
				"<blocked id=\"3\"><originalnumber>+4912345</originalnumber></blocked></response></iq>");
			var dispatcher = new PacketDispatcher();
			IQResponseEventArgs received = null;
			using (var done = new ManualResetEvent(false))
			{
				dispatcher.AddHandler("/iq[@id='8']", (s, node) => { throw new InvalidOperationException("wrong handler"); });
				dispatcher.AddHandler("/iq[@id='7']", (s, node) => { received = new IQResponseEventArgs(node, null); done.Set(); });
				dispatcher.Dispatch(reply.DocumentElement);
				Assert.True(done.WaitOne(5000));
			}
			Assert.Equal(IQResponseType.response, received.State);
			Assert.Null(received.Exception);
			BlockedNumberResponse response = received.GetResponse<BlockedNumberResponse>();
			Assert.Equal("blocked", response.ns);
			Assert.Single(response.items);
			Assert.Equal(3, response.items[0].id);
			Assert.Equal("+4912345", response.items[0].originalnumber);
			Assert.Equal(100, response.Total);
			Assert.Equal(5, response.PageCount);

			// An error reply gives the code and the text after "Exception:".
			var error = new XmlDocument();
			error.LoadXml("<iq id=\"9\" type=\"error\"><error code=\"12\">java.lang.Exception:no sim</error></iq>");
			var failed = new IQResponseEventArgs(error.DocumentElement, null);
			Assert.Equal(IQResponseType.error, failed.State);
			Assert.Equal(12, failed.ErrorCode);
			Assert.Equal("no sim", failed.ErrorText);
		}

		/// <summary>
		/// A context that holds posted work, so a playlist's pending batch is not sent.
		/// </summary>
		private sealed class HeldPosts : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state)
			{
			}
		}

		/// <summary>
		/// Items on their way to and from the phone: a reminder loaded from an event keeps the
		/// event's id, and a second playlist edit joining the pending batch is in its request.
		/// </summary>
		[Fact]
		public void ItemsKeepPhoneIdsAndBatchedEdits()
		{
			Assert.Equal(42, new Reminder(null, new CalendarEventNode { id = 42, name = "Call Anna" }).Id);

			SynchronizationContext previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(new HeldPosts());
			try
			{
				Playlist playlist = new Playlist(null, "Road trip");
				playlist.AcceptChanges();
				IPlaylistItems items = playlist.Items;
				IQQueryTask first = ((PlaylistItem)items.Add(5)).GetSaveTask(null, null);
				Assert.Same(first, ((PlaylistItem)items.Add(6)).GetSaveTask(null, null));
				Assert.Equal(new[] { 5, 6 }, ((PlaylistQuery)first.Query.Query).item.members.Select(m => m.mediaid));
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}

		/// <summary>
		/// The notes export: text, a kept attachment, an empty piece, a missing attachment and
		/// more text give a labelled text part after the attachment; a note that starts with a
		/// missing attachment keeps its text whole.
		/// </summary>
		[Fact]
		public void NoteExportLabelsEachTextPart()
		{
			string kept = Path.GetTempFileName();
			File.WriteAllText(kept, "x");
			try
			{
				NotesManager notes = new NotesManager(null);
				NoteFolder folder = new NoteFolder(notes, "Notes");
				MethodInfo content = typeof(NoteFolderList).GetMethod("GetNoteItemContent", BindingFlags.NonPublic | BindingFlags.Instance);
				Func<string, string[], string> export = (text, paths) => (string)content.Invoke(new NoteFolderList(notes), new object[] { new NoteItem(folder, new NoteItemRecord
				{
					Content = text,
					Attachments = paths.Select(p => new NoteAttachmentRecord { Path = p, MimeType = "image/jpeg" }).ToArray(),
				}) });
				string missing = kept + ".missing";
				Assert.Equal("Text|Day 1<>><><<<Attachment|" + kept + "<>><><<<Text|night",
					export("Day 1\uFFFC\uFFFCnight", new[] { kept, missing }));
				Assert.Equal("Text|Hello there", export("\uFFFCHello there", new[] { missing }));
			}
			finally
			{
				File.Delete(kept);
			}
		}

		[Fact]
		public void ResourceOverwriteReplacesTheStoredOne()
		{
			ResResSpec spec = new ResResSpec(new ResID(0x7f010000), "title", new ResPackage(null, 0x7f, "org.example"), new ResType("string"));
			ResConfig config = new ResConfig(new ResConfigFlags());
			spec.addResource(new ResResource(config, spec, new ResStringValue("Old")));
			ResResource fresh = new ResResource(config, spec, new ResStringValue("New"));
			spec.addResource(fresh, true);
			Assert.Same(fresh, spec.listResources().Single());
		}
	}
}
