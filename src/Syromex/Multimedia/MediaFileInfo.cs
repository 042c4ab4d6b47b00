/*
 * Copies the description of a media file into managed objects that extend MarshalByRefObject, so
 * they are passed by reference across application domains. The description is read from source
 * interfaces through their Get methods (IMediaInfo, IProgramInfo, IStreamInfo). The resulting tree
 * has the file at the top, then a list of programs, and under each program separate lists of
 * video, audio and subpicture streams. Every class has one constructor that reads the source
 * interfaces and a second one that deep-copies an existing managed tree through the IMedia
 * interfaces. MediaFileInfo also collects tag metadata, and its Default accessors pick the first
 * program and that program's first stream of each kind. GetDecodeParam builds decoder parameters
 * from those defaults.
 */
using System;
using Syromex.Multimedia.Interfaces;
using Syromex.Multimedia.Utilities;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
    /// <summary>
    /// Holds the file-level values, the program tree and the tag metadata, all captured when the
    /// object is built; every setter is private or absent, so the values cannot change afterwards.
    /// </summary>
    public class MediaFileInfo : MarshalByRefObject, IMediaFileInfo, IMetaDataInfo
    {
        /// <summary>
        /// Stays null when a constructor is given a null source. The Default accessors and
        /// GetDecodeParam read programs.Count directly, so they need an object built from a
        /// non-null source.
        /// </summary>
        private MediaProgramInfos programs;

        /// <summary>
        /// The tag fields below stay null unless one of the constructors fills them, either from an
        /// IMetaDataInfo source, from the file reader, or from another IMediaFileInfo.
        /// </summary>
        private string artist;
        private string title;
        private string trackNumber;
        private string album;
        private string year;
        private string genre;
        private string publisher;

        /// <summary>
        /// Both attachment fields are assigned only on the WMMetaDataReader path of the IMediaInfo
        /// constructor; on every other path they stay null. attachdata receives the raw bytes of
        /// the WM/Picture field.
        /// </summary>
        private ImageData attachImage;
        private byte[] attachdata;

        #region ctor

        /// <summary>
        /// Passes an empty path, so if the source does not implement IMetaDataInfo the file reader
        /// is skipped and all tag fields stay null.
        /// </summary>
        public MediaFileInfo(IMediaInfo mediaInfo) :
            this(mediaInfo, string.Empty)
        {

        }

        /// <summary>
        /// Reads tags from the source when it also implements IMetaDataInfo. Otherwise it falls
        /// back to reading Windows Media attribute names from the file at path. A null mediaInfo
        /// leaves every property at its default value and programs at null.
        /// </summary>
        public MediaFileInfo(IMediaInfo mediaInfo, string path)
        {
            if (mediaInfo != null)
            {
                this.FourCC = mediaInfo.GetFourCC();
                this.FileName = mediaInfo.GetFileName();
                this.Description = mediaInfo.GetDescription();
                this.Bitrate = mediaInfo.GetBitrate();
                this.Length = mediaInfo.GetMediaLength();

                programs = new MediaProgramInfos(mediaInfo.GetPrograms());

                // An "as" cast yields null instead of throwing, and that null selects the
                // file-reader fallback below.
                IMetaDataInfo metaDataInfo = mediaInfo as IMetaDataInfo;

                if (metaDataInfo != null)
                {
                    title = metaDataInfo.GetTitle();
                    artist = metaDataInfo.GetArtist();
                    trackNumber = metaDataInfo.GetTrackNumber();
                    album = metaDataInfo.GetAlbum();
                    year = metaDataInfo.GetYear();
                    genre = metaDataInfo.GetGenre();
                    publisher = metaDataInfo.GetPublisher();
                }
                else
                {
                    // The file is opened only when a path was given, so the one-argument
                    // constructor never touches the disk.
                    if (!string.IsNullOrEmpty(path))
                    {
                        // The using block disposes the reader as soon as all the fields have been
                        // read.
                        using (WMMetaDataReader reader = new WMMetaDataReader(path))
                        {
                            title = reader.GetFieldByName("title");
                            artist = reader.GetFieldByName("author");
                            album = reader.GetFieldByName("WM/AlbumTitle");
                            trackNumber = reader.GetFieldByName("WM/Track");
                            genre = reader.GetFieldByName("WM/Genre");
                            publisher = reader.GetFieldByName("WM/Publisher");
                            year = reader.GetFieldByName("WM/Year");

                            attachImage = new ImageData();
                            string pictureName;
                            // The picture name returned through the out parameter is not kept;
                            // only the byte array is stored.
                            attachdata = reader.GetBinaryFieldName("WM/Picture", out pictureName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deep-copies the values and the program tree of another IMediaFileInfo. The attachment
        /// fields are not copied, so GetAttachPic returns null on the copy. A null argument leaves
        /// programs null.
        /// </summary>
        public MediaFileInfo(IMediaFileInfo mediaInfo)
        {
            if (mediaInfo != null)
            {
                this.FourCC = mediaInfo.FourCC;
                this.FileName = mediaInfo.FileName;
                this.Description = mediaInfo.Description;
                this.Bitrate = mediaInfo.Bitrate;
                this.Length = mediaInfo.Length;

                programs = new MediaProgramInfos(mediaInfo.Programs);

                title = mediaInfo.Title;
                artist = mediaInfo.Artist;
                trackNumber = mediaInfo.TrackNumber;
                album = mediaInfo.Album;
                year = mediaInfo.Year;
                genre = mediaInfo.Genre;
                publisher = mediaInfo.Publisher;
            }
        }

        #endregion ctor

        /// <summary>
        /// Builds a DecParam only for a ref argument that arrives null; a parameter the caller
        /// already supplied is left untouched. Both parameters take the ID of the first program.
        /// For example, with program ID 1, first video stream Id 3, first audio stream Id 4 and no
        /// subpicture stream, the video parameter gets Track 3 and SubTrack -1, and the audio
        /// parameter gets Track 4 and SubTrack -1. If there is no program, neither parameter is
        /// touched.
        /// </summary>
        public void GetDecodeParam(ref DecParam videoDecParam, ref DecParam audioDecParam)
        {
            IMediaProgramInfo programInfo = DefaultProgramInfo;

            if (programInfo != null)
            {
                /// video stream info
                IMediaVideoInfo videoStream = DefaultVideoStream;

                if (videoStream != null)
                {
                    if (videoDecParam == null)
                    {
                        videoDecParam = new DecParam();
                        // Stores the unmanaged size of the DecParam instance in its own Size
                        // field.
                        videoDecParam.Size = Marshal.SizeOf(videoDecParam);
                        videoDecParam.ProgramID = programInfo.ID;
                        videoDecParam.Track = -1;
                        videoDecParam.SubTrack = -1;
                        videoDecParam.Track = videoStream.Id;

                        /// subpic track
                        IMediaSubPicInfo subPicStream = DefaultSubPicStream;

                        // Without a subpicture stream, SubTrack keeps the -1 it was given above.
                        if (subPicStream != null)
                        {
                            videoDecParam.SubTrack = subPicStream.Id;
                        }
                    }
                }

                /// audio stream info
                IMediaAudioInfo audioStream = DefaultAudioStream;

                if (audioStream != null)
                {
                    if (audioDecParam == null)
                    {
                        audioDecParam = new DecParam();
                        // The audio parameter records its size the same way as the video one, and
                        // its SubTrack always stays -1.
                        audioDecParam.Size = Marshal.SizeOf(audioDecParam);
                        audioDecParam.ProgramID = programInfo.ID;
                        audioDecParam.Track = -1;
                        audioDecParam.SubTrack = -1;
                        audioDecParam.Track = audioStream.Id;
                    }
                }
            }
        }

        #region IMediaInfo Members

        public uint FourCC
        {
            get;
            private set;
        }

        public string FileName
        {
            get;
            private set;
        }

        public string Description
        {
            get;
            private set;
        }

        public int Bitrate
        {
            get;
            private set;
        }

        public double Length
        {
            get;
            private set;
        }

        /// <summary>
        /// Standard program info
        /// </summary>
        public IMediaProgramInfos Programs
        {
            get
            {
                return programs;
            }
        }

        /// <summary>
        /// Default program info
        /// </summary>
        public IMediaProgramInfo DefaultProgramInfo
        {
            // Returns the program at index 0, or null for a file with no programs.
            get
            {
                if (programs.Count > 0)
                {
                    return programs[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Default Video stream Info
        /// </summary>
        public IMediaVideoInfo DefaultVideoStream
        {
            get
            {
                // The && short-circuits, so the stream list is only indexed after both counts are
                // known to be non-zero. A file whose first program has no video gets null.
                if (programs.Count > 0 && programs[0].VideoStreams.Count > 0)
                {
                    return programs[0].VideoStreams[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Default Audio Stream
        /// </summary>
        public IMediaAudioInfo DefaultAudioStream
        {
            get
            {
                if (programs.Count > 0 && programs[0].AudioStreams.Count > 0)
                {
                    // Like the video case, only the first program is searched; streams in later
                    // programs are never picked as defaults.
                    return programs[0].AudioStreams[0];
                }

                return null;
            }
        }

        /// <summary>
        /// Default Subpic Stream
        /// </summary>
        public IMediaSubPicInfo DefaultSubPicStream
        {
            get
            {
                // Also guards against a null subpicture list before reading its Count.
                if (programs.Count > 0 && programs[0].SubPicStreams != null &&
                    programs[0].SubPicStreams.Count > 0)
                {
                    return programs[0].SubPicStreams[0];
                }

                return null;
            }
        }

        #endregion

        #region IWMMetaData Members
        /// <summary>
        /// Each tag is exposed twice over the same field: as a property here and as a Get method
        /// further down, one form for each implemented interface.
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }
        }

        public string Artist
        {
            get { return artist; }
        }

        public string Album
        {
            get { return album; }
        }

        public string TrackNumber
        {
            get { return trackNumber; }
        }

        public string Genre
        {
            get { return genre; }
        }

        public string Year
        {
            get { return year; }
        }

        public string Publisher
        {
            get { return publisher; }
        }
        #endregion

        #region IMediaFileInfo members
        /// <summary>
        /// These methods return the same fields as the properties above, so both forms always
        /// agree.
        /// </summary>
        public string GetArtist()
        {
            return artist;
        }

        public string GetTitle()
        {
            return title;
        }

        public string GetTrackNumber()
        {
            return trackNumber;
        }

        public string GetAlbum()
        {
            return album;
        }

        public string GetYear()
        {
            return year;
        }

        public string GetGenre()
        {
            return genre;
        }

        public string GetPublisher()
        {
            return publisher;
        }

        /// <summary>
        /// Returns the ImageData created on the file-reader path, or null on every other path.
        /// </summary>
        public ImageData GetAttachPic()
        {
            return attachImage;
        }
        #endregion
    }

    /// <summary>
    /// Fixed-size list of programs, sized once at construction from the source count.
    /// </summary>
    public class MediaProgramInfos : MarshalByRefObject, IMediaProgramInfos
    {
        private MediaProgramInfo[] list;

        /// <summary>
        /// Reads GetCount once and wraps each item in order. The argument is dereferenced without a
        /// null check, so it must be non-null.
        /// </summary>
        public MediaProgramInfos(IProgramInfos programs)
        {
            int count = programs.GetCount();
            list = new MediaProgramInfo[count];

            for (int i = 0; i < count; i++)
            {
                list[i] = new MediaProgramInfo(programs.GetItem(i));
            }
        }

        /// <summary>
        /// Deep-copies each program, so the new list shares no objects with the source list.
        /// </summary>
        public MediaProgramInfos(IMediaProgramInfos programs)
        {
            int count = programs.Count;
            list = new MediaProgramInfo[count];

            for (int i = 0; i < count; i++)
            {
                list[i] = new MediaProgramInfo(programs[i]);
            }
        }
        #region IMediaProgramInfos Members

        public int Count
        {
            get { return list.Length; }
        }

        /// <summary>
        /// Indexes the array directly, so an index outside 0 to Count-1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public IMediaProgramInfo this[int index]
        {
            get { return list[index]; }
        }

        #endregion
    }

    public class MediaProgramInfo : MarshalByRefObject, IMediaProgramInfo
    {
        /// <summary>
        /// Copies the scalar values, then asks the source for each stream collection through out
        /// parameters and wraps the result. A null collection becomes an empty list, because the
        /// wrapper constructors for IStreamInfos check for null.
        /// </summary>
        public MediaProgramInfo(IProgramInfo progamInfo)
        {
            this.ID = progamInfo.GetID();
            this.Length = progamInfo.GetMediaLength();
            this.Bitrate = progamInfo.GetBitrate();

            IStreamInfos streamInfos;

            // The same streamInfos variable is reused, and the audio call below overwrites it
            // after the video list has already been built.
            progamInfo.GetVideoStreamInfos(out streamInfos);

            this.VideoStreams = new MediaVideoInfos(streamInfos);

            progamInfo.GetAudioStreamInfos(out streamInfos);

            this.AudioStreams = new MediaAudioInfos(streamInfos);

            IStreamInfos subpicInfos;

            progamInfo.GetSubPicStreamInfos(out subpicInfos);

            this.SubPicStreams = new MediaSubPicInfos(subpicInfos);
        }

        /// <summary>
        /// Deep-copies another program. The audio and subpicture copy constructors read Count
        /// without a null check, so those collections must be non-null.
        /// </summary>
        public MediaProgramInfo(IMediaProgramInfo progamInfo)
        {
            this.ID = progamInfo.ID;
            this.Length = progamInfo.Length;
            this.Bitrate = progamInfo.Bitrate;

            this.VideoStreams = new MediaVideoInfos(progamInfo.VideoStreams);
            this.AudioStreams = new MediaAudioInfos(progamInfo.AudioStreams);
            this.SubPicStreams = new MediaSubPicInfos(progamInfo.SubPicStreams);
        }

        #region IMediaProgramInfo Members

        public int ID
        {
            get;
            private set;
        }

        public double Length
        {
            get;
            private set;
        }

        public int Bitrate
        {
            get;
            private set;
        }

        public IMediaVideoInfos VideoStreams
        {
            get;
            private set;
        }

        public IMediaAudioInfos AudioStreams
        {
            get;
            private set;
        }

        public IMediaSubPicInfos SubPicStreams
        {
            get;
            private set;
        }

        #endregion
    }

    /// <summary>
    /// Video streams of one program. The array is reachable both as a video list and, through
    /// IMediaStreamInfos, as a generic stream list.
    /// </summary>
    public class MediaVideoInfos : MarshalByRefObject, IMediaVideoInfos, IMediaStreamInfos
    {
        private IMediaVideoInfo[] list;

        /// <summary>
        /// A null source gives an empty list. The array is sized to the source's full item count,
        /// but only items of type VIDEO are filled in. For example, with 3 items where item 1 is
        /// not video, Count is 3 and this[1] returns null.
        /// </summary>
        public MediaVideoInfos(IStreamInfos streamInfos)
        {
            int count = 0;

            if (streamInfos != null)
            {
                count = streamInfos.GetCount();
            }

            this.list = new MediaVideoInfo[count];

            for (int i = 0; i < count; i++)
            {
                IStreamInfo streamInfo = streamInfos.GetItem(i);

                AV_STREAM_TYPE type = streamInfo.GetType();

                if (type == AV_STREAM_TYPE.VIDEO)
                {
                    // PtrToStructure copies the structure at the pointer returned by GetVideoInfo
                    // into a new managed CWSVideoInfo, which is then read field by field.
                    CWSVideoInfo sourceInfo = (CWSVideoInfo)Marshal.PtrToStructure(
                        streamInfo.GetVideoInfo(), typeof(CWSVideoInfo));

                    list[i] = new MediaVideoInfo(streamInfo, sourceInfo);
                }
            }
        }

        /// <summary>
        /// Deep-copies another video list; a null argument gives an empty list.
        /// </summary>
        public MediaVideoInfos(IMediaVideoInfos streamInfos)
        {
            int count = 0;

            if (streamInfos != null)
            {
                count = streamInfos.Count;
            }

            this.list = new MediaVideoInfo[count];

            for (int i = 0; i < count; i++)
            {
                list[i] = new MediaVideoInfo(streamInfos[i]);
            }
        }

        #region IMediaVideoInfos Members

        public int Count
        {
            get { return list.Length; }
        }

        /// <summary>
        /// This explicit implementation returns the same array element as the typed indexer, just
        /// viewed as IMediaStreamInfo.
        /// </summary>
        IMediaStreamInfo IMediaStreamInfos.this[int index]
        {
            get { return list[index]; }
        }

        public IMediaVideoInfo this[int index]
        {
            get { return list[index]; }
        }

        #endregion
    }

    public class MediaAudioInfos : MarshalByRefObject, IMediaAudioInfos, IMediaStreamInfos
    {
        private IMediaAudioInfo[] list;

        /// <summary>
        /// Works like the video list: slots are sized to the full source count, and only AUDIO
        /// items are filled, leaving any other slot null.
        /// </summary>
        public MediaAudioInfos(IStreamInfos streamInfos)
        {
            int count = 0;

            if (streamInfos != null)
            {
                count = streamInfos.GetCount();
            }

            this.list = new MediaAudioInfo[count];

            for (int i = 0; i < count; i++)
            {
                IStreamInfo streamInfo = streamInfos.GetItem(i);

                AV_STREAM_TYPE type = streamInfo.GetType();

                if (type == AV_STREAM_TYPE.AUDIO)
                {
                    // Copies the structure at the pointer returned by GetAudioInfo into a managed
                    // CWSAudioInfo.
                    CWSAudioInfo sourceInfo = (CWSAudioInfo)Marshal.PtrToStructure(
                        streamInfo.GetAudioInfo(), typeof(CWSAudioInfo));

                    list[i] = new MediaAudioInfo(streamInfo, sourceInfo);
                }
            }
        }

        /// <summary>
        /// Unlike the IStreamInfos constructor, this reads Count without a null check, so the
        /// argument must be non-null.
        /// </summary>
        public MediaAudioInfos(IMediaAudioInfos streamInfos)
        {
            int count = 0;

            count = streamInfos.Count;

            this.list = new MediaAudioInfo[count];

            for (int i = 0; i < count; i++)
            {
                list[i] = new MediaAudioInfo(streamInfos[i]);
            }
        }

        #region IMediaAudioInfos Members

        public int Count
        {
            get { return list.Length; }
        }

        IMediaStreamInfo IMediaStreamInfos.this[int index]
        {
            get { return list[index]; }
        }

        public IMediaAudioInfo this[int index]
        {
            get { return list[index]; }
        }

        #endregion
    }

    /// <summary>
    /// Subpicture streams of one program. Unlike the video and audio lists, every source item is
    /// wrapped whatever its type, so no slot stays null.
    /// </summary>
    public class MediaSubPicInfos : MarshalByRefObject, IMediaSubPicInfos, IMediaStreamInfos
    {
        private IMediaSubPicInfo[] list;

        /// <summary>
        /// A null source gives an empty list.
        /// </summary>
        public MediaSubPicInfos(IStreamInfos streamInfos)
        {
            int count = 0;

            if (streamInfos != null)
            {
                count = streamInfos.GetCount();
            }

            this.list = new MediaSubPicInfo[count];

            for (int i = 0; i < count; i++)
            {
                IStreamInfo info = streamInfos.GetItem(i);

                // When the item implements ISubPicStreamInfo, the language and subpicture type are
                // read directly from it; otherwise they are derived from the plain IStreamInfo.
                ISubPicStreamInfo subPicInfo = info as ISubPicStreamInfo;

                if (subPicInfo != null)
                {
                    list[i] = new MediaSubPicInfo(subPicInfo);
                }
                else
                {
                    list[i] = new MediaSubPicInfo(info);
                }
            }
        }

        /// <summary>
        /// Reads Count without a null check, so the argument must be non-null.
        /// </summary>
        public MediaSubPicInfos(IMediaSubPicInfos streamInfos)
        {
            int count = 0;

            count = streamInfos.Count;

            this.list = new MediaSubPicInfo[count];

            for (int i = 0; i < count; i++)
            {
                list[i] = new MediaSubPicInfo(streamInfos[i]);
            }
        }

        #region IMediaSubPicInfos Members

        public int Count
        {
            get { return list.Length; }
        }

        IMediaStreamInfo IMediaStreamInfos.this[int index]
        {
            get { return list[index]; }
        }

        public IMediaSubPicInfo this[int index]
        {
            get { return list[index]; }
        }
        #endregion
    }

    /// <summary>
    /// Base for the video and audio stream classes. The protected setters let a derived class
    /// adjust the common values after the base constructor has run.
    /// </summary>
    public class MediaStreamInfo : MarshalByRefObject, IMediaStreamInfo
    {
        /// <summary>
        /// Copies the common values from the source stream; GetName becomes CodecName and
        /// GetDescription becomes CodecDescription.
        /// </summary>
        public MediaStreamInfo(IStreamInfo streamInfo)
        {
            Id = streamInfo.GetID();
            FourCC = streamInfo.GetFourCC();
            CodecName = streamInfo.GetName();
            CodecDescription = streamInfo.GetDescription();
            Bitrate = streamInfo.GetBitRate();
            Length = streamInfo.GetLength();
        }

        public MediaStreamInfo(IMediaStreamInfo streamInfo)
        {
            Id = streamInfo.Id;
            FourCC = streamInfo.FourCC;
            CodecName = streamInfo.CodecName;
            CodecDescription = streamInfo.CodecDescription;
            Bitrate = streamInfo.Bitrate;
            Length = streamInfo.Length;
        }

        #region IMediaStreamInfo Members
        public int Id
        {
            get;
            protected set;
        }

        public uint FourCC
        {
            get;
            protected set;
        }

        public string CodecName
        {
            get;
            protected set;
        }

        public string CodecDescription
        {
            get;
            protected set;
        }

        public int Bitrate
        {
            get;
            protected set;
        }

        public double Length
        {
            get;
            protected set;
        }
        #endregion
    }

    /// <summary>
    /// Adds picture dimensions, frame data, the aspect values xratio and yratio, compression and
    /// capability flags to the common stream values.
    /// </summary>
    public class MediaVideoInfo : MediaStreamInfo, IMediaVideoInfo
    {
        /// <summary>
        /// The common values come from streamInfo through the base constructor, and the video
        /// values from the structure copied by MediaVideoInfos.
        /// </summary>
        public MediaVideoInfo(IStreamInfo streamInfo, CWSVideoInfo source)
            : base(streamInfo)
        {
            Width = source.Width;
            Height = source.Height;
            FrameRate = source.FrameRate;
            TotalFrames = source.TotalFrames;
            xratio = source.xratio;
            yratio = source.yratio;
            Compression = source.Compression;
            BitsDepth = source.BitsDepth;
            CapsFlag = source.CapsFlag;
        }

        /// <summary>
        /// Copies another video stream's values one by one, so the two objects share nothing.
        /// </summary>
        public MediaVideoInfo(IMediaVideoInfo streamInfo)
            : base(streamInfo)
        {
            Width = streamInfo.Width;
            Height = streamInfo.Height;
            FrameRate = streamInfo.FrameRate;
            TotalFrames = streamInfo.TotalFrames;
            xratio = streamInfo.xratio;
            yratio = streamInfo.yratio;
            Compression = streamInfo.Compression;
            BitsDepth = streamInfo.BitsDepth;
            CapsFlag = streamInfo.CapsFlag;
        }

        #region IMediaVideoInfo Members
        public int Width
        {
            get;
            private set;
        }

        public int Height
        {
            get;
            private set;
        }

        public double FrameRate
        {
            get;
            private set;
        }

        public int TotalFrames
        {
            get;
            private set;
        }

        public int xratio
        {
            get;
            private set;
        }

        public int yratio
        {
            get;
            private set;
        }

        public uint Compression
        {
            get;
            private set;
        }

        public int BitsDepth
        {
            get;
            private set;
        }

        public MEDIA_CAPABILITIES CapsFlag
        {
            get;
            private set;
        }
        #endregion
    }

    /// <summary>
    /// Adds sample format and capability flags to the common stream values.
    /// </summary>
    public class MediaAudioInfo : MediaStreamInfo, IMediaAudioInfo
    {
        /// <summary>
        /// The common values come from streamInfo, and the sample values from the structure copied
        /// by MediaAudioInfos.
        /// </summary>
        public MediaAudioInfo(IStreamInfo streamInfo, CWSAudioInfo source) :
            base(streamInfo)
        {
            SampleRate = source.SampleRate;
            Channels = source.Channels;
            BitSperSample = source.BitSperSample;
            ByteSperSecond = source.ByteSperSecond;
            CapsFlag = source.CapsFlag;
        }

        public MediaAudioInfo(IMediaAudioInfo streamInfo) :
            base(streamInfo)
        {
            SampleRate = streamInfo.SampleRate;
            Channels = streamInfo.Channels;
            BitSperSample = streamInfo.BitSperSample;
            ByteSperSecond = streamInfo.ByteSperSecond;
            CapsFlag = streamInfo.CapsFlag;
        }

        #region IMediaAudioInfo Members

        public int SampleRate
        {
            get;
            private set;
        }

        public int Channels
        {
            get;
            private set;
        }

        public int BitSperSample
        {
            get;
            private set;
        }

        public int ByteSperSecond
        {
            get;
            private set;
        }

        public MEDIA_CAPABILITIES CapsFlag
        {
            get;
            private set;
        }
        #endregion
    }

    /// <summary>
    /// Does not derive from MediaStreamInfo and sets its own values. Bitrate and Length are always
    /// 0, whichever constructor is used.
    /// </summary>
    public class MediaSubPicInfo : MarshalByRefObject, IMediaSubPicInfo
    {
        /// <summary>
        /// For a plain stream source, CodecName takes GetDescription, CodecDescription stays null,
        /// and the language comes from GetLanguageDesc.
        /// </summary>
        public MediaSubPicInfo(IStreamInfo streamInfo)
        {
            Id = streamInfo.GetID();
            FourCC = streamInfo.GetFourCC();
            CodecName = streamInfo.GetDescription();
            Bitrate = 0;
            Length = 0;
            Language = streamInfo.GetLanguageDesc();

            // Any stream type other than SUBPIC_EXTERNAL ends up as Internal, including types that
            // are not subpicture types at all.
            switch (streamInfo.GetType())
            {
                case AV_STREAM_TYPE.SUBPIC_INTERNAL:
                    {
                        SubPicType = Syromex.Multimedia.SubPicType.Internal;
                    }
                    break;
                case AV_STREAM_TYPE.SUBPIC_EXTERNAL:
                    {
                        SubPicType = Syromex.Multimedia.SubPicType.External;
                    }
                    break;
                default:
                    {
                        SubPicType = Syromex.Multimedia.SubPicType.Internal;
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes the language and subpicture type directly from the richer interface.
        /// CodecDescription stays null, as with the plain stream constructor.
        /// </summary>
        public MediaSubPicInfo(ISubPicStreamInfo streamInfo)
        {
            Id = streamInfo.GetID();
            FourCC = streamInfo.GetFourCC();
            CodecName = streamInfo.GetDescription();
            Bitrate = 0;
            Length = 0;
            Language = streamInfo.GetLanguage();
            SubPicType = streamInfo.GetSubPicType();
        }

        /// <summary>
        /// The only constructor that fills CodecDescription. Bitrate and Length are reset to 0
        /// rather than copied from the source.
        /// </summary>
        public MediaSubPicInfo(IMediaSubPicInfo streamInfo)
        {
            Id = streamInfo.Id;
            FourCC = streamInfo.FourCC;
            CodecName = streamInfo.CodecName;
            CodecDescription = streamInfo.CodecDescription;
            Bitrate = 0;
            Length = 0;
            Language = streamInfo.Language;
            SubPicType = streamInfo.SubPicType;
        }

        #region IMediaSubPicInfo Members

        public int Id
        {
            get;
            private set;
        }

        public uint FourCC
        {
            get;
            private set;
        }

        public string CodecName
        {
            get;
            private set;
        }

        public string CodecDescription
        {
            get;
            private set;
        }

        public int Bitrate
        {
            get;
            private set;
        }

        public double Length
        {
            get;
            private set;
        }

        public SubPicType SubPicType
        {
            get;
            private set;
        }

        public string Language
        {
            get;
            private set;
        }
        #endregion
    }
}
