/*
 * Holds the fixed class and interface identifiers used when creating the native media components.
 * It also adds a GetSample extension on IMediaStream: it takes the stream's raw sample pointer,
 * wraps it as IWSSample, and reads the media frame pointer from it. The class identifiers and
 * interface identifiers are plain static values with no shared state. Callers choose a class
 * identifier and an interface identifier from this table, and the native side must support that
 * pair.
 */
using System;
using ZALRELIN.Common;

namespace Syromex.Multimedia.Interfaces
{
    /// <summary>
    /// Class and interface identifiers for the native components; each must match the value
    /// registered by the native side byte for byte.
    /// </summary>
    public class mmids
    {
        /// <summary>
        /// These are static readonly rather than const because Guid cannot be a compile-time
        /// constant; each string is parsed once, when the type's static fields are first
        /// initialised.
        /// </summary>
        public static readonly Guid CLSID_CVideoPreview = new Guid("{F590E2B0-C009-4baa-8293-6838D8A6B63E}");
        /// <summary>
        /// This class identifier is matched by IID_IBatchConvProc further down.
        /// </summary>
        public static readonly Guid CLSID_CBatchConvProc = new Guid("{357544AC-E0C1-4421-819B-1A3397132611}");
        /// <summary>
        /// Written without braces; the Guid constructor accepts both forms.
        /// </summary>
        public static readonly Guid CLSID_CEncMgr = new Guid("9415EA92-D975-4c82-9787-AE99313BA350");
        /// <summary>
        /// This class identifier is matched by IID_ICreateISOInfo in the IID region.
        /// </summary>
        public static readonly Guid CLSID_CCreateISOInfo = new Guid("{A13F85D0-420C-4cf0-BD56-B6C1F101A99F}");
        /// <summary>
        /// This class identifier is matched by IID_IMediaPlayer in the IID region.
        /// </summary>
        public static readonly Guid CLSID_CMediaPlayer = new Guid("{6487969C-8280-4371-B037-6FDD91321A3E}");

        /// <summary>
        /// Guid parsing ignores the case of hex digits, so these lower-case strings give the same
        /// values as they would in upper case.
        /// </summary>
        public static readonly Guid CLSID_CVolumeSetting = new Guid("{e2737827-e04a-4969-aabb-badbd0cfe40f}");
        public static readonly Guid CLSID_CVideoEffect = new Guid("{9f97a1bf-884d-4c14-b9cc-4da7cdf35bc7}");
        /// <summary>
        /// This class identifier is matched by IID_IMediaConverter; the Ex class identifier below
        /// is matched by IID_IMediaConverterEx.
        /// </summary>
        public static readonly Guid CLSID_CMediaConverter = new Guid("{7e55d7f9-454a-4d4c-bd2d-8fec187b657f}");
        public static readonly Guid CLSID_CFileFormatInfos = new Guid("{f1eb87e5-6940-42b6-b4ce-208aa7695819}");
        public static readonly Guid CLSID_CVideoCompositor = new Guid("{375DAF31-A4B7-40b0-9F2B-3B90AC944536}");
        public static readonly Guid CLSID_CAudioFade = new Guid("{68cce4e2-e906-47a8-9820-f710890d0a2a}");
        public static readonly Guid CLSID_CAudioProcess = new Guid("{c1242906-5995-4ed4-b1ab-9faee1cfcce7}");

        /// <summary>
        /// Each slider, crop, rotation, resizer and copy class identifier in this group has a
        /// similarly named interface identifier in the IID region.
        /// </summary>
        public static readonly Guid CLSID_CAudioSlider = new Guid("{911b921b-b28a-44d1-a0ed-4bdecf18a3bc}");
        public static readonly Guid CLSID_CVideoSlider = new Guid("{315ab12e-abfb-4327-a38a-2b0b886df849}");
        public static readonly Guid CLSID_CVideoCrop = new Guid("{465a9d1d-55d6-4bdd-9232-9b035e796667}");
        public static readonly Guid CLSID_CVideoRotation = new Guid("{807dea6d-2e28-41b4-89a8-2d330cba4dfc}");
        public static readonly Guid CLSID_CVideoResizer = new Guid("{fc2c8098-6c82-492a-926c-cbb964d12d3f}");
        /// <summary>
        /// The interface identifier with the nearest name is IID_IPCText, which is spelled
        /// differently from this class identifier.
        /// </summary>
        public static readonly Guid CLSID_CPCSText = new Guid("{c3297339-6fc4-4b45-81cc-578b39bfac45}");
        public static readonly Guid CLSID_CSlideDecode = new Guid("{21c7bb8b-657a-46fb-86e5-a439960ad004}");
        public static readonly Guid CLSID_CVideoCopy = new Guid("{c2aa0e9e-3e1a-48a9-b288-99a59da0cb9d}");

        /// <summary>
        /// Decoder manager classes; they are paired with IID_IMediaDecoderMgr and IID_IPlayDecMgr
        /// below.
        /// </summary>
        public static readonly Guid CLSID_CMediaDecoderMgr = new Guid("8EDEE5C0-2AA2-4fcd-9848-B366681BC25A");
        /// <summary>
        /// Each interface identifier is paired with the class identifier above whose name matches
        /// it.
        /// </summary>
        public static readonly Guid CLSID_CPlayDecMgr = new Guid("744128D1-C0F3-4318-9456-4659A9DCA988");
        public static readonly Guid CLSID_CPlayStreamDecMgr = new Guid("7828959F-20D7-4B53-89EA-AA68141D9B41");
        /// <summary>
        /// Differs from CLSID_CMediaConverter in only a few digits, so check any change carefully
        /// against the native side.
        /// </summary>
        public static readonly Guid CLSID_CMediaConverterEx = new Guid("7e55d799-454a-4d4c-bd2d-8fec187b6511");

        /// <summary>
        /// The names here use CMP and CMA prefixes, while the interface identifiers below are named
        /// IID_IVideoFilterBuilder and IID_IAudioFilterBuilder.
        /// </summary>
        public static readonly Guid CLSID_CMPVideoFilterBuilder = new Guid("E27C9CD3-37FA-4682-977F-115F0FB0E2A1");
        public static readonly Guid CLSID_CMAudioPFilterBuilder = new Guid("69867E47-7C33-45c8-8408-4819C806AEDE");

        /// <summary>
        /// This class identifier is matched by IID_IAudioPackFrame in the IID region.
        /// </summary>
        public static readonly Guid CLSID_CAudioPackFrame = new Guid("b26ee074-d0fc-41d9-9b63-b2daa84b8058");
        #region IID Definitions

        /// <summary>
        /// Interface identifiers to pass as iid to WSInterfaceFactory.CreateInstance.
        /// </summary>
        public static readonly Guid IID_IEncMgr = new Guid("35C227E3-C3AE-466b-8535-D10BC155B45F");
        public static readonly Guid IID_IMediaDecoderMgr = new Guid("BC94D923-DF6C-4502-B142-58E733C768E0");
        public static readonly Guid IID_IPlayDecMgr = new Guid("DFC99F04-F060-4a36-A3B5-1EF037EAABFA");
        /// <summary>
        /// Very close to IID_IMediaConverter; do not confuse the two.
        /// </summary>
        public static readonly Guid IID_IMediaConverterEx = new Guid("9684899A-3297-4da3-9264-6AAA5ED56611");
        public static readonly Guid IID_IVideoFilterBuilder = new Guid("72596035-4DDF-443f-843D-7877CCC10668");
        public static readonly Guid IID_IAudioFilterBuilder = new Guid("B9969A80-00E7-4cda-9630-85E8B2B7F795");
        public static readonly Guid IID_IAudioPackFrame = new Guid("F289BB70-0986-4b23-8F34-A870F1F83D0F");

        /// <summary>
        /// IID_ICreateISOInfo belongs with CLSID_CCreateISOInfo, and IID_IIFOInfo has no class
        /// identifier of its own here.
        /// </summary>
        public static readonly Guid IID_ICreateISOInfo = new Guid("{B66AB703-15E7-4e39-94E9-CEA64BBD5534}");
        public static readonly Guid IID_IIFOInfo = new Guid("{5D71E358-66C1-4248-BB77-EB39F910E1FC}");

        /// <summary>
        /// No class identifier in this class shares a name with these input, output, slide and
        /// sub-picture interfaces.
        /// </summary>
        public static readonly Guid IID_IVideoOutput = new Guid("{30D4D994-A15B-4c2e-8277-66D0A8AA1B4F}");
        public static readonly Guid IID_IVideoInput = new Guid("{8F310739-7304-4fb9-B4C4-FF7B3B48D98E}");
        public static readonly Guid IID_IAudioOutput = new Guid("{29B857F5-9C9F-4586-85EA-BDE2F1F178F1}");
        public static readonly Guid IID_IAudioInput = new Guid("{89314327-F161-4483-A0EE-AFA455E825EA}");
        public static readonly Guid IID_ISlideDecoder = new Guid("{3DDBBF17-D26F-4fd5-90B4-347C519C3A0D}");
        public static readonly Guid IID_ISlideDecoderEX = new Guid("{AFD00486-9C35-4e93-8087-A73E783453E7}");
        public static readonly Guid IID_ISubPicSetting = new Guid("{89D89E0A-02F1-47a1-8756-323A9098937E}");

        /// <summary>
        /// The media-info and program-info interface identifiers have no same-named class
        /// identifier in this class.
        /// </summary>
        public static readonly Guid IID_IMediaInfo = new Guid("{10CA4A98-A525-42a5-9282-DD64406261B2}");
        public static readonly Guid IID_IMetaDataInfo = new Guid("{80DEF872-887D-4426-B31B-771011CF3427}");
        public static readonly Guid IID_IProgramInfos = new Guid("{E04C85FD-D887-4716-8D7A-D18A17CE60EC}");
        public static readonly Guid IID_IProgramInfo = new Guid("{F5FA588B-55AF-4fa9-8913-323CFF39C231}");

        public static readonly Guid IID_ISubPicStreamInfos = new Guid("{4291F08A-95C4-45c3-AF5B-1CC55A3F2CF7}");
        public static readonly Guid IID_ISubPicStreamInfo = new Guid("{FB73C029-B0BD-4cbb-A0CE-971E64D4BDD4}");

        /// <summary>
        /// These are matched by CLSID_CVideoEffect, CLSID_CVolumeSetting and CLSID_CVideoCompositor
        /// above.
        /// </summary>
        public static readonly Guid IID_IVideoEffect = new Guid("{AC3DDFA6-1974-42d5-880E-C0CEAA194D93}");
        public static readonly Guid IID_IVolumeSetting = new Guid("{742F6246-6D45-4d96-9032-463749B59F67}");
        public static readonly Guid IID_IVideoCompositor = new Guid("{A32480A3-582E-4785-AA98-B46B2C317252}");
        /// <summary>
        /// The spelling of this name is used by callers, so renaming it breaks them.
        /// </summary>
        public static readonly Guid IID_IVideoCompositonItem = new Guid("{7060C309-9996-49ff-B5E3-74093A6ABB98}");


        /// <summary>
        /// These are matched by CLSID_CAudioFade and CLSID_CAudioProcess above.
        /// </summary>
        public static readonly Guid IID_IAudioFade = new Guid("{E2EA8730-B88E-48a9-AE1E-09E9A5ECC99C}");
        public static readonly Guid IID_IAudioProcess = new Guid("{CDC6C251-70B0-42d0-B800-978AC93428A7}");

        public static readonly Guid IID_IAudioSlider = new Guid("{F7591170-F4C6-46ea-BA3B-6FF1C8942EEC}");
        public static readonly Guid IID_IVideoSlider = new Guid("{52752A39-9BD7-4333-BA14-6982882255FB}");
        public static readonly Guid IID_IVideoCrop = new Guid("{2081D016-BF75-4029-8E17-49A53C2F3541}");
        public static readonly Guid IID_IVideoRotation = new Guid("{37300932-932C-42a6-852F-B3C9CFD84C83}");
        public static readonly Guid IID_IVideoResizer = new Guid("{D7F70D4F-AAD6-4d92-9CE4-B95641E2D865}");
        public static readonly Guid IID_IPCText = new Guid("{E8E0B4CB-9E9A-46f6-AA7D-FA547A3EA1F4}");
        public static readonly Guid IID_IVideoCopy = new Guid("{C2B0EEA2-6E70-45df-A06B-B096146EFB56}");

        /// <summary>
        /// Only IID_IMediaPlayer has a same-named class identifier, CLSID_CMediaPlayer; the two
        /// view interfaces do not.
        /// </summary>
        public static readonly Guid IID_IMediaPlayer = new Guid("{05A20FDC-2032-4c70-9134-AE340D8FC36F}");
        public static readonly Guid IID_IPlayerViewMgr = new Guid("{08E9EED2-63E7-4895-9C46-8577AD7745CC}");
        public static readonly Guid IID_IPlayerView = new Guid("{8E7CE0D9-BF91-4e4f-AF9A-E25C6D9A2C12}");

        public static readonly Guid IID_IMediaConverter = new Guid("{9684898A-3297-4da3-9264-6AAA5ED56600}");

        /// <summary>
        /// IID_IFileFormatInfos matches CLSID_CFileFormatInfos, and the other three in this group
        /// have no class identifier here.
        /// </summary>
        public static readonly Guid IID_IFileFormatInfo = new Guid("{72BE4AD5-A6B3-4c75-92E2-15BEACE01F72}");
        public static readonly Guid IID_IFileFormatInfos = new Guid("{5C9908D7-FDCD-4827-BC0B-94CB3ECCF8BD}");
        public static readonly Guid IID_IEncoderInfo = new Guid("{D5B71CE2-3957-413c-9DF4-2587CBD20BE4}");
        public static readonly Guid IID_IEncoderInfos = new Guid("{A6F06C44-8115-47c5-A98A-F2E44744B378}");

        public static readonly Guid IID_ITextItem = new Guid("{EDA25D65-A4EE-4d00-B2D0-B37DB619F145}");

        /// <summary>
        /// These two are matched by CLSID_CBatchConvProc and CLSID_CVideoPreview at the top of the
        /// class.
        /// </summary>
        public static readonly Guid IID_IBatchConvProc = new Guid("{B8DC53D6-EE7A-4906-AAEE-F4F00DA44C97}");
        public static readonly Guid IID_IVideoPreview = new Guid("{A91C9247-7AEF-4774-A96E-BEA4F550C61E}");
        #endregion
    }

    /// <summary>
    /// It is static because C# allows extension methods only in static classes; with it, a caller
    /// writes stream.GetSample().
    /// </summary>
    public static class IMediaStreamHelper
    {
        /// <summary>
        /// Returns the media frame of the stream's current sample, or IntPtr.Zero when there is no
        /// sample.
        /// </summary>
        public static IntPtr GetSample(this IMediaStream This)
        {
            // Starts at Zero, so every path that finds no sample or no wrapper returns Zero.
            IntPtr ptr = IntPtr.Zero;
            IntPtr iptrSample = This.GetSampleEx();
            if(iptrSample != IntPtr.Zero)
            {
                // Adds a reference so that building the wrapper does not consume the stream's own
                // reference.
                System.Runtime.InteropServices.Marshal.AddRef(iptrSample);
                // GetObjectForIUnknown gives a runtime wrapper that holds its own reference, and
                // the cast to IWSSample queries for that interface; it throws InvalidCastException
                // if the object does not provide it.
                IWSSample pSample = (IWSSample)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(iptrSample);
                // This Release balances the AddRef above, so after it the wrapper's own reference
                // is what keeps the sample alive for the call below.
                System.Runtime.InteropServices.Marshal.Release(iptrSample);
                if (pSample != null)
                {
                    // The frame pointer is returned as it comes; no reference counting is done on
                    // it in this helper.
                    ptr = pSample.GetMediaFrame();
                }
                // Off Windows the wrapper is released at once rather than left for the finaliser;
                // on Windows it is left to garbage collection.
                if (!OSUtils.IsWindows)
                {
                    // ptr has already been read from the wrapper, so dropping the wrapper's
                    // reference here does not change the value returned; pSample must not be used
                    // after this call.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(pSample);
                }
            }
            // Callers must check for IntPtr.Zero before they use the result.
            return ptr;
        }
    }
}
