/*
 * Holds the options for one conversion job: encode profile, output folder, actions after
 * completion, merge choice, clip range and fade lengths. An instance can be built from defaults,
 * from an encode profile, as a copy of another instance, or from an XML element. SaveToXml writes
 * the same attributes and an EncodeParams child that the XML constructor reads back.
 */
using System;
using ZALRELIN.Device;
using System.Xml;
using System.Globalization;

namespace ZALRELIN.Conversion
{
    public class ConvertSettings : IConvertSettings
    {
        public ConvertSettings()
        {
            // Starts from a default encode profile and no clip or fades set.
            this.EncodeParams = new EPEncodeParams();
        }
        public ConvertSettings(IEncodeParams encodeParams)
        {
            this.EncodeParams = encodeParams;
            // A positive MaxDuration becomes a clip from 0, e.g. 90 seconds gives ClipStartTime 0
            // and ClipLength 90; otherwise ClipLength stays 0, which InitConverter treats as no
            // clip.
            if (encodeParams.MaxDuration != TimeSpan.Zero && encodeParams.MaxDuration > TimeSpan.Zero)
            {
                ClipStartTime = 0.0;
                ClipLength = encodeParams.MaxDuration.TotalSeconds;
            }
        }
        public ConvertSettings(IConvertSettings source)
        {
            // The encode profile is cloned so edits here do not reach the source instance; the
            // other values are copied as they are.
            this.EncodeParams = (IEncodeParams)source.EncodeParams.Clone();
            this.OutputLocation = source.OutputLocation;
            this.OpenFolderOnComplete = source.OpenFolderOnComplete;
            this.DeleteOriginalFile = source.DeleteOriginalFile;
            this.AddToITunes = source.AddToITunes;
            this.Merge = source.Merge;
            this.MergedFilename = source.MergedFilename;
            this.ClipStartTime = source.ClipStartTime;
            this.ClipLength = source.ClipLength;
            this.FadeInLength = source.FadeInLength;
            this.FadeOutLength = source.FadeOutLength;
        }
        public ConvertSettings(XmlElement node)
        {
            // Each boolean and numeric attribute must be present and parseable or the constructor
            // throws; numbers use the invariant culture, as SaveToXml does, so saved files read
            // the same under any locale.
            this.OutputLocation = node.GetAttribute("OutputLocation");
            this.OpenFolderOnComplete = bool.Parse(node.GetAttribute("OpenFolderOnComplete"));
            this.DeleteOriginalFile = bool.Parse(node.GetAttribute("DeleteOriginalFile"));
            this.AddToITunes = bool.Parse(node.GetAttribute("AddToITunes"));
            this.Merge = bool.Parse(node.GetAttribute("Merge"));
            this.MergedFilename = node.GetAttribute("MergedFileName");
            this.ClipStartTime = double.Parse(node.GetAttribute("ClipStartTime"), CultureInfo.InvariantCulture);
            this.ClipLength = double.Parse(node.GetAttribute("ClipLength"), CultureInfo.InvariantCulture);
            this.FadeInLength = double.Parse(node.GetAttribute("FadeInLength"), CultureInfo.InvariantCulture);
            this.FadeOutLength = double.Parse(node.GetAttribute("FadeOutLength"), CultureInfo.InvariantCulture);
            XmlElement encodeParamsNode = XmlElementHelper.FindChild<XmlElement>(node, "EncodeParams");
            // Without an EncodeParams child the profile stays null.
            if (encodeParamsNode != null)
            {
                this.EncodeParams = EPEncodeParams.FromXml(encodeParamsNode);
            }
        }

        public void SaveToXml(XmlElement node)
        {
            node.SetAttribute("OutputLocation", OutputLocation);
            node.SetAttribute("OpenFolderOnComplete", OpenFolderOnComplete.ToString());
            node.SetAttribute("DeleteOriginalFile", DeleteOriginalFile.ToString());
            node.SetAttribute("AddToITunes", AddToITunes.ToString());
            node.SetAttribute("Merge", Merge.ToString());
            node.SetAttribute("MergedFileName", MergedFilename);
            node.SetAttribute("ClipStartTime", ClipStartTime.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("ClipLength", ClipLength.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("FadeInLength", FadeInLength.ToString(CultureInfo.InvariantCulture));
            node.SetAttribute("FadeOutLength", FadeOutLength.ToString(CultureInfo.InvariantCulture));
            // The profile writes itself into the EncodeParams child, which the XML constructor
            // looks for by the same name.
            XmlElement encodeParamsNode = XmlElementHelper.CheckAddChild(node, "EncodeParams");
            this.EncodeParams.SaveToXml(encodeParamsNode);
        }
        #region IConvertSettings Members
        public IEncodeParams EncodeParams
        {
            get;
            // Only the constructors or subclasses can replace the profile.
            protected set;
        }

        public string OutputLocation
        {
            get;
            set;
        }

        public bool OpenFolderOnComplete
        {
            get;
            set;
        }

        public bool DeleteOriginalFile
        {
            get;
            set;
        }

        public bool AddToITunes
        {
            get;
            set;
        }

        public bool Merge
        {
            get;
            set;
        }

        public string MergedFilename
        {
            get;
            set;
        }

        public double ClipStartTime
        {
            get;
            set;
        }

        public double ClipLength
        {
            get;
            set;
        }

        public double FadeInLength
        {
            get;
            set;
        }

        public double FadeOutLength
        {
            get;
            set;
        }

        #endregion
    }
}
