/*
 * Creates converter instances through the remoting helper, naming a host executable and the
 * RemoteMediaConverter type. Also defines the clip window that Start uses.
 */
using System;
using System.Runtime.InteropServices;
using Syromex.Remoting;

namespace Syromex.Multimedia.Converter
{
	public static class RemoteMediaConverterHelper
	{
		public static IRemoteMediaConverter CreateInstance()
		{
			return CreateInstance(RegistrationConnectionType.SingleUse);
		}

		public static IRemoteMediaConverter CreateInstance(RegistrationConnectionType connectionType)
		{
			return (IRemoteMediaConverter)RemotingHelper.CreateRemotingInstance("SolroTor.exe", typeof(RemoteMediaConverter), connectionType);
		}
	}

	/// <summary>
	/// Serializable, so it crosses the remoting boundary by value. A Length of 0 or less makes
	/// Start convert the whole input.
	/// </summary>
	[Serializable]
	public struct EncodeClipTime
	{
		public double Start;
		public double Length;
		public EncodeClipTime(double start, double length)
		{
			Start = start;
			Length = length;
		}
	}

}
