/*
 * Async operation handles that add a typed response to the task interfaces: IQ responses for one
 * and message responses for the other.
 */
using System;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
	internal interface IIQAsyncResult : IAsyncTask, IAsyncResult, IAsyncTaskEvents, ISyncTaskEvents, IDisposable
	{
        IQResponseEventArgs Response { get; }
	}

    internal interface IMsgAsyncResult : IAsyncTask, IAsyncResult, IAsyncTaskEvents, ISyncTaskEvents, IDisposable
    {
        MsgResponseEventArgs Response { get; }
    }
}
