using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Xunit;
using ZALRELIN.Serialization;

namespace ZALRELIN.Tests
{
	public class SerializationTests
	{
		private static NSDictionary SampleDict()
		{
			NSDictionary dict = new NSDictionary();
			dict["Request"] = "GetValue";
			dict["Port"] = 62078;
			dict["Big"] = 5000000000L;
			dict["Ratio"] = 1.5;
			dict["Enabled"] = true;
			dict["When"] = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
			dict["Blob"] = new byte[] { 0, 1, 2, 255 };
			dict["$top"] = new NSUID(7);
			NSDictionary inner = new NSDictionary();
			NSArray groups = new NSArray();
			groups.Add("group.one");
			groups.Add(3);
			inner["application-groups"] = groups;
			dict["Entitlements"] = inner;
			return dict;
		}

		private static void AssertSample(NSDictionary read)
		{
			Assert.Equal("GetValue", read.TryGetString("Request"));
			Assert.Equal(62078, read.TryGetValue("Port", 0));
			Assert.Equal(5000000000L, read["Big"]);
			Assert.Equal(1.5, read.TryGetValue("Ratio", 0d));
			Assert.True(read.TryGetValue("Enabled", false));
			Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc), read.TryGetValue("When", DateTime.MinValue));
			Assert.Equal(new byte[] { 0, 1, 2, 255 }, read.TryGetValue("Blob", (byte[])null));
			Assert.Equal(new NSUID(7), read["$top"]);
			NSArray groups = read.TryGetArray("Entitlements/application-groups", null);
			Assert.Equal(new object[] { "group.one", 3L }, groups.ToArray());
			Assert.Null(read["Missing"]);
		}

		[Fact]
		public void XmlPlistRoundTripKeepsEveryKindOfValue()
		{
			byte[] xml = new NSPropertyList(SampleDict()).GetBytes(NSPropertyListFormat.Xml);
			string text = Encoding.UTF8.GetString(xml);
			Assert.StartsWith("<?xml", text);
			Assert.Contains("<key>CF$UID</key>", text);

			NSPropertyList read = NSPropertyList.FromData(xml, NSPropertyListFormat.Xml);
			Assert.Equal(NSDataType.Dictionary, read.ContectType);
			AssertSample(read.ContentDict);
		}

		[Fact]
		public void BinaryPlistRoundTripIsReadEvenWhenXmlIsExpected()
		{
			string path = Path.Combine(Path.GetTempPath(), "ser-" + Guid.NewGuid().ToString("N") + ".plist");
			try
			{
				SampleDict().Save(path, NSPropertyListFormat.Binary);
				byte[] data = File.ReadAllBytes(path);
				Assert.Equal("bplist00", Encoding.ASCII.GetString(data, 0, 8));

				using (Stream s = File.OpenRead(path))
				{
					AssertSample(NSDictionary.FromStream(s, NSPropertyListFormat.Xml));
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void LockdownStyleXmlReplyWithDoctypeParses()
		{
			string reply = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
				+ "<!DOCTYPE plist PUBLIC \"-//Apple//DTD PLIST 1.0//EN\" \"http://www.apple.com/DTDs/PropertyList-1.0.dtd\">\n"
				+ "<plist version=\"1.0\"><dict><key>Request</key><string>StartService</string>"
				+ "<key>Port</key><integer>49152</integer><key>EnableServiceSSL</key><true/></dict></plist>";
			byte[] data = Encoding.UTF8.GetBytes(reply);
			NSPropertyList plist = NSPropertyList.FromData(data, 0, data.Length, NSPropertyListFormat.Binary);
			NSDictionary dict = plist.ContentDict;
			Assert.Equal("StartService", dict.TryGetString("Request"));
			Assert.Equal(49152, dict.TryGetValue("Port", 0));
			Assert.True(dict.TryGetValue("EnableServiceSSL", false));
		}

		public enum SampleKind
		{
			None,
			Music,
			Video
		}

		public class SampleRecord
		{
			public string Name;
			public SampleKind Kind;
			public long Size;

			public SampleRecord(string name, SampleKind kind, long size)
			{
				Name = name;
				Kind = kind;
				Size = size;
			}
		}

		public class SampleContent
		{
			public string Id { get; set; }
			public Size ScreenSize { get; set; }
			public DateTime CreationTime { get; set; }
			[DefaultValue(0)]
			public int Year;
			[XmlIgnore]
			public string Scratch;
			public SampleRecord[] Records;
		}

		[Fact]
		public void PListSerializerRoundTripThroughXmlFile()
		{
			SampleContent content = new SampleContent();
			content.Id = "abc";
			content.ScreenSize = new Size(1080, 1920);
			content.CreationTime = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Local);
			content.Scratch = "not stored";
			content.Records = new SampleRecord[] { new SampleRecord("a.mp3", SampleKind.Music, 1234), new SampleRecord("b.mp4", SampleKind.Video, 99) };

			NSDictionary root = new NSDictionary();
			new PListSerializer().Serialize(root, typeof(SampleContent), content);
			Assert.False(root.ContainsKey("Year"));
			Assert.False(root.ContainsKey("Scratch"));
			Assert.Equal(1920L, root.TryGetDict("ScreenSize", null).TryGetValue("Height", 0L));

			MemoryStream mem = new MemoryStream();
			root.Save(mem, NSPropertyListFormat.Xml);
			mem.Position = 0;
			SampleContent read = (SampleContent)new PListSerializer().Deserialize(NSDictionary.FromStream(mem, NSPropertyListFormat.Xml), typeof(SampleContent));

			Assert.Equal("abc", read.Id);
			Assert.Equal(new Size(1080, 1920), read.ScreenSize);
			Assert.Equal(content.CreationTime, read.CreationTime);
			Assert.Equal(DateTimeKind.Local, read.CreationTime.Kind);
			Assert.Null(read.Scratch);
			Assert.Equal(2, read.Records.Length);
			Assert.Equal("b.mp4", read.Records[1].Name);
			Assert.Equal(SampleKind.Video, read.Records[1].Kind);
			Assert.Equal(1234, read.Records[0].Size);
		}

		// Local classes in the attribute style of the phone daemon's packets (ZALRELIN.Device.Android.
		// Protocols.Packets): XmlRoot names, attributes, XmlText, XmlEnum, DefaultValue, XmlKey,
		// unwrapped and wrapped lists, and no parameterless constructor on the query.

		public enum SampleAction
		{
			[XmlEnum("")]
			None,
			[XmlEnum("get")]
			Get,
			[XmlEnum("+")]
			Add
		}

		[XmlRoot("query")]
		public class SampleQuery
		{
			[XmlAttribute("ns")]
			public string ns;
			public SampleAction action;
			[XmlElement("calllog")]
			public SampleNode item;

			public SampleQuery(string ns, SampleAction action, SampleNode item)
			{
				this.ns = ns;
				this.action = action;
				this.item = item;
			}
		}

		public class SampleSubNode
		{
			[XmlAttribute]
			[XmlKey]
			public int id;
			[XmlAttribute]
			[DefaultValue(0)]
			public int oldid;
		}

		[XmlRoot("contact")]
		public class SampleNode : SampleSubNode
		{
			public string name;
			public string number;
			[DefaultValue(0)]
			public int contactid;
			[XmlArray("email")]
			[XmlArrayItem(ElementName = "item")]
			public SampleTextItem[] emails;
		}

		public class SampleTextItem : SampleSubNode
		{
			[XmlAttribute]
			public string name;
			[XmlText]
			public string value;
		}

		[XmlRoot("response")]
		public class SampleResponse
		{
			[XmlAttribute("ns")]
			public string ns;
			[XmlElement("calllog")]
			public SampleNode[] items;
		}

		private static string Write(Func<XmlElement, XmlElement> write)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement iq = doc.CreateElement("iq");
			doc.AppendChild(iq);
			write(iq);
			return iq.InnerXml;
		}

		[Fact]
		public void SimpleXmlSerializerWritesPacketQueryAsTheAttributesSay()
		{
			SampleNode node = new SampleNode();
			node.id = 5;
			node.name = "Ann";
			node.emails = new SampleTextItem[] { new SampleTextItem { id = 9, name = "home", value = "a@b.c" } };
			SampleQuery query = new SampleQuery("calllog", SampleAction.Add, node);

			string xml = Write(iq => new SimpleXmlSerializer().SerializeToNewChild(iq, query));

			Assert.Equal("<query ns=\"calllog\"><action>+</action><calllog id=\"5\"><name>Ann</name>"
				+ "<email><item id=\"9\" name=\"home\">a@b.c</item></email></calllog></query>", xml);
		}

		[Fact]
		public void SimpleXmlSerializerReadsResponseListsTextAndEnums()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<iq type=\"response\"><response ns=\"calllog\">"
				+ "<calllog id=\"1\" oldid=\"-3\"><name>Bob</name><number>123</number><contactid>7</contactid>"
				+ "<email><item id=\"4\" name=\"work\">b@x.y</item><item id=\"5\">c@x.y</item></email></calllog>"
				+ "<calllog id=\"2\"><name>Cy</name></calllog></response></iq>");
			XmlElement body = (XmlElement)XmlUtils.FindChildNode(doc.DocumentElement, "RESPONSE");

			SampleResponse response = (SampleResponse)new SimpleXmlSerializer().Deserialize(body, typeof(SampleResponse));

			Assert.Equal("calllog", response.ns);
			Assert.Equal(2, response.items.Length);
			Assert.Equal(-3, response.items[0].oldid);
			Assert.Equal(7, response.items[0].contactid);
			Assert.Equal("123", response.items[0].number);
			Assert.Equal("work", response.items[0].emails[0].name);
			Assert.Equal("c@x.y", response.items[0].emails[1].value);
			Assert.Equal(5, response.items[0].emails[1].id);
			Assert.Equal("Cy", response.items[1].name);
			Assert.Null(response.items[1].emails);
			Assert.Equal(SampleAction.Get, new SimpleXmlSerializer().Deserialize(MakeElement("<action>get</action>"), typeof(SampleAction)));
			Assert.Equal(42, XmlUtils.StrToIntDef(XmlUtils.GetXmlNodeAttribute(MakeElement("<error code=\"42\"/>"), "code"), 0));
		}

		private static XmlElement MakeElement(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc.DocumentElement;
		}

		[Fact]
		public void SimpleXmlSerializerWritesOnlyChangedMembersAndKeysAgainstOriginal()
		{
			SampleNode org = new SampleNode { id = 12, name = "Ann", number = "111", contactid = 3 };
			SampleNode mod = new SampleNode { id = 12, name = "Ann", number = "222", contactid = 0 };

			string xml = Write(iq => new SimpleXmlSerializer().SerializeToNewChild(iq, typeof(SampleNode), mod, org));

			Assert.Equal("<contact id=\"12\"><number>222</number><contactid>0</contactid></contact>", xml);
		}
	}
}
