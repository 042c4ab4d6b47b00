using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using ZALRELIN.Device.Android.Common.Apk.util;

namespace ZALRELIN.Device.Android.Common.Apk.res.decoder
{
    /// <summary>
    /// Reads Android's compiled XML (AndroidManifest.xml in a package) as a pull parser, and can
    /// write the whole document back as XML text. With an attribute decoder set, attribute values
    /// that refer to resources are written by name ("@drawable/icon").
    /// </summary>
    public class AXmlResourceParser
    {
        public const int START_DOCUMENT = 0;
        public const int END_DOCUMENT = 1;
        public const int START_TAG = 2;
        public const int END_TAG = 3;
        public const int TEXT = 4;

        private const int TYPE_NULL = 0x00;
        private const int TYPE_STRING = 0x03;
        private const int TYPE_FLOAT = 0x04;
        private const int TYPE_DIMENSION = 0x05;
        private const int TYPE_FRACTION = 0x06;
        private const int TYPE_INT_HEX = 0x11;
        private const int TYPE_INT_BOOLEAN = 0x12;
        private const int TYPE_FIRST_COLOR_INT = 0x1c;
        private const int TYPE_LAST_COLOR_INT = 0x1f;

        private static readonly string[] DimensionUnits = { "px", "dip", "sp", "pt", "in", "mm", "", "" };
        private static readonly string[] FractionUnits = { "%", "%p", "", "", "", "", "", "" };
        private static readonly float[] RadixMults = { 0.00390625f, 3.051758E-005f, 1.192093E-007f, 4.656613E-010f };

        private class Attribute
        {
            public string NamespaceUri;
            public string Name;
            public int NameResourceId;
            public string RawValue;
            public int ValueType;
            public int ValueData;
        }

        private class Node
        {
            public int Type;
            public int Depth;
            public string NamespaceUri;
            public string Name;
            public string Text;
            public List<Attribute> Attributes;
            /// <summary>
            /// Namespaces (prefix, uri) declared just before a start tag.
            /// </summary>
            public List<KeyValuePair<string, string>> Namespaces;
        }

        private readonly List<Node> nodes = new List<Node>();
        private readonly Dictionary<string, string> prefixes = new Dictionary<string, string>();
        private int index = -1;
        private ResAttrDecoder attrDecoder;

        public AXmlResourceParser(Stream stream)
        {
            Parse(ResChunkReader.FromStream(stream));
        }

        private void Parse(ResChunkReader reader)
        {
            ChunkHeader file = reader.ReadHeader();
            if (file.Type != ResChunkReader.RES_XML_TYPE)
            {
                throw new InvalidDataException("Not a compiled XML document.");
            }
            reader.Position = file.Start + file.HeaderSize;
            string[] strings = new string[0];
            int[] resourceIds = new int[0];
            List<KeyValuePair<string, string>> pendingNamespaces = new List<KeyValuePair<string, string>>();
            int depth = 0;
            while (reader.Position < file.End)
            {
                int chunkStart = reader.Position;
                ChunkHeader chunk = reader.ReadHeader();
                switch (chunk.Type)
                {
                    case ResChunkReader.RES_STRING_POOL_TYPE:
                        reader.Position = chunkStart;
                        strings = reader.ReadStringPool();
                        break;
                    case ResChunkReader.RES_XML_RESOURCE_MAP_TYPE:
                        resourceIds = new int[(chunk.Size - chunk.HeaderSize) / 4];
                        reader.Position = chunk.Start + chunk.HeaderSize;
                        for (int i = 0; i < resourceIds.Length; i++)
                            resourceIds[i] = reader.ReadInt32();
                        break;
                    case ResChunkReader.RES_XML_START_NAMESPACE_TYPE:
                        {
                            reader.Position = chunk.Start + chunk.HeaderSize;
                            string prefix = GetString(strings, reader.ReadInt32());
                            string uri = GetString(strings, reader.ReadInt32());
                            if (uri != null)
                            {
                                prefixes[uri] = prefix ?? string.Empty;
                                pendingNamespaces.Add(new KeyValuePair<string, string>(prefix ?? string.Empty, uri));
                            }
                            break;
                        }
                    case ResChunkReader.RES_XML_START_ELEMENT_TYPE:
                        {
                            reader.Position = chunk.Start + chunk.HeaderSize;
                            int extStart = reader.Position;
                            Node node = new Node();
                            node.Type = START_TAG;
                            node.Depth = ++depth;
                            node.NamespaceUri = GetString(strings, reader.ReadInt32());
                            node.Name = GetString(strings, reader.ReadInt32());
                            int attributeStart = reader.ReadUInt16();
                            int attributeSize = reader.ReadUInt16();
                            int attributeCount = reader.ReadUInt16();
                            node.Attributes = new List<Attribute>(attributeCount);
                            for (int i = 0; i < attributeCount; i++)
                            {
                                reader.Position = extStart + attributeStart + i * attributeSize;
                                Attribute attribute = new Attribute();
                                attribute.NamespaceUri = GetString(strings, reader.ReadInt32());
                                int nameIndex = reader.ReadInt32();
                                attribute.Name = GetString(strings, nameIndex);
                                attribute.NameResourceId = nameIndex >= 0 && nameIndex < resourceIds.Length ? resourceIds[nameIndex] : 0;
                                attribute.RawValue = GetString(strings, reader.ReadInt32());
                                reader.ReadUInt16(); // size of the value
                                reader.ReadByte(); // res0
                                attribute.ValueType = reader.ReadByte();
                                attribute.ValueData = reader.ReadInt32();
                                node.Attributes.Add(attribute);
                            }
                            node.Namespaces = pendingNamespaces;
                            pendingNamespaces = new List<KeyValuePair<string, string>>();
                            nodes.Add(node);
                            break;
                        }
                    case ResChunkReader.RES_XML_END_ELEMENT_TYPE:
                        {
                            reader.Position = chunk.Start + chunk.HeaderSize;
                            Node node = new Node();
                            node.Type = END_TAG;
                            node.Depth = depth--;
                            node.NamespaceUri = GetString(strings, reader.ReadInt32());
                            node.Name = GetString(strings, reader.ReadInt32());
                            nodes.Add(node);
                            break;
                        }
                    case ResChunkReader.RES_XML_CDATA_TYPE:
                        {
                            reader.Position = chunk.Start + chunk.HeaderSize;
                            Node node = new Node();
                            node.Type = TEXT;
                            node.Depth = depth;
                            node.Text = GetString(strings, reader.ReadInt32());
                            nodes.Add(node);
                            break;
                        }
                }
                reader.Position = chunk.End;
            }
        }

        private static string GetString(string[] strings, int index)
        {
            return index >= 0 && index < strings.Length ? strings[index] : null;
        }

        private Node Current
        {
            get
            {
                if (index < 0 || index >= nodes.Count)
                    throw new InvalidOperationException("The parser is not on a node.");
                return nodes[index];
            }
        }

        public void setAttrDecoder(ResAttrDecoder decoder)
        {
            this.attrDecoder = decoder;
        }

        /// <summary>
        /// Moves to the next node and gives its kind (START_TAG, END_TAG, TEXT or END_DOCUMENT).
        /// </summary>
        public int next()
        {
            if (index < nodes.Count)
                index++;
            return index < nodes.Count ? nodes[index].Type : END_DOCUMENT;
        }

        /// <summary>
        /// The depth of the current element: 1 for the root.
        /// </summary>
        public int getDepth()
        {
            return Current.Depth;
        }

        public string getName()
        {
            return Current.Name;
        }

        public string getText()
        {
            return Current.Text;
        }

        public int getAttributeCount()
        {
            List<Attribute> attributes = Current.Attributes;
            return attributes == null ? 0 : attributes.Count;
        }

        public string getAttributeName(int index)
        {
            return Current.Attributes[index].Name;
        }

        /// <summary>
        /// The prefix declared for the attribute's namespace; empty when it has none.
        /// </summary>
        public string getAttributePrefix(int index)
        {
            return GetPrefix(Current.Attributes[index].NamespaceUri);
        }

        /// <summary>
        /// "prefix:" for a prefix, nothing for an empty one.
        /// </summary>
        public string formatPrefix(string prefix)
        {
            return string.IsNullOrEmpty(prefix) ? string.Empty : prefix + ":";
        }

        public string getAttributeValue(int index)
        {
            return FormatValue(Current.Attributes[index]);
        }

        private string GetPrefix(string uri)
        {
            string prefix;
            if (uri != null && prefixes.TryGetValue(uri, out prefix))
                return prefix;
            return string.Empty;
        }

        private string FormatValue(Attribute attribute)
        {
            int type = attribute.ValueType;
            int data = attribute.ValueData;
            if (type == TYPE_STRING)
                return attribute.RawValue ?? string.Empty;
            if (attrDecoder != null)
            {
                string decoded = attrDecoder.decode(type, data, attribute.RawValue, attribute.NameResourceId);
                if (decoded != null)
                    return decoded;
            }
            if (attribute.RawValue != null)
                return attribute.RawValue;
            switch (type)
            {
                case TYPE_NULL:
                    return string.Empty;
                case TYPE_FLOAT:
                    return BitConverter.ToSingle(BitConverter.GetBytes(data), 0).ToString(CultureInfo.InvariantCulture);
                case TYPE_DIMENSION:
                    return ComplexToFloat(data).ToString(CultureInfo.InvariantCulture) + DimensionUnits[data & 0xf];
                case TYPE_FRACTION:
                    return (ComplexToFloat(data) * 100).ToString(CultureInfo.InvariantCulture) + FractionUnits[data & 0xf];
                case TYPE_INT_HEX:
                    return string.Format(CultureInfo.InvariantCulture, "0x{0:x8}", data);
                case TYPE_INT_BOOLEAN:
                    return data != 0 ? "true" : "false";
            }
            if (type >= TYPE_FIRST_COLOR_INT && type <= TYPE_LAST_COLOR_INT)
                return string.Format(CultureInfo.InvariantCulture, "#{0:x8}", data);
            string text = TypedValue.coerceToString(type, data);
            return text ?? string.Format(CultureInfo.InvariantCulture, "<0x{0:x}, type 0x{1:x2}>", data, type);
        }

        private static float ComplexToFloat(int complex)
        {
            return (complex & unchecked((int)0xffffff00)) * RadixMults[(complex >> 4) & 3];
        }

        /// <summary>
        /// The whole document as XML text, namespaces declared where the compiled document
        /// declares them.
        /// </summary>
        public string decode()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartDocument();
                foreach (Node node in nodes)
                {
                    switch (node.Type)
                    {
                        case START_TAG:
                            {
                                string prefix = GetPrefix(node.NamespaceUri);
                                writer.WriteStartElement(prefix, node.Name, node.NamespaceUri ?? string.Empty);
                                foreach (KeyValuePair<string, string> ns in node.Namespaces)
                                {
                                    if (ns.Key.Length > 0)
                                        writer.WriteAttributeString("xmlns", ns.Key, "http://www.w3.org/2000/xmlns/", ns.Value);
                                }
                                foreach (Attribute attribute in node.Attributes)
                                {
                                    if (string.IsNullOrEmpty(attribute.Name))
                                        continue;
                                    string attributePrefix = GetPrefix(attribute.NamespaceUri);
                                    if (attributePrefix.Length > 0)
                                        writer.WriteAttributeString(attributePrefix, attribute.Name, attribute.NamespaceUri, FormatValue(attribute));
                                    else
                                        writer.WriteAttributeString(attribute.Name, FormatValue(attribute));
                                }
                                break;
                            }
                        case END_TAG:
                            writer.WriteEndElement();
                            break;
                        case TEXT:
                            writer.WriteString(node.Text ?? string.Empty);
                            break;
                    }
                }
                writer.WriteEndDocument();
            }
            return sb.ToString();
        }
    }
}
