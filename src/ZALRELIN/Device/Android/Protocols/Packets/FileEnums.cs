using System;
using System.Xml.Serialization;

using ZALRELIN.Device.VirtualFS;

namespace ZALRELIN.Device.Android.Protocols.Packets {
	/// <summary>
	/// Values are not all single bits. For example, write is 0x11, which equals read | add, so
	/// masking cannot separate commands. XML writes the member names, so renaming a member changes
	/// the text that is sent.
	/// </summary>
	[Serializable]
	public enum FileAction {
		none = 0,
		add = 0x00000001,
		remove = 0x00000002,
		update = 0x00000004,
		dir = 0x00000008,
		read = 0x00000010,
		write = 0x00000011,
		path = 0x00000012,
		rename = 0x00000014,
		create = 0x00000018,
		terminate = 0x00000020,
		del = 0x00000021,
		prop = 0x00000022,
		length = 0x00000023,
		thumbnail = 0x00000024,
		bind = 0x00000025,
		unbind = 0x00000026,
		md5 = 0x00000028,
		seek = 0x00000029,
		copy = 0x00000030,
		move = 0x00000031,
		search = 0x00000032,
		updateid = 0x00000033,
		mmspart = 0x00000034,
		bindmms = 0x00000035,
		initmms = 0x00000036,
		receivefile = 0x00000037
	}
	
	/// <summary>
	/// XML text is the member name. none has the value 0.
	/// </summary>
	[Serializable]
	public enum FileSearchOption {
		[System.Reflection.Obfuscation()]
		none,
		[System.Reflection.Obfuscation()]
		file,
		[System.Reflection.Obfuscation()]
		dir,
		[System.Reflection.Obfuscation()]
		all
	}
	
	/// <summary>
	/// Values start at 1, so a default 0 matches no member.
	/// </summary>
	[Serializable]
	public enum FileStreamMode {
		read = 1,
		write = 2,
		create = 3
	}
};
