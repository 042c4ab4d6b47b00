using System;
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Device.Android.Common.Apk.err;
using ZALRELIN.Device.Android.Common.Apk.res.data;
using ZALRELIN.Device.Android.Common.Apk.res.data.value;

namespace ZALRELIN.Device.Android.Common.Apk.res.decoder
{
    /// <summary>
    /// Reads a package's compiled resource table (resources.arsc): its packages, their resource
    /// types and, per configuration, the simple values (strings, file paths, references and
    /// numbers). Style and array values are skipped.
    /// </summary>
    public class AndrolibResources
    {
        private const int NO_ENTRY = -1;
        private const int FLAG_COMPLEX = 0x0001;
        private const int TYPE_STRING = 0x03;

        public ResTable GetResTable(Stream arscStream)
        {
            ResChunkReader reader = ResChunkReader.FromStream(arscStream);
            ResTable table = new ResTable();
            ChunkHeader header = reader.ReadHeader();
            if (header.Type != ResChunkReader.RES_TABLE_TYPE)
            {
                throw new AndrolibException("Not a resource table.");
            }
            reader.ReadInt32(); // package count
            reader.Position = header.Start + header.HeaderSize;
            string[] globalStrings = new string[0];
            while (reader.Position < header.End)
            {
                int chunkStart = reader.Position;
                ChunkHeader chunk = reader.ReadHeader();
                if (chunk.Type == ResChunkReader.RES_STRING_POOL_TYPE)
                {
                    reader.Position = chunkStart;
                    globalStrings = reader.ReadStringPool();
                }
                else if (chunk.Type == ResChunkReader.RES_TABLE_PACKAGE_TYPE)
                {
                    table.addPackage(ReadPackage(reader, chunk, table, globalStrings), true);
                }
                reader.Position = chunk.End;
            }
            return table;
        }

        private ResPackage ReadPackage(ResChunkReader reader, ChunkHeader chunk, ResTable table, string[] globalStrings)
        {
            reader.Position = chunk.Start + 8;
            int id = reader.ReadInt32();
            string name = reader.ReadFixedUtf16(128);
            int typeStringsOffset = reader.ReadInt32();
            reader.ReadInt32(); // last public type
            int keyStringsOffset = reader.ReadInt32();
            ResPackage package = new ResPackage(table, id, name);

            reader.Position = chunk.Start + typeStringsOffset;
            string[] typeNames = reader.ReadStringPool();
            reader.Position = chunk.Start + keyStringsOffset;
            string[] keyNames = reader.ReadStringPool();

            Dictionary<string, ResType> types = new Dictionary<string, ResType>();
            reader.Position = chunk.Start + chunk.HeaderSize;
            while (reader.Position < chunk.End)
            {
                ChunkHeader inner = reader.ReadHeader();
                if (inner.Type == ResChunkReader.RES_TABLE_TYPE_TYPE)
                {
                    ReadType(reader, inner, package, typeNames, keyNames, globalStrings, types);
                }
                reader.Position = inner.End;
            }
            return package;
        }

        private void ReadType(ResChunkReader reader, ChunkHeader chunk, ResPackage package, string[] typeNames, string[] keyNames,
            string[] globalStrings, Dictionary<string, ResType> types)
        {
            reader.Position = chunk.Start + 8;
            int typeId = reader.ReadByte();
            reader.ReadByte(); // flags
            reader.ReadUInt16(); // reserved
            int entryCount = reader.ReadInt32();
            int entriesStart = reader.ReadInt32();
            ResConfigFlags flags = ReadConfig(reader);

            if (typeId < 1 || typeId > typeNames.Length)
            {
                return;
            }
            string typeName = typeNames[typeId - 1];
            ResType type;
            if (!types.TryGetValue(typeName, out type))
            {
                type = new ResType(typeName);
                types.Add(typeName, type);
                package.addType(type);
            }
            ResConfig config = package.getOrCreateConfig(flags);

            reader.Position = chunk.Start + chunk.HeaderSize;
            int[] offsets = new int[entryCount];
            for (int i = 0; i < entryCount; i++)
            {
                offsets[i] = reader.ReadInt32();
            }
            for (int i = 0; i < entryCount; i++)
            {
                if (offsets[i] == NO_ENTRY)
                {
                    continue;
                }
                reader.Position = chunk.Start + entriesStart + offsets[i];
                reader.ReadUInt16(); // size
                int entryFlags = reader.ReadUInt16();
                int keyIndex = reader.ReadInt32();

                int resId = (package.getId() << 24) | (typeId << 16) | i;
                ResID rid = new ResID(resId);
                ResResSpec spec = package.getResSpec(rid);
                if (spec == null)
                {
                    string key = keyIndex >= 0 && keyIndex < keyNames.Length ? keyNames[keyIndex] : string.Format("APKTOOL_DUMMY_{0:x4}", i);
                    spec = new ResResSpec(rid, key, package, type);
                    package.addResSpec(spec);
                    type.addResSpec(spec);
                }

                if ((entryFlags & FLAG_COMPLEX) != 0)
                {
                    continue;
                }
                reader.ReadUInt16(); // size of the value
                reader.ReadByte(); // res0
                int valueType = reader.ReadByte();
                int data = reader.ReadInt32();

                ResValue value;
                if (valueType == TYPE_STRING)
                {
                    string text = data >= 0 && data < globalStrings.Length ? globalStrings[data] : null;
                    if (text == null)
                    {
                        continue;
                    }
                    value = package.getValueFactory().factory(text);
                }
                else
                {
                    value = package.getValueFactory().factory(valueType, data, null);
                }
                if (value != null)
                {
                    spec.addResource(new ResResource(config, spec, value), true);
                }
            }
        }

        /// <summary>
        /// The configuration (ResTable_config) at the position; its first field is its size.
        /// </summary>
        private ResConfigFlags ReadConfig(ResChunkReader reader)
        {
            int start = reader.Position;
            int size = reader.ReadInt32();
            short mcc = (short)reader.ReadUInt16();
            short mnc = (short)reader.ReadUInt16();
            char[] language = new char[] { (char)reader.ReadByte(), (char)reader.ReadByte() };
            char[] country = new char[] { (char)reader.ReadByte(), (char)reader.ReadByte() };
            byte orientation = reader.ReadByte();
            byte touchscreen = reader.ReadByte();
            short density = (short)reader.ReadUInt16();
            byte keyboard = reader.ReadByte();
            byte navigation = reader.ReadByte();
            byte inputFlags = reader.ReadByte();
            reader.ReadByte(); // padding
            short screenWidth = (short)reader.ReadUInt16();
            short screenHeight = (short)reader.ReadUInt16();
            short sdkVersion = (short)reader.ReadUInt16();
            reader.ReadUInt16(); // minor version
            byte screenLayout = 0;
            byte uiMode = 0;
            if (size >= 32)
            {
                screenLayout = reader.ReadByte();
                uiMode = reader.ReadByte();
            }
            reader.Position = start + size;
            return new ResConfigFlags(mcc, mnc, language, country, orientation, touchscreen, density, keyboard, navigation,
                inputFlags, screenWidth, screenHeight, sdkVersion, screenLayout, uiMode, false);
        }
    }
}
