/*
 * Classifies frame data as compressed, uncompressed, or control information.
 */
namespace Syromex.Multimedia
{
	public enum FRAME_DATA_TYPE{
		Compress,
		UnCompress,
		Control
	} 
}
