/*
 * Routes each received XML packet to the handlers registered under XPath keys. Dispatch queues the
 * node on the thread pool. The worker thread then, under the lock, collects every handler whose
 * key selects a node in the packet's owner document. It releases the lock and calls each collected
 * handler in turn. Exceptions from one handler are traced and do not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Diagnostics;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols {
	internal class PacketDispatcher {
		private Dictionary<string, ReceivePacketHandler> handlers;

		public PacketDispatcher() {
			handlers = new Dictionary<string, ReceivePacketHandler>();
		}

		public void AddHandler(string key, ReceivePacketHandler handler) {
			lock (handlers) {
				// Registering an existing key replaces its handler instead of throwing.
				if (handlers.ContainsKey(key)) {
					handlers.Remove(key);
				}
				handlers.Add(key, handler);
			}
		}

		public bool RemoveHandler(string key) {
			lock (handlers) {
				return handlers.Remove(key);
			}
		}

		public void Dispatch(XmlElement Node) {
			ThreadPool.QueueUserWorkItem(Dispatch, Node);
		}

		private void Dispatch(Object state) {
			XmlElement node = (XmlElement)state;
			List<ReceivePacketHandler> targets = new List<ReceivePacketHandler>();

			lock (handlers) {
				XmlDocument doc = node.OwnerDocument;
				foreach (KeyValuePair<string, ReceivePacketHandler> pair in handlers) {
					// Each key is an XPath evaluated against the whole owner document, not only
					// this element, so one packet can match several handlers.
					if (doc.SelectSingleNode(pair.Key) != null) {
						targets.Add(pair.Value);
					}
				}
			}

			// The handlers run outside the lock and from a copied list, so a handler may add or
			// remove handlers. Order follows dictionary enumeration, which is unspecified.
			foreach (ReceivePacketHandler receiver in targets) {
				try {
					receiver.Invoke(this, node);
				}
				catch (Exception ex) {
					Trace.WriteLine(ex.Message);
				}
			}
		}

		public bool ContainsHandler(string key) {
			return handlers.ContainsKey(key);
		}
	}
}
