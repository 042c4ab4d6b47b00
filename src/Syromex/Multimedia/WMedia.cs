/*
 * Interop declarations for art-text items and an audio source interface. The Unicode structs embed
 * fixed 64-character strings inline, and ARTTEXTITEM places a TEXTITEM first, followed by its
 * ARTTEXTPARAM.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia
{
	public delegate void AGILE_METADATA_RELEASE_API(AgileMetaDataInfo metaInfo);

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct ARTTEXTINFO
	{
		public IntPtr 							hInst;
		/// <summary>
		/// ByValTStr with Unicode reserves 64 wide characters inline; longer strings are truncated
		/// so the terminating null still fits.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string  szArtID;		
		public UInt32 							uBmpID;		
		public UInt32							dwReserve;		
	};

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct ARTTEXTITEM
	{
		public TEXTITEM							txtBase; // base class object
		public ARTTEXTPARAM						artTxtParam;		
	};

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct ARTTEXTPARAM 
	{		
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=64)]
		public string							strArtID;
		public int								nParam1;
		public int								nParam2;
		public int								nParam3;
		public int								nParam4;
		public int								nParam5;
		public double							dParam6;
		public double							dParam7;
	};
	
	public interface IAudioSource
	{
		//IAudioSource音频源
		IMediaStream AudioStream { get; }
	}
}
