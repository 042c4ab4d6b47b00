/*
 * Thin static and extension wrappers that load and save property lists. Every one of them fixes
 * the format to XML and hands all parsing and writing to NSPropertyList. Dictionaries and arrays
 * are wrapped in a new NSPropertyList before they are serialized or saved. The class is marked
 * Obsolete, so new code can call NSPropertyList directly and choose the format.
 */
using System;
using System.Text;
using System.IO;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    [Obsolete]
    public static class PListHelper
    {
        public static NSPropertyList LoadPropertyList(string filePath)
        {
            return NSPropertyList.FromFile(filePath, NSPropertyListFormat.Xml);
        }

        public static NSPropertyList LoadPropertyList(Stream sourceStream)
        {
            return NSPropertyList.FromStream(sourceStream, NSPropertyListFormat.Xml);
        }
        /// <summary>
        /// offset and count pick a slice of buffer to parse, so the buffer can hold other data
        /// around the plist.
        /// </summary>
        public static NSPropertyList LoadPropertyList(byte[] buffer, int offset, int count)
        {
            return NSPropertyList.FromData(buffer, offset, count, NSPropertyListFormat.Xml);
        }

        /// <summary>
        /// "This" is the instance being extended; the bytes are XML text, never the binary plist
        /// form.
        /// </summary>
        public static byte[] ToPlist(this NSPropertyList This)
        {
            return This.GetBytes(NSPropertyListFormat.Xml);
        }
        public static byte[] ToPlist(this NSDictionary This)
        {
            // Wrapping the dictionary makes it the root of a new property list before it is
            // serialized.
            return new NSPropertyList(This).GetBytes(NSPropertyListFormat.Xml);
        }
        public static byte[] ToPlist(this NSArray This)
        {
            return new NSPropertyList(This).GetBytes(NSPropertyListFormat.Xml);
        }

        public static void SavePlistFile(this NSArray This, string path)
        {
            // Saves to a file path in XML, in the same way as the dictionary overload further
            // down.
            new NSPropertyList(This).Save(path, NSPropertyListFormat.Xml);
        }
        public static void SavePlistFile(this NSPropertyList This, Stream stream)
        {
            This.Save(stream, NSPropertyListFormat.Xml);
        }
        public static void SavePlistFile(this NSPropertyList This, string path)
        {
            This.Save(path, NSPropertyListFormat.Xml);
        }
        public static void SavePlistFile(this NSDictionary This, string path)
        {
            new NSPropertyList(This).Save(path, NSPropertyListFormat.Xml);
        }
        /// <summary>
        /// Returns the whole wrapper, for callers who do not know whether the root is an array or a
        /// dictionary.
        /// </summary>
        public static NSPropertyList PropFromPlist(byte[] plist)
        {
            return NSPropertyList.FromData(plist, NSPropertyListFormat.Xml);
        }
        public static NSArray ArrayFromPlist(byte[] plist)
        {
            // we didn't know that the source was a NSArray document or NSPropertyList document.
            return NSPropertyList.FromData(plist, NSPropertyListFormat.Xml).ContentArray;
        }
        public static NSDictionary DictFromPlist(byte[] plist)
        {
            // Reads the dictionary content of the parsed list; what comes back when the root is
            // not a dictionary is decided by ContentDict.
            return NSPropertyList.FromData(plist, NSPropertyListFormat.Xml).ContentDict;
        }

    }
}
