/*
 * Declares the reasons a conversion task can fail and the settings one conversion reads: the
 * encode parameters, where output goes, what happens after completion (open folder, delete the
 * original, add to iTunes), merging into one named file, and clip and fade timings.
 */
using ZALRELIN.Device;

namespace ZALRELIN.Conversion
{
    public enum ConversionTaskErrorReason
    {
        None,
        ParamError,
        ConverterError,
        NoEnoughSpace
    }

    public interface IConvertSettings
    {
        /// <summary>
        /// The only read-only member; every other setting can be replaced as well as read.
        /// </summary>
        IEncodeParams EncodeParams
        {
            get;
        }

        string OutputLocation
        {
            get;
            set;
        }

        bool OpenFolderOnComplete
        {
            get;
            set;
        }

        bool DeleteOriginalFile
        {
            get;
            set;
        }

        bool AddToITunes
        {
            get;
            set;
        }

        bool Merge
        {
            get;
            set;
        }

        string MergedFilename
        {
            get;
            set;
        }

        double ClipStartTime
        {
            get;
            set;
        }

        double ClipLength
        {
            get;
            set;
        }

        double FadeInLength
        {
            get;
            set;
        }

        double FadeOutLength
        {
            get;
            set;
        }
    }  
}
