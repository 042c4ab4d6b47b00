using System;
using System.Runtime.InteropServices;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia
{
	/// <summary>
	/// Something that gives a video stream: a decoder or a filter over one.
	/// </summary>
	public interface IVideoSource
	{
		IMediaStream VideoStream { get; }
	}

	/// <summary>
	/// Something that gives both a video and an audio stream, such as a decoder.
	/// </summary>
	public interface IMediaSource : IVideoSource, IAudioSource
	{
	}

	/// <summary>
	/// Information about one stream of a media file.
	/// </summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("5E0B1C44-7A31-4E2C-9C3B-2B7D5F0E1A61")]
	public interface IMediaStreamInfo
	{
		int Id { get; }

		uint FourCC { get; }

		string CodecName { get; }

		string CodecDescription { get; }

		int Bitrate { get; }

		double Length { get; }
	}

	/// <summary>
	/// Streams of one kind in a program, by index.
	/// </summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("1B2C3D4E-5F60-4718-8293-A4B5C6D7E8F2")]
	public interface IMediaStreamInfos
	{
		int Count { get; }

		IMediaStreamInfo this[int index] { get; }
	}

	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("7C3A9E15-2B64-4D7F-A1C8-3E5F7B9D1C03")]
	public interface IMediaVideoInfo : IMediaStreamInfo
	{
		int Width { get; }

		int Height { get; }

		double FrameRate { get; }

		int TotalFrames { get; }

		/// <summary>
		/// The picture's display ratio, xratio:yratio.
		/// </summary>
		int xratio { get; }

		int yratio { get; }

		uint Compression { get; }

		int BitsDepth { get; }

		MEDIA_CAPABILITIES CapsFlag { get; }
	}

	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("2D4F6A83-9C1E-4B5D-8E7F-1A3C5E7F9B14")]
	public interface IMediaVideoInfos : IMediaStreamInfos
	{
		new IMediaVideoInfo this[int index] { get; }
	}

	/// <summary>
	/// A subtitle track.
	/// </summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("9A8B7C6D-5E4F-4321-B0A9-8C7D6E5F4A25")]
	public interface IMediaSubPicInfo : IMediaStreamInfo
	{
		SubPicType SubPicType { get; }

		string Language { get; }
	}

	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("3F5E7D9B-1A2C-4E6B-9D8F-0B2D4F6A8C36")]
	public interface IMediaSubPicInfos : IMediaStreamInfos
	{
		new IMediaSubPicInfo this[int index] { get; }
	}

	/// <summary>
	/// The programs of a media file, by index.
	/// </summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("6B8D0F21-3C5E-4A7B-8F9D-2C4E6A8B0D47")]
	public interface IMediaProgramInfos
	{
		int Count { get; }

		IMediaProgramInfo this[int index] { get; }
	}
}
