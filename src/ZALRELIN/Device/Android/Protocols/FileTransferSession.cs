using System;
using System.Net.Sockets;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Serialization;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android.Protocols
{
	//***************************************************************************
	//                      FileTransferSession  class
	//***************************************************************************
	//
	internal class FileTransferSession : SessionBase, IDisposable{
		//Constants and fields
		//*********************************************************************
		//

		private TcpClient tcpClient;
		private Stream stream;

		//Methods 
		//*********************************************************************
		//

		protected override void Dispose(bool disposing){
			if (disposing){
				DisConnect();
			}
			base.Dispose(disposing);
		}

		//Connect to server
		public bool Connect(){
			// An already connected session is left as it is; only a new client gets tried.
			if (!IsConnected){
				TcpClient client = new TcpClient();
				try{
					if ( this.ipEP != null ){
						client.Connect(this.ipEP);
					}
					// Both targets may be set; the host name attempt runs after the endpoint
					// attempt, and a failure in either is only logged here.
					if (!String.IsNullOrEmpty(hostname) && port != 0) { 
						client.Connect( hostname, port);
					}

				}
				catch (Exception ex){
					Loger.Write("[FileSession] Connect Error: ", ex);
				}
				//connected
				if (client.Connected){
					client.ReceiveBufferSize = 65536;
					client.SendBufferSize = 65536;
					tcpClient = client;
					stream = client.GetStream();
					Loger.WriteLine("[FileSession] Connect Ok.");
				}
				else{
					Loger.WriteLine("[FileSession] Connect fail.", LogLevel.Error);
				}
			}
			// Reports the stored client's state, which may come from an earlier successful call.
			return tcpClient != null && tcpClient.Connected;
		}


		//try connect to server
		public bool TryConnect(int tryTimes, int intervel){
			for ( int i = 0; i < tryTimes; i++ ){
				if (Connect()){
					return true;
				}
				// Sleeps even after the last failed attempt before giving up.
				AsyncTask.ThreadSleep(intervel);
			}
			return IsConnected;
		}

		public void DisConnect(){
			TcpClient client = tcpClient;
			if (client != null){
				// The field is cleared before closing, so IsConnected turns false at once and a
				// second call does nothing.
				tcpClient = null;
				if (client.Connected){
					try{client.Client.Close(1000);}
					catch(Exception e){OnPacketLog(e.Message, PacketDirection.Error);}
					client.Close();
					stream = null;
				}
				Loger.WriteLine("[FileSession] DisConnnected");
			}
		}



		//Properties
		//*********************************************************************
		//
		public bool IsConnected{
			get{return tcpClient != null && tcpClient.Connected;}
		}

		public TcpClient TcpClient{
			get { return tcpClient; }
		}
		public Stream Stream{
			get { return stream; }
		}

	}
}
