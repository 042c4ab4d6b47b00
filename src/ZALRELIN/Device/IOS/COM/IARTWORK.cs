/*
 * Declares the COM interface for an artwork database held in memory. Whole-buffer methods (Parse,
 * Printf, Write) take a byte array together with its length. The other methods add, look up or
 * remove entries keyed by an int id, a long pid and a correlation id. PreserveSig on each method
 * makes it return the native integer status instead of throwing, so callers have to check that
 * value.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM
{
	/// <summary>
	/// The IArtWork Interface.   以下为Photo库 提供操作图片信息的接口
	/// </summary>
	[ComImport, Guid("43710BF4-1932-4D5B-A3EB-786E7B9CC3C8"), InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IArtWork
	{
		[PreserveSig]
		int GetPrintfSize(out int size);

		/// <summary>
		/// In/Out marshalling lets the bytes the native side writes land in the caller's array;
		/// size tells the native side how many bytes the array holds.
		/// </summary>
		[PreserveSig]
		int Printf(
			[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] buffer , 
			[In] int size);

		/// <summary>
		/// Parse marshals the array In only, so the native side reads it and nothing is copied
		/// back.
		/// </summary>
		[PreserveSig]
		int Parse(
			[In, MarshalAs(UnmanagedType.LPArray)] byte[] buffer , 
			[In] int size);

		[PreserveSig]
		int Write(
			[In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] buffer,
			[In] int size);

		[PreserveSig]	
		int GetSize(out int size);

		[PreserveSig]	
		int GetCount(out int count);

		[PreserveSig]	
		int GetMaxID(
			[Out] out int id);

		[PreserveSig]	
		int GetPidID(int index ,out long pid , out int id);

		[PreserveSig]	
		int Add(
			[In] long pid , 
			[In] int id , 
			[In] int size);

		[PreserveSig]	
		int Del(
			[In] int id);

		/// <summary>
		/// Returns nine int outputs plus a BSTR name, which the marshaller turns into a managed
		/// string.
		/// </summary>
		[PreserveSig]	
		int GetIthmb(
			[In] int id , 
			[In] int correlationId , 
			[Out] out int IthmbOffset ,
			[Out] out int ImageSize ,
			[Out] out int VerticalPadding ,
			[Out] out int HorizontalPadding ,
			[Out] out int ImageHeight ,
			[Out] out int ImageWidth ,
			[Out] out int MaxImageSize ,
			[Out, MarshalAs(UnmanagedType.BStr)] out String name);

		[PreserveSig]	
		int AddIthmb(
			[In] int id ,
			[In] int correlationId ,
			[In] int IthmbOffset ,
			[In] int ImageSize ,
			[In] int VerticalPadding ,
			[In] int HorizontalPadding ,
			[In] int ImageHeight ,
			[In] int ImageWidth ,
			[In] int MaxImageSize ,
			[In, MarshalAs(UnmanagedType.BStr)] String name);

		[PreserveSig]
		int AddDone(
			[In] int id);

		[PreserveSig]	
		int GetMhifSize(
			[Out] out int size);

		[PreserveSig]	
		int GetMhifValue(
			[In] int index ,
			[Out] out int correlationId ,
			[Out] out int imageSize);

		/// <summary>
		/// Same outputs as GetIthmb, but the entry is found by the 64-bit pid instead of the int
		/// id.
		/// </summary>
		[PreserveSig]	
		int GetIthmbByTrackPid(
			[In] long pid ,
			[In] int correlationId ,
			[Out] out int IthmbOffset ,
			[Out] out int ImageSize ,
			[Out] out int VerticalPadding ,
			[Out] out int HorizontalPadding ,
			[Out] out int ImageHeight ,
			[Out] out int ImageWidth , 
			[Out] out int MaxImageSize ,
			[Out, MarshalAs(UnmanagedType.BStr)] out String name);

		[PreserveSig]	
		int GetOffset(
			[In] int ID ,
			[In] int CorrelationID ,
			[Out] out int IthmbOffset);

		[PreserveSig]	
		int ModifyOffset(
			[In] int CorrelationID ,
			[In] int offset);

		[PreserveSig]	
		int GetIDByPid(
			[In] long pid ,
			[Out] out int ID);

		[PreserveSig]	
		int AddMhif(
			[In] int CorrelationID ,
			[In] int ImageSize);
		[PreserveSig]	
		int GetArtworkIDCorrIDImageSize(
			[In] int ArtworkID ,
			[In] int CorrelationID ,
			[Out] out int ImageSize);
	}
}
