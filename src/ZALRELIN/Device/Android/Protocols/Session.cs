/*
 * Runs an XML-stream session with a device over one TCP connection. A read thread parses the
 * incoming stream, where one outer session element wraps the packets, and queues each complete
 * top-level child element. A dispatch thread drains that queue. It routes elements that carry an
 * id attribute to the pending request registered under that id, then passes every element to the
 * dispatcher and to ReceivePacket subscribers. A send thread drains a shared send queue and writes
 * a heartbeat comment when idle. Connect must succeed before anything can be queued, and
 * StartSession then opens the outer element; WaitSessionStart blocks until the device's own
 * opening tag arrives.
 */
namespace ZALRELIN.Device.Android.Protocols
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using System.Xml;

	using ZALRELIN.Configuration;
	using ZALRELIN.Device;
	using ZALRELIN.Device.Android.Protocols.Packets;

	/// <summary>
	/// Holds one connection at a time. Each successful Connect starts a fresh send thread, and a
	/// fresh read thread if none is recorded. The dispatch thread is reused while it is alive, so
	/// it survives a port redirect.
	/// </summary>
	internal class Session : SessionBase, IDisposable
	{
		/// <summary>
		/// Attribute name looked for on the device's opening session tag. An integer value there
		/// makes the session reconnect to that port instead of starting.
		/// </summary>
		private const string PortNodeName = "port";

		/// <summary>
		/// Null while disconnected. IsConnected is derived from this client and its Connected flag.
		/// </summary>
		private TcpClient tcpClient;
		private int sendTimeout;
		private Thread readThread;
		private Thread sendThread;
		private Thread dispatchThread;
		/// <summary>
		/// Wakes the send thread when an item is queued or on DisConnect. Otherwise its wait times
		/// out at the heartbeat interval.
		/// </summary>
		private AutoResetEvent sendRequestEvent;
		/// <summary>
		/// Set after each item is flushed and on DisConnect. WaitSendDone waits on it repeatedly
		/// because a signal may belong to another item.
		/// </summary>
		private AutoResetEvent sendCompletedEvent;
		/// <summary>
		/// The send thread waits on this for up to 20 seconds before each write and sets it again
		/// right after, so one signal keeps later writes flowing.
		/// </summary>
		private AutoResetEvent receiveEvent;
		/// <summary>
		/// Wakes the dispatch thread after OnReceivePacket queues an element, and on a full
		/// DisConnect so the thread can exit.
		/// </summary>
		private AutoResetEvent dispatchEvent;
		/// <summary>
		/// Set by OnBeginSession, by CancelConnect and by a full DisConnect; WaitSessionStart
		/// blocks on it.
		/// </summary>
		private AutoResetEvent startSessionEvent;
		private SendQueue sendQueue;
		private ReceiveQueue receiveQueue;
		/// <summary>
		/// Pending requests keyed by packet id. Every access locks its SyncRoot, because the send
		/// thread, the dispatch thread and thread-pool workers all touch it.
		/// </summary>
		private PacketResponseHandlers iqhandlers;
		private PacketDispatcher packetDispatcher;
		/// <summary>
		/// Result of the last Connect. It lets DisConnect still tear down and raise OnDisconnect
		/// once after the socket itself already reports closed.
		/// </summary>
		private bool isConnected;
		/// <summary>
		/// Environment.TickCount of the last node read at session level, read by IsReceiving.
		/// </summary>
		private int lastReceiveTick;
		internal string DeviceSN;
		/// <summary>
		/// Milliseconds the send thread may stay idle before it writes a heartbeat.
		/// </summary>
		private int heartBeatInterval = 30000;

		public Session()
		{
			this.iqhandlers = new PacketResponseHandlers();
			this.packetDispatcher = new PacketDispatcher();
			this.sendQueue = new SendQueue();
			this.receiveQueue = new ReceiveQueue();			
			this.sendRequestEvent = new AutoResetEvent(false);
			this.sendCompletedEvent = new AutoResetEvent(false);
			this.startSessionEvent = new AutoResetEvent(false);
			this.receiveEvent = new AutoResetEvent(false);
			this.dispatchEvent = new AutoResetEvent(false);
		}

		/// <summary>
		/// Clears both queues and sets the events so threads blocked on them wake, then runs a full
		/// DisConnect.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.sendQueue.Clear();
				this.receiveQueue.Clear();

				AutoResetEvent ev = this.sendRequestEvent;
				if (ev != null)
				{
					ev.Set();
				}

				ev = this.sendCompletedEvent;
				if (ev != null)
				{
					ev.Set();
				}

				ev = this.receiveEvent;
				if (ev != null)
				{
					ev.Set();
				}

				ev = this.sendCompletedEvent;
				if (ev != null)
				{
					ev.Set();
				}

				this.DisConnect();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds an opening tag with no closing slash, such as connectmode="..." port="5555"
		/// product="...", because the element stays open for the whole session. Invariant
		/// formatting keeps the port digits free of culture grouping. The device's reply is handled
		/// on the read thread, so the result may still be false; callers follow up with
		/// WaitSessionStart.
		/// </summary>
		public bool StartSession(DeviceConnectionMode connectMode, int cmdPort)
		{
			string productName = Syromex.Forms.SimpleApplication.ProductName;
			string sessionCmd = string.Format(NumberFormatInfo.InvariantInfo,"<{0} connectmode=\"{1}\" port=\"{2}\" product=\"{3}\">", SessionNodeName, connectMode.ToString(), cmdPort, productName);
			return this.StartSessionInternal(sessionCmd, true);
		}

		/// <summary>
		/// Attribute-less opening tag, used when the session restarts after a port redirect.
		/// </summary>
		private bool StartSession(bool waitDone)
		{
			return this.StartSessionInternal(string.Format("<{0}>", SessionNodeName), waitDone);
		}

		/// <summary>
		/// Wakes a pending WaitSessionStart early. inSession stays false, so that wait returns
		/// false.
		/// </summary>
		public void CancelConnect()
		{
			if (this.startSessionEvent != null)
				this.startSessionEvent.Set();
		}

		/// <summary>
		/// Returns at once when already connected and in session. Otherwise it drops all pending
		/// handlers without notifying them and connects. It resets startSessionEvent before
		/// sending, so a stale signal cannot end the next wait early. Any exception is swallowed
		/// and reported as the current inSession value.
		/// </summary>
		private bool StartSessionInternal(string sessionCmd, bool waitDone)
		{
			if (this.IsConnected && this.inSession)
				return true;

			try
			{
				this.inSession = false;
				iqhandlers.Clear();

				if (this.Connect())
				{
					startSessionEvent.Reset();

					if (!this.SendLine(sessionCmd,waitDone))
						return false;

					this.lastpid = 0;
				}
			}
			catch
			{
				return this.inSession;
			}

			return this.inSession;
		}

		public void KillSession()
		{
			this.KillSession(false);
		}

		/// <summary>
		/// force sends the closing tag even when the session is not marked started; the port
		/// redirect path uses this. The send queue is cleared first so the closing tag goes out
		/// next. Only a normal close, not a forced one, pauses 100 ms afterwards.
		/// </summary>
		private void KillSession(bool force)
		{
			if (this.IsConnected)
			{
				bool processed = this.inSession;
				if (processed || force)
				{
					this.inSession = false;
					this.sendQueue.Clear();

					this.SendLine(string.Format("</{0}>", SessionNodeName), true);
					if (processed && !force)
						AsyncTask.ThreadSleep(100);
				}
			}
		}

		/// <summary>
		/// Waits up to msec only while connected and not yet in session. A disconnect or
		/// CancelConnect also ends the wait, leaving the result false.
		/// </summary>
		public bool WaitSessionStart(int msec)
		{
			if (this.IsConnected && !this.inSession && startSessionEvent != null)
				startSessionEvent.WaitOne(msec, false);
			return this.inSession;
		}

		protected override void OnBeginSession(EventArgs args)
		{
			this.startSessionEvent.Set();
			base.OnBeginSession(args);
		}

		/// <summary>
		/// sendEvent false is the partial teardown used by the port redirect. It skips the
		/// startSessionEvent signal, the read-thread join, the dispatch-thread shutdown and the
		/// OnDisconnect event, so the dispatch thread and pending handlers carry over to the
		/// reconnect. Joins happen only on a background caller that is not the thread being joined,
		/// so no thread joins itself.
		/// </summary>
		private void DisConnect(bool sendEvent, EventArgs e)
		{
			if (this.IsConnected || isConnected)
			{
				this.inSession = false;
				this.sendQueue.Clear();

				if (sendEvent && this.startSessionEvent != null)
					this.startSessionEvent.Set();

				this.receiveEvent.Set();

				TcpClient tcp = this.tcpClient;
				if (tcp != null)
				{
					try
					{
						if (tcp.Connected)
							tcp.Client.Close(1000);
					}
					catch (Exception ex)
					{
						Trace.WriteLine(ex.Message);
					}
				}

				// Releases any WaitSendDone caller. It then sees the connection gone and returns
				// the item's Sended flag.
				this.sendCompletedEvent.Set();

				// The send thread reference is cleared and the thread is woken, so its loop sees
				// IsConnected false and exits.
				Thread td = this.sendThread;
				if (td != null)
				{
					this.sendThread = null;
					this.sendRequestEvent.Set();

					if (td.IsAlive && td.IsAlive && Thread.CurrentThread.ManagedThreadId != td.ManagedThreadId && Thread.CurrentThread.IsBackground)
						td.Join(200000);
				}

				td = this.readThread;
				if (td != null)
				{
					this.readThread = null;

					if (sendEvent && td.IsAlive && Thread.CurrentThread.ManagedThreadId != td.ManagedThreadId && Thread.CurrentThread.IsBackground)
						td.Join(20000);
				}

				// Only a full disconnect stops the dispatch thread. The receive queue is emptied
				// first so stale elements are not dispatched.
				td = this.dispatchThread;
				if (td != null && sendEvent)
				{
					this.dispatchThread = null;
					this.receiveQueue.Clear();
					this.dispatchEvent.Set();

					if (td.IsAlive && Thread.CurrentThread.ManagedThreadId != td.ManagedThreadId && Thread.CurrentThread.IsBackground)
						td.Join(200000);
				}

				// Nulling the client makes IsConnected false from here on.
				if (tcp != null)
				{
					this.tcpClient = null;
					tcp.Close();
					tcp = null;
				}                

				// The cached flag is cleared before the event is raised, so OnDisconnect runs at
				// most once per connection.
				if (this.isConnected)
				{
					this.isConnected = false;
					if (sendEvent)
						this.OnDisconnect(e);
				}
			}
		}

		public void DisConnect()
		{
			this.DisConnect(true, EventArgs.Empty);
		}

		/// <summary>
		/// Does nothing when a connected client exists. It prefers the stored endpoint and falls
		/// back to hostname and port. With neither set, no attempt is made, the new client is
		/// closed, and false is returned. A connect exception is reported through OnError and
		/// followed by a full DisConnect.
		/// </summary>
		public bool Connect()
		{
			if (this.tcpClient == null || !this.tcpClient.Connected)
			{
				TcpClient tcp = new TcpClient();
				tcp.SendTimeout = this.sendTimeout;
				try
				{
					if (this.ipEP != null)
						tcp.Connect(this.ipEP);
					else if (!string.IsNullOrEmpty(this.hostname) && this.port != 0)
						tcp.Connect(this.hostname, this.port);
				}
				catch (Exception ex)
				{
					this.OnError(new ErrorEventArgs(ex));
					this.DisConnect();
				}
				if (tcp.Connected)
				{
					this.tcpClient = tcp;

					// A dispatch thread still alive from before a partial disconnect is reused
					// rather than duplicated.
					if (this.dispatchThread == null || !this.dispatchThread.IsAlive)
					{
						this.dispatchThread = new Thread(new ThreadStart(this.DispatchThreadProc));
						this.dispatchThread.IsBackground = true;
						this.dispatchThread.Start();
						this.dispatchEvent.Reset();
					}

					// DisConnect always nulls readThread, so each new connection gets a new
					// reader.
					if (this.readThread == null)
					{
						this.readThread = new Thread(new ThreadStart(this.ReadThreadProc));
						this.readThread.IsBackground = true;
						this.readThread.Start();
					}

					// Pre-signals the receive gate so the send thread's first write is not
					// delayed.
					this.receiveEvent.Set();

					this.sendRequestEvent.Reset();
					this.sendCompletedEvent.Reset();

					this.sendThread = new Thread(new ThreadStart(this.SendThreadProc));
					this.sendThread.IsBackground = true;
					this.sendThread.Start();
				}
				else
					tcp.Close();
			}

			this.isConnected = this.IsConnected;
			return isConnected;
		}

		/// <summary>
		/// Pending requests receive a null node, which the send items turn into an error response
		/// before the event is raised.
		/// </summary>
		protected override void OnDisconnect(EventArgs e)
		{
			this.NotifyPacketResponseHandlersDisConnect();
			base.OnDisconnect(e);
		}

		/// <summary>
		/// Callbacks run on the disconnecting thread while the handler lock is held; the table is
		/// emptied afterwards.
		/// </summary>
		private void NotifyPacketResponseHandlersDisConnect()
		{
			lock (this.iqhandlers.SyncRoot)
			{
				foreach (KeyValuePair<string, PacketAndHandler> kvp in this.iqhandlers)
				{
					kvp.Value.OnResponse(this, null);
				}
				this.iqhandlers.Clear();
			}
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException if the id is already registered.
		/// </summary>
		internal void RegisterPacketResponseHandler(string id, IPacketResponseHandler helper)
		{
			lock (this.iqhandlers.SyncRoot)
			{
				this.iqhandlers.Add(id, new PacketAndHandler(this, id, helper));
			}
		}

		internal void RemovePacketResponseHandler(string id)
		{
			lock (this.iqhandlers.SyncRoot)
			{
				if (this.iqhandlers.ContainsKey(id))
				{
					PacketAndHandler h = this.iqhandlers[id];
					this.iqhandlers.Remove(id);
					h.Dispose();
				}
			}
		}

		/// <summary>
		/// Used by Cancel. If another thread holds the handler lock, it gives up at once and
		/// returns false, leaving the handler registered instead of blocking.
		/// </summary>
		internal bool TryRemovePacketResponseHandler(string id)
		{
			bool result = false;

			if (Monitor.TryEnter(this.iqhandlers.SyncRoot))
			{
				try
				{
					if (this.iqhandlers.ContainsKey(id))
					{
						PacketAndHandler h = this.iqhandlers[id];
						this.iqhandlers.Remove(id);
						h.Dispose();
						result = true;
					}
				}
				finally
				{
					Monitor.Exit(this.iqhandlers.SyncRoot);
				}
				
			}
			return result;
		}

		/// <summary>
		/// Under one lock it finds the handler for this id and sweeps out every cancelled handler.
		/// It iterates over a copied array because removing entries while enumerating the
		/// dictionary would throw. Process runs outside the lock.
		/// </summary>
		private void CallPacketResponseHandler(string id, XmlElement Node)
		{
			PacketAndHandler h = null;
			lock (this.iqhandlers.SyncRoot)
			{
				this.iqhandlers.TryGetValue(id, out h);

				PacketAndHandler[] handlers = new PacketAndHandler[this.iqhandlers.Count];
				this.iqhandlers.Values.CopyTo(handlers, 0);
				for (int i = 0; i < handlers.Length; ++i)
				{
					PacketAndHandler ho = handlers[i];
					if (ho.IsCancelled)
						this.iqhandlers.Remove(ho.Id);
				}
			}

			if (h != null)
			{
				h.Process(Node);
			}
		}

		/// <summary>
		/// Leaves the reader on the last attribute; the caller's next Read moves past the element.
		/// </summary>
		private void ReadAttributes(XmlNode Node, XmlTextReader reader)
		{
			while (reader.MoveToNextAttribute())
			{
				XmlAttribute attr = Node.OwnerDocument.CreateAttribute(reader.Name);
				attr.Value = reader.Value;
				Node.Attributes.Append(attr);
			}
		}

		/// <summary>
		/// Entered with the reader on the start tag of a top-level child of the session element; it
		/// copies that subtree into a new document. level counts open elements. For &lt;iq
		/// id="1"&gt;&lt;query/&gt;&lt;/iq&gt;, iq raises level to 1, the empty query is appended
		/// without changing level, and &lt;/iq&gt; drops level to 0, so iq is delivered. A
		/// self-closing top-level element such as &lt;msg/&gt; is delivered at once.
		/// </summary>
		private void ReadPacket(XmlTextReader reader)
		{
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;

			XmlNode parentNode = doc;

			try
			{
				int level = 0;
				while (this.IsConnected)
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							{
								bool empty = reader.IsEmptyElement;
								XmlElement nd = doc.CreateElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);

								parentNode.AppendChild(nd);

								if (reader.AttributeCount > 0)
									ReadAttributes(nd, reader);

								if (empty)
								{
									if (level == 0)
									{
										this.OnReceivePacket(nd);
										return;
									}
									else
										break;
								}

								parentNode = nd;

								level++;
							}
							break;
						case XmlNodeType.EndElement:
							level--;

							if (level == 0)
							{
								this.OnReceivePacket((XmlElement)parentNode);
								return;
							}
							else
							{
								parentNode = parentNode.ParentNode;
							}
							break;
						case XmlNodeType.Text:
							{
								// Null characters in text become spaces, because XmlDocument
								// rejects them.
								string value = reader.Value.Replace('\0', ' ');
								XmlText xt = doc.CreateTextNode(value);
								parentNode.AppendChild(xt);
							}
							break;
						case XmlNodeType.CDATA:
							{
								XmlCDataSection xc = doc.CreateCDataSection(reader.Value);
								parentNode.AppendChild(xc);
							}
							break;
						case XmlNodeType.Comment:
							{
								XmlComment xc = doc.CreateComment(reader.Value);
								parentNode.AppendChild(xc);
							}
							break;
						case XmlNodeType.Whitespace:
							{
								XmlWhitespace xw = doc.CreateWhitespace(reader.Value);
								parentNode.AppendChild(xw);
							}
							break;

						case XmlNodeType.SignificantWhitespace:
							{
								XmlSignificantWhitespace xw = doc.CreateSignificantWhitespace(reader.Value);
								parentNode.AppendChild(xw);
							}
							break;
						case XmlNodeType.Attribute:
							break;
					}

					// Stops when disconnected or when the stream ends. A partly read element is
					// then dropped without delivery.
					if(this.IsConnected && !reader.Read())
						break;
				}
			}
			catch (Exception)
			{
				// Logs the partial tree before rethrowing; SessionReceiveLoop then reports the
				// error and disconnects.
				Trace.Write(doc.OuterXml);
				throw;
			}
		}

		/// <summary>
		/// level 0 means outside the session element. Its first element must be the session tag, or
		/// the connection is dropped. Child elements are consumed whole by ReadPacket, so any end
		/// tag seen here closes the session.
		/// </summary>
		private void SessionReceiveLoop(XmlTextReader reader)
		{
			int level = 0;
			int port = 0;

			try
			{
				while (this.IsConnected && reader.Read())
				{
					this.lastReceiveTick = Environment.TickCount;

					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							{
								if (level > 0)
									this.ReadPacket(reader);
								else
								{
									if (this.receiveEvent != null)
										this.receiveEvent.Set();

									level++;

									if (String.Compare(reader.Name, SessionNodeName) == 0)
									{
										if (reader.AttributeCount > 0)
										{
											while (reader.MoveToNextAttribute())
											{
												// A port attribute redirects the session. It
												// force-closes the session and does a partial
												// disconnect, then rebinds through ReplaceBindPort.
												// If that succeeds, it reconnects and restarts on
												// the new port; the reconnect starts a new read
												// thread, so this one returns.
												if (String.Compare(reader.Name, PortNodeName) == 0 && Int32.TryParse(reader.Value, out port))
												{
													this.OnPacketLog(string.Format(NumberFormatInfo.InvariantInfo, "<{0} port=\"{1}\">", SessionNodeName, port), PacketDirection.Recv);
													this.KillSession(true);
													this.DisConnect(false,EventArgs.Empty);
													this.startSessionEvent.Reset();
													bool replaced = this.ReplaceBindPort(port);
													if (replaced)
													    this.StartSession(true);												  
													return;
												}
											}
											if (port != 0)
												break;
										}

										// An opening tag without a port attribute starts the
										// session, and OnBeginSession releases WaitSessionStart.
										this.OnPacketLog(string.Format("<{0}>", reader.Name), PacketDirection.Recv);
										this.inSession = true;
										this.OnBeginSession(EventArgs.Empty);
									}
									else
									{
										this.DisConnect();
										return;
									}
								}
							}
							break;
						case XmlNodeType.EndElement:
							{
								if (this.receiveEvent != null)
									this.receiveEvent.Set();

								// The device closed the session: the connection is fully torn down
								// before OnEndSession is raised.
								level--;

								this.OnPacketLog(string.Format("</{0}>", reader.Name), PacketDirection.Recv);
								this.inSession = false;
								this.DisConnect();
								this.OnEndSession(EventArgs.Empty);
								return;
							}
					}
				}
			}
			catch (Exception e)
			{
				// A parse or socket failure is passed to the disconnect as its event args, so
				// OnDisconnect receives the error.
				ErrorEventArgs args = new ErrorEventArgs(e);
				this.OnError(args);
				this.DisConnect(true, args);
			}
		}

		private void ReadThreadProc()
		{
			try
			{
				// The reader has its resolver cleared, so no external entities or DTDs are fetched
				// from the stream.
				NetworkStream ns = tcpClient.GetStream();
				XmlTextReader reader = new XmlTextReader(ns);
				reader.XmlResolver = null;

				this.SessionReceiveLoop(reader);
				reader.Close();
			}
			catch (Exception e)
			{
				ErrorEventArgs args = new ErrorEventArgs(e);
				this.OnError(args);
				this.DisConnect(true, args);
			}
		}

		/// <summary>
		/// The wait shortens by the time since the previous loop pass began. If the last pass woke
		/// after 10,000 ms and sending took 200 ms, the next wait is 30,000 − 10,200 = 19,800 ms.
		/// Math.Max keeps the wait from going negative.
		/// </summary>
		private void SendThreadProc()
		{
			if (tcpClient != null)
			{
				try
				{
					NetworkStream ns = this.tcpClient.GetStream();
					StreamWriter writer = new StreamWriter(ns, Encoding.UTF8);

					Stopwatch stopwatch = Stopwatch.StartNew();
					TimeSpan prev = stopwatch.Elapsed;

					while (this.IsConnected)
					{
						TimeSpan current = stopwatch.Elapsed;
						int	elapsed = (int)((current - prev).TotalMilliseconds);
						prev = current;

						this.sendRequestEvent.WaitOne(Math.Max(0, this.heartBeatInterval - elapsed), false);

						if (!this.IsConnected)
							break;

						// Each queued item is written and flushed, then sendCompletedEvent is set.
						// A write exception disconnects and ends the thread, leaving any remaining
						// items unsent.
						if (sendQueue.Count > 0)
						{
							while (sendQueue.Count > 0)
							{
								SendItem item = sendQueue.Dequeue();

								try
								{
									this.receiveEvent.WaitOne(20000, false);
									this.receiveEvent.Set();

									item.Send(this, writer);

									writer.Flush();

									this.sendCompletedEvent.Set();

									if (!this.IsConnected)
										break;
								}
								catch (Exception e)
								{
									this.OnError(new ErrorEventArgs(e));
									this.DisConnect();
									writer.Close();
									return;
								}
							}
						}
						else if (this.inSession && !this.CheckSessionAlive(writer))
							break;							
					}

					writer.Close();
				}
				catch (Exception e)
				{
					ErrorEventArgs args = new ErrorEventArgs(e);
					this.OnError(args);
					this.DisConnect(true, args);
				}
			}
		}

		/// <summary>
		/// Writes an XML comment, which is legal inside the open session element and carries no
		/// element. HeartCheck subscribers are notified after a successful flush.
		/// </summary>
		private bool CheckSessionAlive(StreamWriter sendWriter)
		{
			bool write = false;
			try
			{
				string cmd = "<!--heartbeat-->";
				sendWriter.Write(cmd);
				sendWriter.Flush();
				this.OnHeartCheck(EventArgs.Empty);
				write = true;
			}
			catch(Exception ex)
			{
				ErrorEventArgs args = new ErrorEventArgs(ex);
				this.OnError(args);
				this.DisConnect(true, args);
			}
			return write;
		}

		protected void OnHeartCheck(EventArgs e)
		{
			EventHandler handler = this.HeartCheck;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Blocks without a timeout until this item's Sended flag is set. DisConnect sets
		/// sendCompletedEvent, so the loop ends once the connection is gone.
		/// </summary>
		public bool WaitSendDone(SendItem item)
		{
			if (this.IsConnected)
			{
				while (this.IsConnected && !item.Sended && this.sendCompletedEvent.WaitOne())
				{
					if (item.Sended)
						return true;
				}
			}
			return item.Sended;
		}

		/// <summary>
		/// The text goes out through the send thread with a trailing newline. With waitDone it
		/// blocks until the text is flushed or the connection drops.
		/// </summary>
		protected bool SendLine(string value,bool waitDone)
		{
			if (this.IsConnected)
			{
				SendTextItem item = new SendTextItem(value);
				bool result = this.Send(item);
				if (waitDone && result)
					result = this.WaitSendDone(item);
				return result;
			}
			else
				return false;
		}

		/// <summary>
		/// True means queued, not written. IQ and message items get the session attached here, so
		/// Cancel can pull them from the queue before they are sent.
		/// </summary>
		public bool Send(SendItem item)
		{
			if (this.IsConnected)
			{
				lock (this.sendQueue.SyncRoot)
				{
					SendIQPacketItem iqItem = item as SendIQPacketItem;
					if (iqItem != null)
						iqItem.session = this;
					SendMsgPacketItem msgItem = item as SendMsgPacketItem;
					if (msgItem != null)
						msgItem.session = this;
					sendQueue.Enqueue(item);
					sendRequestEvent.Set();
				}
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// True only if the item was still waiting in the queue; comparison is by reference.
		/// </summary>
		public bool RemoveSendItem(SendItem item)
		{
			return sendQueue.Remove(item);
		}

		/// <summary>
		/// Fire-and-forget: no response handler is registered, so replies reach only the dispatcher
		/// and ReceivePacket.
		/// </summary>
		public bool SendPacket(Packet packet)
		{
			if (this.IsConnected)
			{
				SendPacketItem item = new SendPacketItem(packet);
				return this.Send(item);
			}
			return false;
		}

		public IIQAsyncResult SendIQPacket(IQPacketType iqType, string queryns, IQResponseEventHandler callback, object userState)
		{
			return this.SendIQPacket(iqType, new IQQuery(queryns), callback, userState);
		}

		public IIQAsyncResult SendIQPacket(IQPacketType iqType, IQQuery query, IQResponseEventHandler callback, object userState)
		{
			IQPacket iq = new IQPacket(iqType, query);

			return this.SendIQPacket(iq, callback, userState);
		}

		public IIQAsyncResult SendIQPacket(IQPacketType iqType, IQQuery query,SyncCompletedHandler callback,object userState)
		{
			IQPacket iq = new IQPacket(iqType, query);

			return this.SendIQPacket(iq, callback, userState);
		}

		/// <summary>
		/// When queueing fails, the item is completed at once with a null node, which becomes an
		/// error response. The caller's callback therefore still runs.
		/// </summary>
		public IIQAsyncResult SendIQPacket(IQPacket packet, IQResponseEventHandler callback, object userState)
		{
			SendIQPacketItem item = new SendIQPacketItem(packet, callback, userState);
			bool sended = this.Send(item);
			if (!sended)
			{
				item.OnResponse(this, null);
			}
			return item;
		}

		public IIQAsyncResult SendIQPacket(IQPacketType iqType, IQQuery query,IQResponseEventHandler callback, SyncCompletedHandler completed, object userState)
		{
			IQPacket iq = new IQPacket(iqType, query);
			return this.SendIQPacket(iq, callback, completed, userState);
		}

		public IIQAsyncResult SendIQPacket(IQPacket packet, IQResponseEventHandler callback, SyncCompletedHandler completed, object userState)
		{
			SendIQPacketItem item = new SendIQPacketItem(packet, callback, completed, userState);
			bool sended = this.Send(item);
			if (!sended)
			{
				item.OnResponse(this, null);
			}
			return item;
		}

		/// <summary>
		/// Adds a page handler, invoked once for each page of a paged reply before the final
		/// completion.
		/// </summary>
		public IIQAsyncResult SendIQPacket(IQPacket packet, IQResponseEventHandler callback, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
		{
			SendIQPacketItem item = new SendIQPacketItem(packet, callback, pageCompleted, completed, userState);
			bool sended = this.Send(item);
			if (!sended)
			{
				item.OnResponse(this, null);
			}
			return item;
		}

		public IIQAsyncResult SendIQPacket(IQPacket packet, SyncCompletedHandler callback, object userState)
		{
			SendIQPacketItem item = new SendIQPacketItem(packet, callback, userState);
			bool sended = this.Send(item);
			if (!sended)
			{
				item.OnResponse(this, null);
			}
			return item;
		}

		public IMsgAsyncResult SendMsgPacket(MsgPacket packet, MsgResponseEventHandler callback, object userState)
		{
			SendMsgPacketItem item = new SendMsgPacketItem(packet, callback, userState);
			bool sended = this.Send(item);
			if (!sended)
			{
				item.OnResponse(this, null);
			}
			return item;
		}

		public IMsgAsyncResult SendMsgPacket(MsgPacket packet, SyncCompletedHandler callback, object userState)
		{
			SendMsgPacketItem item = new SendMsgPacketItem(packet, callback, userState);
			bool sended = this.Send(item);
			if (!sended)
			{
				item.OnResponse(this, null);
			}
			return item;
		}

		/// <summary>
		/// The full XML is logged only when session logging is on. Handlers then run on the
		/// dispatch thread, not on the read thread.
		/// </summary>
		protected virtual void OnReceivePacket(XmlElement Node)
		{
			if (BaseConfig.Instance.Logger.SessionLog)
			{
				string str = Node.OuterXml;
				this.OnPacketLog(str, PacketDirection.Recv);
			}            

			this.receiveQueue.Enqueue(Node);
			this.dispatchEvent.Set();
		}

		/// <summary>
		/// For each element: the id-matched handler goes first, then the receive gate is signalled,
		/// then the dispatcher and ReceivePacket. ReceivePacket is marshalled through
		/// synchronizingObject when one is set. A failure on one element is traced and the next
		/// element is still processed.
		/// </summary>
		private void DispatchThreadProc()
		{
			while (this.IsConnected && this.dispatchEvent.WaitOne())
			{
				while (this.IsConnected && this.receiveQueue.Count > 0)
				{
					try
					{
						XmlElement node = this.receiveQueue.Dequeue();

						string id = node.GetAttribute("id");
						if (!string.IsNullOrEmpty(id))
						{
							CallPacketResponseHandler(id, node);
							if (this.receiveEvent != null)
							    this.receiveEvent.Set();
						}

						this.packetDispatcher.Dispatch(node);

						ReceiveNodeHandler handler = this.ReceivePacket;
						if (handler != null)
						{
							if (this.synchronizingObject != null)
								this.synchronizingObject.BeginInvoke(handler, new object[] { this, node });
							else
								handler(this, node);
						}
					}
					catch (Exception e)
					{
						Trace.WriteLine("Dispatch Packet Error: " + e.Message);
					}
				}
			}
		}

		/// <summary>
		/// True when a session-level node was read less than 5000 ms ago. For a tick of 100000 and
		/// a last read at 96500, the difference is 3500, so it returns true. The int subtraction
		/// stays correct across TickCount wraparound.
		/// </summary>
		public bool IsReceiving
		{
			get
			{
				int tick = Environment.TickCount;
				return tick - this.lastReceiveTick < 5000;
			}
		}

		public bool IsConnected
		{
			get { return this.tcpClient != null && this.tcpClient.Connected; }
		}

		/// <summary>
		/// Applies to the current client at once and to every client Connect creates later.
		/// </summary>
		public int SendTimeout
		{
			get { return this.sendTimeout; }
			set
			{
				this.sendTimeout = value;
				if (this.tcpClient != null)
					this.tcpClient.SendTimeout = value;
			}
		}

		/// <summary>
		/// The send thread reads this on each pass, so a change takes effect from the next wait.
		/// </summary>
		public int HeartBeatInterval
		{
			get { return this.heartBeatInterval; }
			set { this.heartBeatInterval = value; }
		}

		public PacketDispatcher PacketDispatcher
		{
			get { return this.packetDispatcher; }
		}

		public event ReceiveNodeHandler ReceivePacket;
		public event EventHandler HeartCheck;

		/// <summary>
		/// Feeds reply nodes for one id to a handler on a thread-pool worker, with at most one
		/// worker running per handler. While the handler returns false, the worker waits up to 180
		/// s for further nodes, as with paged replies. It exits when the handler returns true or
		/// the wait times out with the queue still empty.
		/// </summary>
		private class PacketAndHandler
		{
			private Session session;
			private string id;
			private IPacketResponseHandler handler;
			private Queue nodes;
			AutoResetEvent waitEvent;

			public PacketAndHandler(Session session, string id, IPacketResponseHandler handler)
			{
				this.session = session;
				this.id = id;
				this.handler = handler;
				this.nodes = Queue.Synchronized(new Queue());
			}

			/// <summary>
			/// Wakes and closes any waiting worker before the handler itself is disposed.
			/// </summary>
			public void Dispose()
			{
				this.CloseWaitEvent();
				this.handler.Dispose();
			}

			private void CloseWaitEvent()
			{
				lock (this)
				{
					EventWaitHandle waitEvent = this.waitEvent;
					if (waitEvent != null)
					{
						waitEvent.Set();
						waitEvent.Close();
						this.waitEvent = null;
					}
				}
			}

			/// <summary>
			/// The node is queued before the lock, so a running worker sees it once woken. A new
			/// waitEvent marks a worker as running until CloseWaitEvent clears it.
			/// </summary>
			public void Process(XmlElement node)
			{
				this.nodes.Enqueue(node);

				lock (this)
				{
					EventWaitHandle waitEvent = this.waitEvent;
					if (waitEvent != null)
					{
						waitEvent.Set();
						return;
					}
					else
					{
						this.waitEvent = new AutoResetEvent(false);

						ThreadPool.QueueUserWorkItem(new WaitCallback(PacketResponseHandler), null);
					}
				}
			}

			private void PacketResponseHandler(object userState)
			{
				WaitHandle waitEvent = this.waitEvent;
				try
				{
					while (this.nodes.Count > 0)
					{
						XmlElement node = (XmlElement)this.nodes.Dequeue();
						// A true result ends the exchange: the entry is removed from the session
						// table and this wrapper is disposed.
						if (this.handler.OnResponse(this,node))
						{
							lock (session.iqhandlers.SyncRoot)
							{
								session.iqhandlers.Remove(this.id);
							}
							this.Dispose();

							break;
						}
						else
						{
							if (this.nodes.Count == 0)
								waitEvent.WaitOne(180000, false);
						}
					}
				}
				catch (Exception e)
				{
					Trace.WriteLine(e.Message);
				}
				finally
				{
					this.CloseWaitEvent();
				}
			}

			/// <summary>
			/// Calls the handler directly on the caller's thread, bypassing the worker queue; the
			/// disconnect notification uses this.
			/// </summary>
			public bool OnResponse(object sender, XmlElement Node)
			{
				return handler.OnResponse(this,Node);
			}

			public bool IsCancelled
			{
				get { return handler.IsCancelled; }
			}

			public string Id
			{
				get { return this.id; }
			}
		}

		/// <summary>
		/// Exposes the dictionary's ICollection.SyncRoot as the lock every session method takes
		/// around the table.
		/// </summary>
		private class PacketResponseHandlers : Dictionary<string, PacketAndHandler> 
		{
			public PacketResponseHandlers()
				: base()
			{
			}

			public object SyncRoot
			{
				get { return ((ICollection)this).SyncRoot; }
			}
		}

		/// <summary>
		/// Every operation locks the SyncRoot captured at construction. Remove swaps in a rebuilt
		/// inner queue but keeps locking that same original object.
		/// </summary>
		public class ReceiveQueue : ICollection
		{
			private object root;
			private Queue innerQueue;

			public ReceiveQueue()
			{
				this.innerQueue = new Queue();
				this.root = this.innerQueue.SyncRoot;
			}

			public void Clear()
			{
				lock (this.root)
				{
					this.innerQueue.Clear();
				}
			}

			public object Clone()
			{
				lock (this.root)
				{
					return this.innerQueue.Clone();
				}
			}

			/// <summary>
			/// Rebuilds the queue without every element that is the same reference as obj. It
			/// returns whether any element was removed.
			/// </summary>
			public bool Remove(XmlElement obj)
			{
				bool result = false;
				lock (this.root)
				{
					Queue temp = new Queue();
					while (this.innerQueue.Count > 0)
					{
						object o = this.innerQueue.Dequeue();
						if (o != obj)
							temp.Enqueue(o);
						else
							result = true;
					}
					this.innerQueue = temp;
				}
				return result;
			}

			public bool Contains(XmlElement obj)
			{
				lock (this.root)
				{
					return this.innerQueue.Contains(obj);
				}
			}

			public XmlElement Dequeue()
			{
				lock (this.root)
				{
					return (XmlElement)this.innerQueue.Dequeue();
				}
			}

			public void Enqueue(XmlElement obj)
			{
				lock (this.root)
				{
					this.innerQueue.Enqueue(obj);
				}
			}

			public XmlElement Peek()
			{
				lock (this.root)
				{
					return (XmlElement)this.innerQueue.Peek();
				}
			}

			#region ICollection Members

			public void CopyTo(Array array, int index)
			{
				lock (this.root)
				{
					this.innerQueue.CopyTo(array, index);
				}
			}

			public IEnumerator GetEnumerator()
			{
				lock (this.root)
				{
					return this.innerQueue.GetEnumerator();
				}
			}

			public int Count
			{
				get
				{
					lock (this.root)
					{
						return this.innerQueue.Count;
					}
				}
			}

			public bool IsSynchronized
			{
				get { return true; }
			}

			public object SyncRoot
			{
				get { return this.root; }
			}

			#endregion
		}

		/// <summary>
		/// Same locking scheme as ReceiveQueue, holding items for the send thread. Send and the
		/// send thread's Dequeue share this lock.
		/// </summary>
		public class SendQueue : ICollection
		{
			private object root;
			private Queue innerQueue;

			public SendQueue()
			{
				this.innerQueue = new Queue();				
				this.root = this.innerQueue.SyncRoot;
			}

			public void Clear()
			{
				lock (this.root)
				{
					this.innerQueue.Clear();
				}
			}

			public object Clone()
			{
				lock (this.root)
				{
					return this.innerQueue.Clone();
				}
			}

			public bool Remove(SendItem obj)
			{
				bool result = false;
				lock (this.root)
				{
					Queue temp = new Queue();
					while (this.innerQueue.Count > 0)
					{
						object o = this.innerQueue.Dequeue();
						if (o != obj)
							temp.Enqueue(o);
						else
							result = true;
					}
					this.innerQueue = temp;
				}
				return result;
			}

			public bool Contains(SendItem obj)
			{
				lock (this.root)
				{
					return this.innerQueue.Contains(obj);
				}
			}

			public SendItem Dequeue()
			{
				lock (this.root)
				{
					return (SendItem)this.innerQueue.Dequeue();
				}
			}

			public void Enqueue(SendItem obj)
			{
				lock (this.root)
				{
					this.innerQueue.Enqueue(obj);
				}
			}

			public SendItem Peek()
			{
				lock (this.root)
				{
					return (SendItem)this.innerQueue.Peek();
				}
			}

			#region ICollection Members

			public void CopyTo(Array array, int index)
			{
				lock (this.root)
				{
					this.innerQueue.CopyTo(array, index);
				}
			}

			public IEnumerator GetEnumerator()
			{
				lock (this.root)
				{
					return this.innerQueue.GetEnumerator();
				}
			}

			public int Count
			{
				get
				{
					lock (this.root)
					{
						return this.innerQueue.Count;
					}
				}
			}

			public bool IsSynchronized
			{
				get { return true; }
			}

			public object SyncRoot
			{
				get { return this.root; }
			}

			#endregion
		}

		/// <summary>
		/// Subclasses set Sended only after writing; WaitSendDone watches this flag.
		/// </summary>
		public abstract class SendItem : BaseAsyncTask
		{			
			private bool sended = false;

			protected internal abstract void Send(Session session, StreamWriter writer);

			protected void OnSended()
			{
				this.sended = true;
			}

			public bool Sended
			{
				get { return this.sended; }
			}
		}

		public class SendTextItem : SendItem
		{
			private string text;

			public SendTextItem(string text)
			{
				this.text = text;
			}

			protected internal override void Send(Session session, StreamWriter writer)
			{
				writer.WriteLine(this.text);
				writer.Flush();

				this.OnSended();
				session.OnPacketLog(this.text, PacketDirection.Send);
			}
		}

		public class SendPacketItem : SendItem
		{
			protected Packet packet;

			public SendPacketItem(Packet packet)
			{
				this.packet = packet;
			}

			/// <summary>
			/// Assigns a generated id when the packet has none and serialises the packet into a new
			/// document. When session logging is on, the log gets at most the first 1024 characters
			/// of the XML, so a 5000-character packet logs 1024. Otherwise it gets only the root's
			/// type and id plus the first child's ns.
			/// </summary>
			protected internal override void Send(Session session, StreamWriter writer)
			{
				if (String.IsNullOrEmpty(this.packet.Id))
				{
					this.packet.Id = session.GenID();
				}

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.AppendChild(doc.CreateElement(this.packet.NodeName));
				this.packet.Save(doc.DocumentElement);
				string value = doc.OuterXml;

				writer.Write(value);
				writer.Flush();

				if (BaseConfig.Instance.Logger.SessionLog)
				{
					if (value.Length > 1024)
						value = value.Substring(0, 1024);

					session.OnPacketLog(value, PacketDirection.Send);
				}
				else
				{                    
					XmlElement node = doc.DocumentElement;
					StringBuilder sb = new StringBuilder();
					string name = node.Name;
					sb.AppendFormat("<{0} type=\"{1}\" id=\"{2}\" >", name, node.GetAttribute("type"), node.GetAttribute("id"));
					if (node.FirstChild is XmlElement)
					{
						XmlElement child = (XmlElement)node.FirstChild;
						sb.AppendFormat("<{0} ns=\"{1}\"/>", child.Name, child.GetAttribute("ns"));
					}
					sb.AppendFormat("</{0}>", name);
					session.OnPacketLog(sb.ToString(), PacketDirection.Send);
				}

				this.OnSended();
			}
		}

		/// <summary>
		/// Progress moves from 5 to 10 when sent. For paged replies each page sets 10 + page
		/// percent × 90 / 100, so 50 percent gives 55. The final response sets 100.
		/// </summary>
		public class SendIQPacketItem : SendPacketItem, IDisposable, IPacketResponseHandler, IIQAsyncResult, IAsyncTask
		{
			internal Session session;
			private string id = null;
			private IQResponseEventHandler handler;
			private SyncPageReadHandler pagehandler;
			private IQResponseEventArgs args;

			public SendIQPacketItem(IQPacket packet, IQResponseEventHandler callback, SyncPageReadHandler pagehandler, SyncCompletedHandler synchandler, object userState)
				: base(packet)
			{
				this.handler = callback;
				this.pagehandler = pagehandler;
				this.Completed += synchandler;
				this.userState = userState;
			}


			public SendIQPacketItem(IQPacket packet, IQResponseEventHandler callback, SyncCompletedHandler synchandler, object userState)
				: this(packet, callback, null, synchandler, userState)
			{
			}

			public SendIQPacketItem(IQPacket packet, SyncCompletedHandler synchandler, object userState)
				: base(packet)
			{
				this.Completed += synchandler;
				this.userState = userState;
			}

			public SendIQPacketItem(Packet packet, IQResponseEventHandler callback, object userState)
				: base(packet)
			{
				this.handler = callback;
				this.userState = userState;
			}

			/// <summary>
			/// The id is generated once and kept, so a resent item reuses it. The handler is
			/// registered before writing so that a fast reply finds it.
			/// </summary>
			protected internal override void Send(Session session, StreamWriter writer)
			{
				this.session = session;

				this.OnProgress(5);

				if (String.IsNullOrEmpty(this.id))
				{
					this.id = session.GenID();
					this.packet.Id = this.id;
				}

				session.RegisterPacketResponseHandler(this.id, this);

				base.Send(session, writer);

				this.OnProgress(10);
			}

			/// <summary>
			/// Takes the item out of the send queue and the handler table where it can, then
			/// reports a cancelled response and completes.
			/// </summary>
			public override void Cancel()
			{
				if (!this.IsCancelled && !this.IsCompleted)
				{
					base.Cancel();

					Session session = this.session;
					if (session != null)
					{
						session.RemoveSendItem(this);
						if (this.id != null)
							session.TryRemovePacketResponseHandler(this.id);
					}

					this.OnResponse(new IQResponseEventArgs(IQResponseType.cancelled, userState));
					this.Complete();
					this.session = null;


				}
			}

			private void OnResponse(IQResponseEventArgs e)
			{
				if (this.LastPercent < 100 && e.State == IQResponseType.response)
				{
					this.OnProgress(100);
				}

				IQResponseEventHandler h = this.handler;
				if (h != null)
					h(this, e);

				BaseOnCompleted(e.ToSyncCompletedEventArgs(this, this.UserState));
			}

			/// <summary>
			/// Left empty; completion notices go out only through BaseOnCompleted, from OnResponse
			/// and from the last page.
			/// </summary>
			protected override void OnCompleted(SyncCompletedEventArgs e)
			{
				//do nothing
			}

			protected void BaseOnCompleted(SyncCompletedEventArgs e)
			{
				base.OnCompleted(e);
			}

			private void OnPageResponse(IQResponseEventArgs e, IQResponse response)
			{
				this.OnProgress(10 + response.ProgressPercentage * 90 / 100);

				IQResponseEventHandler h = this.handler;
				if (this.handler != null)
					h(this, e);

				SyncPageReadHandler h2 = this.pagehandler;
				if (h2 != null)
					h2(this, new SyncPageReadEventArgs(response.PageIndex, response.PageCount, response.PageSize, response.Total, args.PageItems));

				if (response.IsLastPage)
				{
					this.BaseOnCompleted(e.ToSyncCompletedEventArgs(this, this.UserState));
				}
			}

			/// <summary>
			/// A null node comes from a disconnect or a failed queueing and becomes an error
			/// response. A non-last page returns false, which keeps the handler registered and its
			/// worker waiting. Otherwise the item completes even if a callback threw, and true is
			/// returned.
			/// </summary>
			public bool OnResponse(object sender, XmlElement Node)
			{				
				try
				{
				    if (Node != null)
				    {				  			         
				        this.args = new IQResponseEventArgs(Node, this.userState);
				        this.IsSuccess = this.args.State == IQResponseType.response;
				        if (!this.IsSuccess)
				        {                            
				            this.ErrorCode = this.args.ErrorCode;
				            this.ErrorText = this.args.ErrorText;
				        }

				        IQResponse response = this.args.ResponsePacket.Response;
				        if (response != null && response.IsPaging)
				        {
				            this.OnPageResponse(this.args, response);
				            if (!response.IsLastPage)
				                return false;
				        }
				        else
				        {
				            this.OnResponse(this.args);
				        }												  
				    }
				    else
				    {
				        this.args = new IQResponseEventArgs(IQResponseType.error, this.userState);
				        this.IsSuccess = this.args.State == IQResponseType.response;				        
                        this.OnResponse(this.args);
				    }
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.Message);
				}

				this.Complete();

				return true;
			}

			public string Id
			{
				get { return this.id; }
			}

			/// <summary>
			/// Before any reply arrives, this creates and keeps an error response.
			/// </summary>
			public IQResponseEventArgs Response
			{
				get
				{
					if (this.args == null)
						this.args = new IQResponseEventArgs(IQResponseType.error, this.userState);
					return this.args;
				}
			}

			public IQResponseType ResponseState
			{
				get
				{
					if (this.args == null)
						return IQResponseType.error;
					return this.args.State;
				}
			}

			public double ProgressPercentage
			{
				get { return LastPercent;}
			}

			public IQPacket IQPacket
			{
				get { return (IQPacket)this.packet; }
			}
		}

		/// <summary>
		/// Progress moves from 25 to 50 when sent and from 75 to 100 when a reply arrives. Success
		/// means the reply state is notify. Unlike the IQ item, its handler receives the session as
		/// sender.
		/// </summary>
		public class SendMsgPacketItem : SendPacketItem, IDisposable, IPacketResponseHandler, IMsgAsyncResult,IAsyncTask
		{
			internal Session session;			
			private string id = null;
			private MsgResponseEventHandler handler;
			private MsgResponseEventArgs args;

			public SendMsgPacketItem(MsgPacket packet, SyncCompletedHandler synchandler, object userState)
				: base(packet)
			{                                
				this.Completed += synchandler;
				this.userState = userState;
			}

			public SendMsgPacketItem(MsgPacket packet, MsgResponseEventHandler callback, object userState)
				: base(packet)
			{
				this.handler = callback;
				this.userState = userState;
			}

			protected internal override void Send(Session session, StreamWriter writer)
			{
				this.session = session;

				this.OnProgress(25);

				if (String.IsNullOrEmpty(this.id))
				{
					this.id = session.GenID();
					this.packet.Id = this.id;
				}

				session.RegisterPacketResponseHandler(this.id, this);

				base.Send(session, writer);

				this.OnProgress(50);
			}

			/// <summary>
			/// Checks only completion, not an earlier cancel, before removing the item and
			/// reporting a cancelled response.
			/// </summary>
			public override void Cancel()
			{
				if (!this.IsCompleted)
				{
					base.Cancel();

					Session session = this.session;
					if (session != null)
					{
						session.RemoveSendItem(this);
						if (this.id != null)
							session.TryRemovePacketResponseHandler(this.id);
					}

					this.OnResponse(new MsgResponseEventArgs(MsgResponseType.cancelled, this.userState));
					this.Complete();
					this.session = null;
				}
			}

			private void OnResponse(MsgResponseEventArgs e)
			{
				MsgResponseEventHandler h = this.handler;
				if (h != null)
					h(this.session, e);
			}

			/// <summary>
			/// A reply or a null node completes the item the first time, so a message gets one
			/// response; true always ends the registration.
			/// </summary>
			public bool OnResponse(object sender, XmlElement Node)
			{
				try
				{
					this.OnProgress(75);
										
					if (Node != null)
						this.args = new MsgResponseEventArgs(Node, this.userState);
					else
						this.args = new MsgResponseEventArgs(MsgResponseType.error, this.userState);
					this.IsSuccess = this.args.State == MsgResponseType.notify;

					this.OnProgress(100);

					this.OnResponse(this.args);
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.Message);
				}

				this.Complete();
				return true;
			}

			public string Id
			{
				get { return this.id; }
			}

			public MsgResponseEventArgs Response
			{
				get
				{
					if (this.args == null)
						this.args = new MsgResponseEventArgs(MsgResponseType.error, this.UserState);
					return this.args;
				}
			}

			public MsgResponseType ResponseState
			{
				get
				{
					if (this.args == null)
						return MsgResponseType.error;
					return this.args.State;
				}
			}

			public MsgPacket MsgPacket
			{
				get { return (MsgPacket)this.packet; }
			}
		}
	}
}
