using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.IOS.COM
{
	/// <summary>
	/// The iTunesCDB Interface.
	/// </summary>
	[ComImport, Guid("279297D7-16A7-4C1E-AE13-139073D93F5D"), InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
	internal interface iTunesCDB
	{

		/**************************************************************************
		/* Function:	get *buf, *length size
		/* Description: 
		/* @[out] byte* buffer param, is a pointer to the address point of *buf, 
		/* @ /[out]  unit length param, is a pointer to the address point of *length
		/* @ /* See
		/* 
		/***************************************************************************/
		[PreserveSig]	
		int PrintfSize([Out] out int size);

		/**************************************************************************
		/* Function:	装入用C#动态申请的Buffer
		/* Description: 
		/* @[In,MarshalAs(UnmanagedType.LPArray)] byte[] buffer 要写入的Buffer
		/* @ /[In] uint length 写入的长度
		/* @ /* See
		/* 
		/***************************************************************************/
		[PreserveSig]	
		int Printf(
			[In,Out,MarshalAs(UnmanagedType.LPArray)] byte[] buffer , 
			[In] int size);


		/**************************************************************************
		/* Function:	Parse data pointed by byte *buf, unit length
		/* Description: 
		/* @[In]byte* buffer param, is a pointer to the address point  of source *buf, 
		/* @ /[In]  unit length param, is a pointer to the address point  of source *length
		/* @[In] is an enum of CDBVersion , now it includs iPod 1 bit and iOS 1000 bit, you should give it explicitly
		/* @[In] n3p db? 1 : nike+ db
		/* See
		/* 
		/***************************************************************************/
		[PreserveSig]	
		int Parse(
			[In,MarshalAs(UnmanagedType.LPArray,SizeParamIndex=2)] byte[] buffer , 
			[In] int size , iTunesCDBVersion cdbVersion,  [In] int itunescdb);

		/**************************************************************************
		/* Function:	write size
		/* Description: 
		/* @[Out] int: pointer to the address point of *(param)  
		/* @[In] byte const* buf: unit length param, is a pointer to the address point  of source *length
		/* @[In] int length: pointer to the address point of *(param) 
		/* @[In] int HashVersion: version of hash
		/***************************************************************************/
		[PreserveSig]	
		int WriteSize(
			[In,MarshalAs(UnmanagedType.BStr)] string uniqueDeviceId,
			[In] HashVersion hashVersion,
			[Out] out int size);

		/**************************************************************************
		/* Function:	접아쉥맡wite돨shuju，寮츱痰source->length，source->buf
		/* Description: 
		/* @[out] byte*: pointer to the address point of *(param) 
		/* @ /[out]  int: pointer to the address point of *(param) 
		/* @/* @[in] int hashVersion version of hash
		/***************************************************************************/
		[PreserveSig]	
		int Write([In] int HashVersion,[In,Out,MarshalAs(UnmanagedType.LPArray)] byte[] buffer,
			[In] int size);

		[PreserveSig]	
		int AddAlbumList(
			[In] long pid, 
			[In] int kind,
			[In] int artwork_starus , 
			[In] long artworkItemId);

		[PreserveSig]	
		int AddAlbumListName(
			[In] long pid, 
			[In] int type,
			[In, MarshalAs(UnmanagedType.BStr)] string name);

		[PreserveSig]	
		int DelAlbumList (
			[In] long pid);

		[PreserveSig]	
		int AddArtistList(
			[In] long pid);

		[PreserveSig]	
		int AddArtistListName(
			[In] long pid,
			[In, MarshalAs(UnmanagedType.BStr)] string name);

		[PreserveSig]	
		int DelArtistList(
			[In] long pid);

		/// <summary>
		/// Many fields are passed by position, so the argument order must match the native method
		/// exactly.
		/// </summary>
		[PreserveSig]	
		int AddList(
			[In] long pid, 
			[In] ListType nodeType,
			[In] int extension,
			[In] int extensionId, 
			[In] int modifiedTime, 
			[In] int size, 
			[In] int length, 
			[In] int trackNumber, 
			[In] int year, 
			[In] int bitRate, 
			[In] int sampleRate, 
			[In] int dataAdded, 
			[In] int hasArtWork,
			[In] int codingType, 
			[In] int movieFileFlag, 
			[In] int category , 
			[In] int dateReleased,
			[In] int ArtworkID , 
			[In] int ArtworkSize);

		[PreserveSig]	
		int EditListName(
			[In] long pid, 
			[In] ListType nodeType ,
			[In] int type,
			[In, MarshalAs(UnmanagedType.BStr)] string name);

		[PreserveSig]	
		int AddListName(
			[In] long pid, 
			[In] ListType nodeType ,
			[In] int type,
			[In, MarshalAs(UnmanagedType.BStr)] string name);

		[PreserveSig]	
		int DelList(
			[In] long pid , 
			[In] ListType nodeType);

		[PreserveSig]	
		int GetDefaultPlayListPid(	
			[Out] out long pid);

		[PreserveSig]	
		int GetPlayListCount(
			[Out] out int size);

		/// <summary>
		/// index runs from 0 up to the count from GetPlayListCount.
		/// </summary>
		[PreserveSig]	
		int GetPlayListPid(
			[In] int index ,
			[Out] out long pid);

		[PreserveSig]	
		int GetPlayList(
			[In] long pid ,
			[Out] out int isMasterPlaylistflag ,
			[Out] out int listSortOrder ,
			[Out] out int podcastFlag ,
			[Out] out int groupFlag ,
			[Out] out long parent_pid ,
			[Out] out int timeStamp1 ,
			[Out] out int distinguished ,
			[Out] out int isUserFlag ,
			[Out] out int timeStamp2 ,
			[In, Out, MarshalAs(UnmanagedType.BStr)] ref string name ,			
			[Out] out int itemCount , 
			[Out] out int issmart);

		[PreserveSig]	
		int EditPlayListName(
			[In] long pid , 
			[In, MarshalAs(UnmanagedType.BStr)] string name);

		[PreserveSig]	
		int GetPlayListItemCount(
			[In] long pid,
			[Out] out int count);

		/// <summary>
		/// index runs from 0 up to the count from GetPlayListItemCount.
		/// </summary>
		[PreserveSig]	
		int GetPlayListItem(
			[In] long pid,
			[In] int index ,
			[Out] out long item_pid);

		[PreserveSig]	
		int AddPlayList(
			[In] long pid, 
			[In] int isMasterPlaylistflag,
			[In] int IsSmart,
			[In] int listSortOrder, 
			[In] int podcastFlag, 
			[In] int groupFlag, 
			[In] long parent_pid, 
			[In] int timeStamp1, 
			[In] int distinguished, 
			[In] int isUserFlag, 
			[In] int timeStamp2, 
			[In, MarshalAs(UnmanagedType.BStr)] string name);

		[PreserveSig]	
		int DelPlayList(
			[In] long pid);

		[PreserveSig]	
		int AddPlayListItem(
			[In] long pid,
			[In] long itemId);

		[PreserveSig]	
		int DelPlayListItem(
			[In] long pid, [In] long itemId);

		/// <summary>
		/// Sizing call for GetCBK: it computes the output size from the given buffer and the device
		/// id.
		/// </summary>
		[PreserveSig]	
		int GetCBKSize(
			[In, MarshalAs (UnmanagedType.LPArray)] byte[] buffer , 
			[In] int length , 
			[In, MarshalAs (UnmanagedType.BStr)] string uniqueDevId,
			[Out] out int size  , 
			[In] int HashVersion);

		[PreserveSig]	
		int GetCBK(
			[In,MarshalAs (UnmanagedType.LPArray)] byte[] buffer , 
			[In] int length);

		/// <summary>
		/// The return value is the count, not a status code.
		/// </summary>
		[PreserveSig]	
		int GetMediaTypeCount(int MediaType );

		/// <summary>
		/// Returns the count directly.
		/// </summary>
		[PreserveSig]	
		int GetMediaCounts(
			);

		/// <summary>
		/// nIndex is below the value returned by GetMediaCounts.
		/// </summary>
		[PreserveSig]	
		int GetMediaTrack(
			 [In] int nIndex, 
			 [Out] out MEDIA mhod_track, 
			[Out, MarshalAs(UnmanagedType.BStr)]out  string strother);

		[PreserveSig]	
		int GetAblumArtworkpid(
			[In] long id2, 
			[Out] out long artworkpid);

		[PreserveSig]	
		int ModifyMediaPlayOrder(
			[In] long pid , 
			[In] int nType, 
			[In,MarshalAs(UnmanagedType.LPArray)] byte[] buffer);

		[PreserveSig]	
		int GetSmartCriteria(
			[In] long pid ,
			[In] int IsSmart , 
			[Out, MarshalAs(UnmanagedType.BStr)] out string SmartCriteria);

		/***************************************************************************/
		/* 进行数据库的初始化工作，在默认路径下创建cbk db。或载入db文件
		/* 初始化后，就可以进行记录修复或新建db工作。
		/* 主要的预定义操作有
		/* 1.Create db object 
		/* 2.OpenDB(CDBPath)
		/* 3.Parse			-- 提供二进制的数据，初始化db
		/* 4.repair			-- 修复数据库
		/* 5.write			-- 输出数据库
		/* 6.close			-- 销毁对象，释放内存
		/***************************************************************************/
		[PreserveSig]	
		int CreateNewiTunesCDB(iTunesCDBVersion iOSiPod,DevType ntype);

		[PreserveSig]	
		int GetMediaTrackByPid(
			[In] long pid , 
			[Out] out MEDIA track);

		/// <summary>
		/// nType picks the field, as a CDBMediaHeadSign value.
		/// </summary>
		[PreserveSig]	
		int EditMediaHeadTag(
			[In] long pid ,
			[In] ListType NodeType,
			[In] int nType , 
			[In] long newInfo);

		/// <summary>
		/// Frees native buffers held from earlier Printf or Write calls.
		/// </summary>
		[PreserveSig]
		int ReleaseBuffer();

		//存储sql到指定的文件，其实sql到其他媒体库都可以
		[PreserveSig]
		int CreateiPodNanoSQLite([In, MarshalAs(UnmanagedType.BStr)] string saveDir,DevType ntype);
	}
}
