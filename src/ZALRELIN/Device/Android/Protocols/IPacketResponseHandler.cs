/*
 * Contracts for handlers that receive XML response nodes and carry an Id and a cancelled flag, and
 * for items whose integer id can be remapped.
 */
using System;
using System.Xml;

namespace ZALRELIN.Device.Android.Protocols
{
    internal interface IRemapIntIdItem
    {
        void RemapId(int oldId, int newId);
    }

    internal interface IPacketResponseHandler : IDisposable
    {
        bool OnResponse(object sender, XmlElement Node);

        string Id { get; }

        bool IsCancelled { get; }
    }
}
