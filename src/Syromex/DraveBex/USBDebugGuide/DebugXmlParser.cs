/*
 * Reads a resource XML file from the default skin folder into static tables that the guide UI then
 * queries: brands sorted by order index, tabs keyed by id, and text for each id keyed by language
 * code. Parse must run before GetBrands, GetBrandTabs and GetTextById can return data. Until then
 * they give an empty array, throw, or return empty text. GetVersonCode can also run on its own,
 * reloading only the version element, so the local resource version can be compared without a full
 * parse. Brand and BrandTabItem are the plain records the parser fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Diagnostics;
using DORLAVIO.Localization;

namespace Syromex.DraveBex.USBDebugGuide
{
    /// <summary>
    /// USB debug xml Parser
    /// </summary>
    public class DebugXmlParser
    {
        /// <summary>
        /// debug xml file name
        /// </summary>
        private const string DebugXmlFileName = "DebugImgList.datx";

        /// <summary>
        /// debug xml dir name
        /// </summary>
        public const string DebugDirName = "USBDebugGuide";

        /// <summary>
        /// Brand list
        /// </summary>
        private static List<Brand> brandList;

        /// <summary>
        /// Language Dictory
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> LanguageDic;

        /// <summary>
        /// Tab Dictory
        /// </summary>
        private static Dictionary<string, BrandTabItem> TabDic;

        /// <summary>
        /// the version of debug res
        /// </summary>
        public static int VersionCode { get; private set; }

        /// <summary>
        /// get debug res dir path
        /// </summary>
        /// <returns></returns>
        public static string GetDebugDirPath()
        {
            // The path is AppResourcesPath\Skin\Default\USBDebugGuide. The update helper copies
            // downloaded files here and treats the parent folder as Skin\Default, so both depend
            // on this layout.
            return PathUtils.Combine(ZALRELIN.Configuration.BaseConfig.AppResourcesPath, "Skin", "Default", DebugDirName);
        }

        public static void Parse()
        {
            string filePath = Path.Combine(GetDebugDirPath(), DebugXmlFileName);
            // When the file is missing, the tables from any earlier call are left untouched.
            if (!File.Exists(filePath)) return;

            // The tables are replaced before loading, so calling Parse again after an update
            // starts from empty instead of adding duplicate keys to the old entries.
            brandList = new List<Brand>();
            LanguageDic = new Dictionary<string, Dictionary<string, string>>();
            TabDic = new Dictionary<string, BrandTabItem>();

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external entities and DTD references in the file are not
                // fetched.
                doc.XmlResolver = null;
                doc.Load(filePath);

                // Each top-level element is dispatched by its lower-cased name, so "BrandList" and
                // "brandlist" are treated alike. Unknown elements and non-element nodes such as
                // comments are skipped.
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (!(node is XmlElement)) continue;

                    XmlElement rootgroup = node as XmlElement;
                    switch (rootgroup.Name.ToLower())
                    {
                        case "brandlist":
                            ParseBrands(rootgroup);
                            break;
                        case "tablist":
                            ParseTabs(rootgroup);
                            break;
                        case "language":
                            GetLanguages(rootgroup);
                            break;
                        case "versioncode":
                            // VersionCode keeps its previous value when the file has no
                            // versioncode element.
                            VersionCode = GetVersonCode(rootgroup);
                            break;
                        default: break;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure, such as malformed XML or a duplicate key, stops parsing at that
                // point and leaves the tables holding only what was read before it.
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// With an element, only its "code" attribute is read. With none, the file is loaded again
        /// and the first versioncode child of the root is used. Example: a versioncode element with
        /// code="7" gives 7, while a missing file, missing element or non-numeric code gives 0.
        /// Unlike Parse, a load error here is not caught.
        /// </summary>
        public static int GetVersonCode(XmlElement versionElem = null)
        {
            if (versionElem == null)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                string filePath = Path.Combine(GetDebugDirPath(), DebugXmlFileName);
                if (File.Exists(filePath))
                {
                    doc.Load(filePath);
                    foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                    {
                        if (!(node is XmlElement)) continue;

                        XmlElement rootgroup = node as XmlElement;

                        if (rootgroup.Name.ToLower() == "versioncode")
                        {
                            versionElem = rootgroup;
                            break;
                        }
                    }
                }
            }

            int result = 0;
            if (versionElem != null)
            {
                // TryParse leaves result at 0 when the attribute is empty or not an integer.
                int.TryParse(versionElem.GetAttribute("code"), out result);
            }

            return result;
        }

        /// <summary>
        /// get language by id
        /// </summary>
        /// <param name="lanId"></param>
        /// <returns></returns>
        public static string GetTextById(string lanId)
        {
            // Both the text id and the mapped language code must be present, otherwise the result
            // is an empty string, never null.
            if (LanguageDic != null && LanguageDic.ContainsKey(lanId))
            {
                string languageCode = ML.ActiveLanguageId;

                #region Language Code Transfer
                // The active language id is mapped to the code used as element names in the file.
                // For example, "ESN" is looked up as "ESP" and an empty id falls back to "ENG".
                // Other ids are used unchanged.
                switch (ML.ActiveLanguageId)
                {
                    case "ENU":
                    case "":
                        languageCode = "ENG";
                        break;
                    case "ARG":
                        languageCode = "ARA";
                        break;
                    case "ESN":
                        languageCode = "ESP";
                        break;
                    default:
                        break;
                }
                #endregion

                if (LanguageDic[lanId].ContainsKey(languageCode))
                {
                    return LanguageDic[lanId][languageCode];
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Get Brands
        /// </summary>
        /// <returns></returns>
        public static Brand[] GetBrands()
        {
            if (brandList == null)
            {
                // Before Parse has loaded a file, callers get an empty array rather than null.
                return new Brand[0];
            }

            // ToArray hands callers a separate array, so reordering it does not change the stored
            // order. The Brand objects themselves are shared.
            return brandList.ToArray();
        }

        /// <summary>
        /// Get Brand Tab
        /// </summary>
        /// <param name="tabIdList"></param>
        /// <returns></returns>
        public static List<BrandTabItem> GetBrandTabs(List<string> tabIdList)
        {
            List<BrandTabItem> brandTabList = new List<BrandTabItem>();
            // The result keeps the order of tabIdList. An id with no parsed tab makes the
            // dictionary indexer throw KeyNotFoundException.
            foreach (string id in tabIdList)
            {
                brandTabList.Add(TabDic[id]);
            }

            return brandTabList;
        }

        /// <summary>
        /// Get the Languages
        /// </summary>
        /// <param name="lanListElem"></param>
        private static void GetLanguages(XmlElement lanListElem)
        {
            // Each child is one text id whose own children map language codes to text. For
            // example, a t1 element holding ENG with "Hello" stores LanguageDic["t1"]["ENG"] =
            // "Hello". Every child must be an element, because the loop casts each node.
            foreach (XmlElement lanElem in lanListElem.ChildNodes)
            {
                // An id with no children is not stored, so GetTextById returns empty text for it.
                if (lanElem.ChildNodes.Count > 0)
                {
                    Dictionary<string, string> lanDic = new Dictionary<string, string>();
                    foreach (XmlElement it in lanElem.ChildNodes)
                    {
                        // A repeated language code under one id, or a repeated id, makes Add
                        // throw, which ends Parse.
                        lanDic.Add(it.Name, it.InnerText.Trim());
                    }

                    LanguageDic.Add(lanElem.Name, lanDic);
                }
            }
        }

        /// <summary>
        /// Parse the Tabs
        /// </summary>
        /// <param name="tabListElem"></param>
        private static void ParseTabs(XmlElement tabListElem)
        {
            // Every child must be an element, because the loop casts each node. Missing attributes
            // become empty strings.
            foreach (XmlElement tabElem in tabListElem.ChildNodes)
            {
                BrandTabItem brandTab = new BrandTabItem();
                brandTab.Papa = tabElem.GetAttribute("papa");
                brandTab.DirName = tabElem.GetAttribute("name");
                brandTab.LanId = tabElem.GetAttribute("lanid");
                brandTab.Id = tabElem.GetAttribute("id");

                int imgCount = 0;
                // The image count comes from the text of the tab's first child node. A tab with no
                // children throws here, and non-numeric text leaves the count at 0.
                int.TryParse(tabElem.ChildNodes[0].InnerText.Trim(), out imgCount);
                brandTab.ImgCount = imgCount;

                // A duplicate id throws and ends Parse, so later tabs and sections are not read.
                TabDic.Add(brandTab.Id, brandTab);
            }
        }

        /// <summary>
        /// Parse the brand
        /// </summary>
        /// <param name="brandListElem"></param>
        private static void ParseBrands(XmlElement brandListElem)
        {
            foreach (XmlElement brandElem in brandListElem.ChildNodes)
            {
                #region new a image brand
                Brand brand = new Brand();
                // The "dir" attribute fills both Name and DirName.
                brand.Name = brand.DirName = brandElem.GetAttribute("dir");
                brand.LanId = brandElem.GetAttribute("lanid");
                brand.Skin = brandElem.GetAttribute("skin");
                // Flags are true only for the exact text "1", so "true" or "01" count as false.
                brand.IsDefault = brandElem.GetAttribute("isdefault") == "1";
                brand.IsIncludeImgs = brandElem.GetAttribute("includeimg") == "1";

                int orderIndex = 0;
                int.TryParse(brandElem.GetAttribute("orderindex"), out orderIndex);
                brand.OrderIndex = orderIndex;
                #endregion

                // A brand either holds its images directly, with the count in its first child's
                // text, or lists tab ids as child elements for GetBrandTabs to resolve.
                if (brand.IsIncludeImgs)
                {
                    int imgCount = 0;
                    int.TryParse(brandElem.ChildNodes[0].InnerText.Trim(), out imgCount);
                    brand.ImgCount = imgCount;
                }
                else
                {
                    foreach (XmlNode childNode in brandElem.ChildNodes)
                    {
                        var id = (childNode as XmlElement).InnerText;
                        // Repeated tab ids are dropped and the first position is kept. For
                        // example, children 2, 1, 2 give the list [2, 1].
                        if (!brand.TabIdList.Contains(id)) brand.TabIdList.Add(id);
                    }
                }

                brandList.Add(brand);
            }

            // orderindex ascending sort
            Comparison<Brand> outerSort = delegate(Brand a, Brand b) { return a.OrderIndex > b.OrderIndex ? 1 : a.OrderIndex < b.OrderIndex ? -1 : 0; };
            // Sorting ascending by OrderIndex makes GetBrands return display order. A missing or
            // invalid orderindex counts as 0. List.Sort is not stable, so brands with equal order
            // index may swap places.
            brandList.Sort(outerSort);
        }
    }

    /// <summary>
    /// Brand
    /// </summary>
    public class Brand
    {
        public Brand()
        {
            // The list is created once here and exposed by reference, so ParseBrands adds to it in
            // place and it is never null.
            this.tabIdList = new List<string>();
        }

        // brand folder name
        public string Name { get; set; }

        // dir name
        public string DirName { get; set; }

        // language id
        public string LanId { get; set; }

        // skin id
        public string Skin { get; set; }

        // is defaul brand
        public bool IsDefault { get; set; }

        // pictures directly
        public bool IsIncludeImgs { get; set; }

        // pictures count
        public int ImgCount { get; set; }

        /// <summary>
        /// Detai tab id list
        /// </summary>
        private List<string> tabIdList;
        public List<string> TabIdList { get { return tabIdList; } }

        /// <summary>
        /// order index
        /// </summary>
        public int OrderIndex { get; set; }
    }

    /// <summary>
    /// Brand tab control
    /// </summary>
    public class BrandTabItem
    {
        /// <summary>
        /// Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Parent Id
        /// </summary>
        public string Papa { get; set; }

        /// <summary>
        /// tab dir name
        /// </summary>
        public string DirName { get; set; }

        /// <summary>
        /// tab language id
        /// </summary>
        public string LanId { get; set; }

        /// <summary>
        /// pictures count
        /// </summary>
        public int ImgCount { get; set; }
    }
}
