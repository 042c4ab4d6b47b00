/*
 * Static helpers for opening a URL and for escaping and unescaping text as XML character data.
 * OpenUrl hands the URL to the shell and, if that throws, falls back to OpenUrlWithIE, which
 * launches iexplore.exe and reports failure as false instead of throwing. The escape pair
 * round-trips text through an XmlWriter and an XmlReader in fragment mode, and both return null or
 * empty input unchanged.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.IO;

namespace Syromex.Common.Register
{
    static class FileUtils
    {
        /// <summary>
        /// Returns false without launching anything for a null or empty url; openInNewWindow only
        /// matters on the fallback path.
        /// </summary>
        public static bool OpenUrl(string url, bool openInNewWindow)
        {
            bool bOpened = false;
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    bOpened = true;
                }
                catch (Exception)
                {
                    bOpened = OpenUrlWithIE(url, openInNewWindow);
                    
                }
            }

            return bOpened;
        }

        public static bool OpenUrlWithIE(string url, bool openInNewWindow)
        {
            try
            {
                string args;
                if (openInNewWindow)
                {
                    // For example, url "a/b" gives the arguments "-new a/b".
                    args = "-new " + url;
                }
                else
                {
                    args = url;
                }

                Process.Start(new ProcessStartInfo("iexplore.exe", args));
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string XmlEscape(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                using (StringWriter stringWriter = new StringWriter())
                {
                    XmlWriterSettings settings = new XmlWriterSettings();

                    // do not encode top-level element
                    settings.ConformanceLevel = ConformanceLevel.Fragment;

                    using (XmlWriter writer = XmlWriter.Create(stringWriter, settings))
                    {
                        // WriteString escapes markup characters, so "a<b" becomes "a&lt;b";
                        // disposing the writer flushes it before the StringWriter is read.
                        writer.WriteString(value);
                    }
                    return stringWriter.ToString();
                }
            }
            else
            {
                return value;
            }
        }

        public static string XmlUnescape(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                using (StringReader stringReader = new StringReader(value))
                {
                    XmlReaderSettings settings = new XmlReaderSettings();

                    // do not encode top-level element
                    settings.ConformanceLevel = ConformanceLevel.Fragment;

                    using (XmlReader reader = XmlReader.Create(stringReader, settings))
                    {
                        // Read moves to the first node, so "a&lt;b" yields a text node whose Value
                        // is "a<b".
                        reader.Read();
                        return reader.Value;
                    }
                }
            }
            return value;
        }
    }
}
