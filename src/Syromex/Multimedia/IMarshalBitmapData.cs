/*
 * COM interface with a fixed GUID that carries a bitmap's dimensions, stride, pixel format code
 * and pixel bytes.
 */
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("BAEFC441-CD79-48b8-9275-ADCCBA0D6392")]
	public interface IMarshalBitmapData 
	{
		int Width { get ; set ; }
		int Height { get ; set ; }
		int Stride { get ; set ; }
		int PixelFormat { get ; set ; }
		int Reserved { get ; set ; }
		byte[] Bits  { get ; set ; }
	} 
}
