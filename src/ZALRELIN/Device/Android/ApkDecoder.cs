/*
 * Reads an Android package, which is a zip archive, to get the manifest's package name, version
 * code and name, minimum SDK, and the application label and icon for each resource configuration.
 * DecodePackage is the light path: it pulls events from the binary manifest up to the root element
 * and reads that element's attributes without touching resources.arsc. Decode is the full path: it
 * parses resources.arsc into a resource table, decodes the binary manifest to XML text with that
 * table, reads the XML through XmlDocument, and then resolves '@type/name' references for the
 * version name, label and icon. Results are stored in properties, and GetAppName and
 * DefaultAppIcon choose among them after a decode. Both decode paths build their zip view over the
 * same apkStream field.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Diagnostics;
using ZALRELIN.Common;
using ZALRELIN.Device.Android.Common.Apk.directory;
using ZALRELIN.Device.Android.Common.Apk.res;
using ZALRELIN.Device.Android.Common.Apk.res.data;
using ZALRELIN.Device.Android.Common.Apk.res.data.value;
using ZALRELIN.Device.Android.Common.Apk.res.decoder;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Reads an APK's package name, version, minimum SDK, per-locale labels and icons. The file
    /// constructor owns and closes its stream; the stream constructor leaves that to the caller.
    /// </summary>
    public class ApkDecoder:IDisposable
    {
        private const char C_ResFG = '@';
        /// <summary>
        /// Zip entry names looked up through ZipRODirectory in both decode paths.
        /// </summary>
        private const string C_ManifestFile = "AndroidManifest.xml";
        private const string C_ResFile = "resources.arsc";
        private const string C_ManifestFile_Manifest = "manifest";
        private const string C_PackageName = "package";
        /// <summary>
        /// Qualified attribute names. DecodePackage matches them against prefix plus name, and
        /// DecodeManifest uses them as attribute names in the decoded XML.
        /// </summary>
        private const string C_VersionCode = "android:versionCode";
        private const string C_VersionName = "android:versionName";

        /// <summary>
        /// Fallback for GetAppName. It is set from a literal label or from the string resource
        /// whose configuration is the default one.
        /// </summary>
        private string DefaultAppName;
        /// <summary>
        /// Backing field for DefaultAppIcon. LoadAppIcon sets it only for a default-configuration
        /// icon.
        /// </summary>
        private byte[] defaultAppIcon;
        /// <summary>
        /// Set only by Decode from the stream's Length, so it stays 0 after DecodePackage alone.
        /// </summary>
        private long packageSize;
        private Stream apkStream;
        /// <summary>
        /// True only in the file constructor. It stays false for a stream passed in, so Dispose
        /// leaves that stream open.
        /// </summary>
        private bool ownedStream;
        public ApkDecoder(String apkFile)
        {
            this.ApkFile = apkFile;
            // FileShare.Read lets other readers open the file at the same time but refuses writers
            // while this stream is open.
            apkStream = new FileStream(apkFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            this.ownedStream = true;
        }

        /// <summary>
        /// The stream stays owned by the caller, and ApkFile stays null.
        /// </summary>
        public ApkDecoder(Stream apkStream)
        {
            this.apkStream = apkStream; ;
        }

        ~ApkDecoder()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            // After an explicit Dispose, the finalizer no longer runs, so the stream is not closed
            // a second time from the finalizer thread.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the stream only when this instance opened it. It runs the same way from the
        /// finalizer.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (this.apkStream != null && this.ownedStream)
                this.apkStream.Close();
        }

        public long PackageSize
        {
            get { return packageSize; }
        }

        public String ApkFile
        {
            get;
            private set;
        }

        public string PackageName
        {
            private set; get;
        }

        public string VersionName
        {
            private set; get;
        }

        public Int32 VersionCode
        {
            private set; get;
        }

        public Dictionary<Locale, string> AppNameList
        {
            private set; get;
        }

        public Dictionary<string, byte[]> AppIconList
        {
            private set;
            get;
        }

        /// <summary>
        /// Language is matched case-insensitively. An empty country accepts the first locale with
        /// that language in dictionary order. With no match, the default name is returned, which
        /// stays null when no default entry exists.
        /// </summary>
        public string GetAppName(string language, string country)
        {
            if (!String.IsNullOrEmpty(language) && this.AppNameList != null && this.AppNameList.Count > 0)
            {

                // The first key in enumeration order that matches wins. For example,
                // GetAppName("EN", "us") matches a key with Language "en" and Country "US".
                foreach (Locale locale in this.AppNameList.Keys)
                {
                    if (locale.Language.Equals(language, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (String.IsNullOrEmpty(country) || locale.Country.Equals(country, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return this.AppNameList[locale];
                        }
                    }
                }
            }
            // This is also reached for an empty language or an empty list.
            return this.DefaultAppName;
        }

        /// <summary>
        /// A default-config icon wins. Otherwise densities are tried in the order mdpi, ldpi, hdpi,
        /// xhdpi, then any entry. Null when there are no icons.
        /// </summary>
        public byte[] DefaultAppIcon
        {
            get 
            {
                if (this.defaultAppIcon != null)
                    return defaultAppIcon;

                if (this.AppIconList != null && this.AppIconList.Count > 0)
                {
                    // These keys must equal the strings that ResConfig.ToString produced in
                    // LoadAppIcon. A key with any other qualifier is reached only by the any-entry
                    // loop below.
                    String[] keys = { "-mdpi", "-ldpi", "-hdpi", "-xhdpi" };
                    foreach (String key in keys)
                    {
                        if (AppIconList.ContainsKey(key))
                        {
                            return AppIconList[key];
                        }
                    }
                    // Returns the first value in dictionary enumeration order.
                    foreach (byte[] res in AppIconList.Values)
                    {
                        return res;
                    }
                }
                return null;
            }
            private set { this.defaultAppIcon = value; }
        }

        public string MinSdkVersion
        {
            private set;
            get;
        }

        //decode package name and version only
        public bool DecodePackage()
        {
            // Reads only the zip directory and the manifest entry. The resource table is never
            // built on this path.
            ZipRODirectory directory = new ZipRODirectory(this.apkStream) ;
            // Without a manifest entry, no property is touched and the result is false.
            bool isExits = directory.ContainsFile(C_ManifestFile);
            if (!isExits)
            {
                return false;
            }

            bool ret = false;
            using (Stream mis = directory.GetFileInput(C_ManifestFile))
            {
                AXmlResourceParser axmlParser = new AXmlResourceParser(mis);

                int type;
                // Stops at the root manifest start tag. If there is none, it runs to the end of
                // the document.
                while ((type = axmlParser.next()) != AXmlResourceParser.END_DOCUMENT)
                {
                    if (type == AXmlResourceParser.START_TAG)
                    {
                        // Only the root element, at depth 1, carries package and version.
                        int nsDepth = axmlParser.getDepth();
                        if (nsDepth == 1)
                        {
                            String tagName = axmlParser.getName();
                            if (ApkDecoder.C_ManifestFile_Manifest.Equals(tagName, StringComparison.OrdinalIgnoreCase))
                            {
                                break;
                            }
                        }
                    }
                }

                // The loop ran out without finding a manifest root, so every property keeps its
                // previous value.
                if (type == AXmlResourceParser.END_DOCUMENT)
                {
                    return ret;
                }

                // Success means only that the root was found. Any of the three attributes may be
                // absent, and the matching property then keeps its previous value.
                ret = true;

                string prefix, value, name;
                // With no attributes, the count is 0 and the loop body never runs.
                for (int i = 0, attributeCount = axmlParser.getAttributeCount(); i != attributeCount; ++i)
                {
                    prefix = axmlParser.getAttributePrefix(i);
                    name = axmlParser.getAttributeName(i);

                    // The formatted prefix is joined to the name so it compares against
                    // "android:versionCode".
                    string qualifiedName = String.Format("{0}{1}", axmlParser.formatPrefix(prefix), name);

                    if (ApkDecoder.C_VersionCode.Equals(qualifiedName, StringComparison.OrdinalIgnoreCase))
                    {
                        value = axmlParser.getAttributeValue(i);

                        Int32 intVal;
                        // An unparsable or missing value leaves VersionCode at 0.
                        Int32.TryParse(value, out intVal);
                        this.VersionCode = intVal;
                    }
                    else if (ApkDecoder.C_VersionName.Equals(qualifiedName, StringComparison.OrdinalIgnoreCase))
                    {
                        value = axmlParser.getAttributeValue(i);
                        this.VersionName = value;
                    }
                    else if (ApkDecoder.C_PackageName.Equals(qualifiedName, StringComparison.OrdinalIgnoreCase))
                    {
                        value = axmlParser.getAttributeValue(i);
                        this.PackageName = value;
                    }
                }
            }
            return ret;	
        }

        //full decode (default language pack and icon)
        public bool Decode()
        {
            // Stays false when an exception escapes before DecodeManifest returns.
            bool ret = false;
            try
            {
                ZipRODirectory directory = new ZipRODirectory(this.apkStream);
                // Needs a stream whose Length is available.
                this.packageSize = this.apkStream.Length;

                ResTable resTable = null;

                bool isExits = false;
                try
                {
                    // A failure while reading resources.arsc is only logged, so the manifest is
                    // still decoded, just without the table. isExits is set as soon as the entry
                    // stream is non-null, before the table is parsed.
                    using (Stream mis = directory.GetFileInput(ApkDecoder.C_ResFile))
                    {
                        if (isExits= (mis != null))
                        {
                            AndrolibResources andRes = new AndrolibResources();
                            resTable = andRes.GetResTable(mis);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Loger.Write(ex);
                }

                using (Stream mis = directory.GetFileInput(ApkDecoder.C_ManifestFile))
                {
                    if (mis != null)
                    {
                        AXmlResourceParser axmlParser = new AXmlResourceParser(mis);
                        // Without a resource table, the manifest is decoded with no attribute
                        // decoder.
                        if (resTable != null)
                        {
                            ResAttrDecoder attrDecoder = new ResAttrDecoder();
                            List<ResPackage> packages = resTable.listMainPackages();
                            if (packages != null && packages.Count > 0)
                            {
                                // The first main package gives the context for resolving attribute
                                // values. The Load methods index the same package with
                                // listMainPackages()[0].
                                attrDecoder.setCurrentPackage(packages[0]);
                            }
                            axmlParser.setAttrDecoder(attrDecoder);
                        }

                        // Produces XML text, which DecodeManifest then parses.
                        string mInnerXml = axmlParser.decode();

                        string iconKey;
                        string appKey;
                        // Fills VersionCode, VersionName, PackageName and MinSdkVersion. It hands
                        // back the raw icon and label values, which may still be '@' references.
                        ret = this.DecodeManifest(mInnerXml, out iconKey, out appKey);
                        if (ret)
                        {
                            // Version name, labels and icons are resolved only when resources.arsc
                            // was found.
                            if (isExits)
                            {
                                // Receives the version name just read by DecodeManifest and
                                // replaces it only when it is a reference.
                                this.LoadVersionName(resTable, this.VersionName);
                                this.LoadAppName(resTable, appKey);
                                this.LoadAppIcon(resTable, iconKey, directory);
                            }
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception thrown by a Load call after DecodeManifest succeeded leaves ret
                // true. True therefore means the manifest was read, even when label or icon
                // resolution failed partway.
                Trace.WriteLine(String.Format("ApkDecoder.Decode(fileName={0}) Error: ", this.ApkFile) + ex.Message);
                Trace.Write(ex.StackTrace);
            }
            return ret;
        }

        /// <summary>
        /// True only when both the manifest and application nodes exist. The out keys are empty
        /// strings otherwise.
        /// </summary>
        private bool DecodeManifest(string mInnerXml, out string iconKey, out string appKey)
        {
            try
            {
                // Throws on malformed XML, which lands in the catch below.
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(mInnerXml);

                iconKey = string.Empty;
                appKey = string.Empty;

                // On an XmlDocument, a bare name selects the document element only when it is
                // named "manifest".
                XmlNode node = xmlDocument.SelectSingleNode(C_ManifestFile_Manifest);
                if (node != null)
                {
                    int versionCode;
                    // An empty or non-numeric attribute parses to 0.
                    Int32.TryParse(this.GetNodeAttr(node, ApkDecoder.C_VersionCode), out versionCode);
                    this.VersionCode = versionCode;
                    this.VersionName = this.GetNodeAttr(node, ApkDecoder.C_VersionName);
                    this.PackageName = this.GetNodeAttr(node, ApkDecoder.C_PackageName);

                    // Only a direct child of manifest is searched. Without one, MinSdkVersion
                    // keeps its previous value, which is null on a new instance.
                    XmlNode usesSdkNode = node.SelectSingleNode("uses-sdk");

                    if (usesSdkNode != null)
                    {
                        this.MinSdkVersion = this.GetNodeAttr(usesSdkNode, "android:minSdkVersion");
                    }

                    // A direct child of manifest only. Without it, the method returns false even
                    // though the version and package fields were already set.
                    XmlNode appNode = node.SelectSingleNode("application");
                    if (appNode != null)
                    {
                        iconKey = this.GetNodeAttr(appNode, "android:icon");
                        appKey = this.GetNodeAttr(appNode, "android:label");
                        // May return true with both keys empty when the application element has no
                        // icon or label attribute.
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Out parameters must be assigned on every path. An exception from LoadXml happens
                // before they are assigned above.
                iconKey = string.Empty;
                appKey = string.Empty;
                Trace.WriteLine("DecodeManifest Error:" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Only an '@' reference is resolved, taking the first value listed regardless of
        /// configuration. A plain version name is kept as is.
        /// </summary>
        private void LoadVersionName(ResTable resTable, string nameKey)
        {
            // The empty string that GetNodeAttr returns for a missing attribute skips the lookup.
            if (nameKey.Length > 0 && nameKey[0] == C_ResFG)
            {
                String resType, spec;
                // Drops the '@'. For example, "@string/ver" becomes "string/ver", which splits
                // into type "string" and spec "ver".
                this.decodeSpec(nameKey.Substring(1), out resType, out spec);

                ResPackage pkg = resTable.listMainPackages()[0];
                ResType type = pkg.getType(resType);
                ResResSpec resSpec = type.getResSpec(spec);

                Dictionary<ResConfigFlags, ResResource>.ValueCollection ress = resSpec.listResources();
                foreach (ResResource item in ress)
                {
                    ResStringValue resStr = item.Value as ResStringValue;
                    this.VersionName = resStr.ToString();
                    // Only the first listed configuration is used, whatever its locale.
                    break;
                }
            }
        }

        /// <summary>
        /// An empty label leaves AppNameList null. A literal label gives one entry with empty
        /// language and country. A reference gives one entry per configuration that holds a string.
        /// </summary>
        private void LoadAppName(ResTable resTable, string appKey)
        {
            if (appKey.Length == 0)
            {
                this.AppNameList = null;
                return;
            }
            else if (appKey[0] != C_ResFG)
            {
                this.DefaultAppName = appKey;
                this.AppNameList = new Dictionary<ApkDecoder.Locale, string>(1);
                // With empty language and country, this entry never matches a non-empty language
                // in GetAppName. The call then falls back to DefaultAppName, which holds the same
                // text.
                this.AppNameList.Add(new Locale(null), appKey);
                return;
            }


            String resType, spec;
            this.decodeSpec(appKey.Substring(1), out resType, out spec);

            ResPackage pkg = resTable.listMainPackages()[0];
            ResType type = pkg.getType(resType);
            ResResSpec resSpec = type.getResSpec(spec);

            Dictionary<ResConfigFlags, ResResource>.ValueCollection ress = resSpec.listResources();
            // Capacity covers every configuration, although entries that are not strings are
            // skipped below.
            this.AppNameList = new Dictionary<ApkDecoder.Locale, string>(ress.Count);
            
            foreach (ResResource item in ress)
            {
                ResConfig resConfig = item.getConfig();
                ResStringValue resStr = item.Value as ResStringValue;

                // Resource values that are not strings are left out of the list.
                if (resStr != null)
                {
                    string stringVal = resStr.ToString();
                    // More than one default entry is not expected. If there were several, the last
                    // one enumerated would set the name.
                    if (resConfig.isDefault())
                    {
                        this.DefaultAppName = stringVal;
                    }
                    // Locale does not override equality, so Add never collides and lookups must
                    // iterate, as GetAppName does.
                    this.AppNameList.Add(new Locale(resConfig.getFlags()), stringVal);
                }
            }
        }

        /// <summary>
        /// An empty or literal icon value leaves AppIconList null. Each configuration's file is
        /// read from the APK and keyed by its configuration string.
        /// </summary>
        private void LoadAppIcon(ResTable resTable, string iconKey, ZipRODirectory directory)
        {
            if (iconKey.Length == 0 || iconKey[0] != C_ResFG)
            {
                this.AppIconList = null;
                return;
            }
            String resType, spec;
            this.decodeSpec(iconKey.Substring(1), out resType, out spec);

            //search icon
            ResPackage pkg = resTable.listMainPackages()[0];

            ResType type = pkg.getType(resType);
            ResResSpec resSpec = type.getResSpec(spec);
            Dictionary<ResConfigFlags, ResResource>.ValueCollection ress = resSpec.listResources();

            this.AppIconList = new Dictionary<String, byte[]>(ress.Count);
            foreach (ResResource item in ress)
            {
                ResConfig resConfig = item.getConfig();
                ResFileValue resFile = item.Value as ResFileValue;

                // The zip entry path comes from the file value of each configuration, so each
                // density reads its own file.
                using (MemoryStream resStream = directory.GetFileInput(resFile.getPath()))
                {
                    if (resStream != null)
                    {
                        // GetBuffer hands out the MemoryStream's own backing array rather than a
                        // copy, and that array stays usable after the stream is disposed.
                        byte[] buffer = resStream.GetBuffer();
                        if (resConfig.isDefault())
                        {
                            this.DefaultAppIcon = buffer;
                        }

                        // Two configurations whose ToString gives the same text make Add throw
                        // ArgumentException. That exception surfaces in Decode's catch.
                        this.AppIconList.Add(resConfig.ToString(), buffer);
                    }
                }
            }
        }

        private string GetNodeAttr(XmlNode node, string name)
        {
            // Looks up by qualified name such as "android:icon", so the decoded XML must use the
            // "android" prefix for the attribute to be found.
            XmlAttribute attr = node.Attributes[name];
            if (attr != null) return attr.Value;
            return string.Empty;
        }

        /// <summary>
        /// Splits at the first slash, so "drawable/icon" gives "drawable" and "icon". A missing
        /// slash, or one at index 0, throws NotSupportedException.
        /// </summary>
        private void decodeSpec(string specName, out string resType, out string spec)
        {
            // Only the first slash splits, so "a/b/c" gives type "a" and spec "b/c".
            int delimiter = specName.IndexOf('/');
            if (delimiter > 0)
            {
                resType = specName.Substring(0, delimiter); ;
                spec = specName.Substring(delimiter + 1); ;
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Holds the language and country of one label configuration. It does not override Equals,
        /// so two instances with the same values are still different dictionary keys.
        /// </summary>
        public class Locale
        {
            /// <summary>
            /// Null flags give empty language and country, used for a literal label.
            /// </summary>
            internal Locale(ResConfigFlags flag)
            {
                if (flag == null)
                {
                    this.Language = this.Country = string.Empty;
                    return;
                }
                // Copies the configuration's character arrays into strings. GetAppName compares
                // them case-insensitively.
                this.Language = new string(flag.language);
                this.Country = new string(flag.country);
            }

            public string Language { get; private set; }
            public string Country { get; private set; }
        }
    }
}
