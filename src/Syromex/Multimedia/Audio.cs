/*
 * Describes a raw audio frame's format and data buffer for interop, plus a COM-visible
 * interpolation-mode enum.
 */
using System;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
	public struct AudioFrame {
		public int nSampleRate;
		public int nChannels;
		public int nBitsPerSample;
		public IntPtr pData;
		public int nBytes;
		public int nBufSize;
	};	

	[ComVisible(true)]
	public enum AudioInterpolation
	{ 
		SimpleLinear = 0,	
		QuadraticLinear
	};
}
