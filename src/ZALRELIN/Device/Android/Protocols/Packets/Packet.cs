using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Security.Cryptography;
using ZALRELIN.Serialization;
using ZALRELIN.Device.Android.Protocols;


namespace ZALRELIN.Device.Android.Protocols.Packets{
	//***************************************************************************
	//                                IQPacket
	//***************************************************************************
#region IQPacket
	[XmlRoot("iq")]
	public class IQPacket : Packet{
		//Fields
		private IQPacketType iqtype;
		private IQQuery query;

		//Methods
		public IQPacket(IQPacketType iqtype, IQQuery query) {
			this.query = query;
			this.iqtype = iqtype;
		}

		/// <summary>
		/// The base call writes the id attribute first; the query child is written only for get and
		/// set packets, so other types carry no body.
		/// </summary>
		public override void Save(XmlElement Node){
			base.Save(Node);

			XmlUtils.SetXmlNodeAttribute(Node, "type", iqtype.ToString());
			switch ( iqtype ){
			case IQPacketType.get:
			case IQPacketType.set:
				if ( query != null ){
					SimpleXmlSerializer Xml = new SimpleXmlSerializer();
					XmlElement e = Xml.SerializeToNewChild(Node,query);
					// After serialization the query can add its own content to the new child
					// element.
					query.Save(e);
				}
				break;
			}
		}

		//Properties
		public IQPacketType IQType {
			get { return iqtype; }
			set { iqtype = value; }
		}

		public IQQuery Query {
			get { return query; }
		}

		public override string NodeName {
			get { return "iq"; }
		}
	}

#endregion

	//***************************************************************************
	//                             IQResponsePacket
	//***************************************************************************
#region IQResponsePacket

	[XmlRoot("iq")]
	public class IQResponsePacket : Packet{
		//Constants and fields
		//*********************************************************************
		//
		private const string ParamAttrName = "param";
		private const string ErrorTextSetNothing = "set nothing";
		private XmlElement node;
		private IQResponseType iqtype;
		private IQResponse response;
		private Type responseType;
		private int errorCode;
		private string errorText;





		//Methods and Functions
		//*********************************************************************
		//


#region public
		//Constructor
		internal IQResponsePacket(XmlElement node, Type responseType ) {
			this.node = node;
			this.responseType = responseType;
			Load(node);
		}

		/// <summary>
		/// A missing or unknown type attribute is treated as an error reply.
		/// </summary>
		protected override void Load(XmlElement Node){
			base.Load(Node);
			string strType = Node.GetAttribute("type");
			if (!String.IsNullOrEmpty(strType)){
				try{iqtype = (IQResponseType)Enum.Parse(typeof(IQResponseType),strType,true);}
				catch (Exception ){ iqtype = IQResponseType.error;}
			}
			else{
				iqtype = IQResponseType.error;
			}
			switch ( iqtype ){
				case IQResponseType.error:
					{//error
						XmlElement ErrorNode = (XmlElement)XmlUtils.FindChildNode(Node, "error" );
						if ( ErrorNode != null ) {
							errorCode = XmlUtils.StrToIntDef ( XmlUtils.GetXmlNodeAttribute ( ErrorNode, "code" ), 0);
							errorText = ErrorNode.InnerText;
							// Keeps only the text after the "Exception:" marker; a marker at
							// position 0 is not stripped.
							int pos = errorText.IndexOf("Exception:", StringComparison.InvariantCultureIgnoreCase );
							if ( pos > 0 ){
								errorText = errorText.Substring( pos + "Exception:".Length);
								//change to resonse
								if ( string.Compare(errorText, ErrorTextSetNothing, true ) == 0 ){
									this.iqtype = IQResponseType.response;
									SimpleXmlSerializer Xml = new SimpleXmlSerializer();
									response = (IQResponse)Xml.Deserialize(ErrorNode, responseType);
								}
							}
						}
						break;
					}
				case IQResponseType.response:
					{//response
						XmlElement body = (XmlElement)XmlUtils.FindChildNode(Node, "response" );
						if ( body != null ){
							SimpleXmlSerializer Xml = new SimpleXmlSerializer();
							response = (IQResponse)Xml.Deserialize(body, responseType);
						}
						break;
					}
			}
		}




		/// <summary>
		/// Parses the stored element again with T as the target type, replacing the current
		/// response.
		/// </summary>
		public T GetResponse<T>() where T : IQResponse {
			if ( node != null ){
				responseType = typeof(T);
				Load(node);
				return (T)Response;
			}
			return null;
		}

		//Properties
		//*********************************************************************
		//

		public IQResponseType IQType {
			get { return iqtype; }
			set { iqtype = value; }
		}

		public IQResponse Response {
			get { return response; }
		}

		public int ErrorCode {
			get { return errorCode; }
		}
		public string ErrorText {
			get { return errorText; }
			set { errorText = value; }
		}
		
		public override string NodeName{
			get { return "iq";}
		}
#endregion


	}

#endregion

	//***************************************************************************
	//                          IQResponseEventArgs 
	//***************************************************************************
	#region IQResponseEventArgs 

	public class IQResponseEventArgs : EventArgs {
		
		private IQResponsePacket responseIq;
		private XmlElement responsePacket;
		private IQResponseType state;
		private object userState;
		private ICollection pageitems;

		//Methods
		public IQResponseEventArgs(IQResponseType state, object userState) {
			this.state = state;
			this.userState = userState;
		}

		/// <summary>
		/// An unlisted status leaves state at the enum's default value.
		/// </summary>
		public IQResponseEventArgs(TaskCompletedStatus status, object userState) {
			switch ( status ){
				case TaskCompletedStatus.Completed:state = IQResponseType.response;break;
				case TaskCompletedStatus.Error: state = IQResponseType.error; break;
				case TaskCompletedStatus.Cancelled: state = IQResponseType.cancelled; break;
				case TaskCompletedStatus.TimeOut: state = IQResponseType.timeout; break;
			}
			this.userState = userState;
		}


		public IQResponseEventArgs(XmlElement packet, object userState) {
			this.responsePacket = packet;
			this.userState = userState;
			if ( packet != null ){
				// Parsed with the base response type; callers use GetResponse<T> for the typed
				// body.
				responseIq = new IQResponsePacket(packet,typeof(IQResponse));
				state = responseIq.IQType;
			}
			else{
				state = IQResponseType.error;
			}
		}

		/// <summary>
		/// Builds a new packet from the saved XML each call, so the typed body is not cached.
		/// </summary>
		public T GetResponse<T>() where T : IQResponse {
			if ( responsePacket != null ){
				responseIq = new IQResponsePacket(responsePacket,typeof(T));
				return (T)responseIq.Response;
			}
			return null;
		}

		public XmlElement ResponseXml {
			get { return  responsePacket; }
		}

		public Exception Exception {
			get {
				// An error without a parsed packet, and any state other than error or timeout,
				// gives a generic error with code 0.
				if ( state != IQResponseType.response ){
					switch ( state ){
						case IQResponseType.error:
							if ( responseIq != null ){
								return new ResponseErrorException(responseIq.ErrorCode, responseIq.ErrorText);
							}
							break;
						case IQResponseType.timeout:
							return new IQTimeoutException();
					}
					return new ResponseErrorException(0,"error");
				}
				return null;
			}
		}

		public int ErrorCode {
			get {
				if ( responseIq != null ){
					return responseIq.ErrorCode;
				}
				return 0;
			}
		}
		public string ErrorText {
			get {
				if ( responseIq != null ){
					return responseIq.ErrorText;
				}
				return string.Empty;
			}
			set {
				if ( responseIq != null ){
					responseIq.ErrorText = value;
				}
			}
		}

		public SyncCompletedEventArgs ToSyncCompletedEventArgs(IAsyncTask task, object userState){
			return ToSyncCompletedEventArgs(task, userState, null);
		}

		public SyncCompletedEventArgs ToSyncCompletedEventArgs(IAsyncTask task, object userState, object syncObject ){
			TaskCompletedStatus result = TaskCompletedStatus.None;
			switch ( State ){
				case IQResponseType.response: result = TaskCompletedStatus.Completed; break;
				case IQResponseType.cancelled: result = TaskCompletedStatus.Cancelled; break;
				case IQResponseType.timeout: result = TaskCompletedStatus.TimeOut; break;
				case IQResponseType.error:  result = TaskCompletedStatus.Error; break;
			}
			int errorCode = 0;
			string errtxt = string.Empty;
			if (responseIq != null ){
				errorCode = responseIq.ErrorCode;
				errtxt = responseIq.ErrorText;
			}
			return new SyncCompletedEventArgs( task, userState, syncObject,responseIq, result, errorCode, errtxt, null );
		}

		public SyncItemCompletedEventArgs ToSyncItemCompletedEventArgs(IAsyncTask task, object userState, object syncObject, SyncItemAction action ){
			TaskCompletedStatus status = TaskCompletedStatus.None;
			switch ( State ){
				case IQResponseType.response: status = TaskCompletedStatus.Completed; break;
				case IQResponseType.cancelled: status = TaskCompletedStatus.Cancelled; break;
				case IQResponseType.timeout: status = TaskCompletedStatus.TimeOut; break;
				case IQResponseType.error:  status = TaskCompletedStatus.Error; break;
			}
			int code = 0;
			string text = string.Empty;
			if (responseIq != null ){
				code = responseIq.ErrorCode;
				text = responseIq.ErrorText;
			}
			return new SyncItemCompletedEventArgs( task, userState, syncObject, responseIq, status, code, text, null, action );
		}




		//Properties
		//*********************************************************************
		//

		public object UserState {
			get { return userState;}
		}

		public bool IsFirstPage{
			get{
				// With no parsed response the result counts as a single page, so it is both first
				// and last.
				return (responseIq == null || responseIq.Response == null ) || responseIq.Response.IsFirstPage;
			}
		}
		public bool IsLastPage{
			get{
				return (responseIq == null || responseIq.Response == null ) || responseIq.Response.IsLastPage;
			}
		}


		public IQResponseType State {
			get { return this.state; }
			internal set { this.state = value;}
		}

		public IQResponsePacket ResponsePacket {
			get { return responseIq; }
		}


		internal ICollection PageItems {
			get { return pageitems; }
			set { this.pageitems = value;}
		}


	}

	#endregion

	//***************************************************************************
	//                          ResponseErrorException
	//***************************************************************************
#region ResponseErrorException
	public class ResponseErrorException : Exception {
		private int errorCode;
		public ResponseErrorException(int errorCode, string errorText ) : base(errorText) {
			this.errorCode = errorCode;
		}
		public int ErrorCode {
			get { return errorCode; }
		}
	}
#endregion

	//***************************************************************************
	//                          IQTimeoutException
	//***************************************************************************
#region IQTimeoutException
	public class IQTimeoutException : Exception {
		public IQTimeoutException() : base() {
		}
	}
#endregion

	//***************************************************************************
	//                             IQBase
	//***************************************************************************
#region IQPacketBase
	[Serializable]
	[System.Xml.Serialization.XmlRoot("query")]
	public class IQQuery{
		[System.Xml.Serialization.XmlAttribute("ns")]
		public string ns;

		[System.Xml.Serialization.XmlAttribute("param")]
		public string param;

		public IQQuery() {
		}

		public IQQuery(string ns) {
			this.ns = ns;
		}

		/// <summary>
		/// Encodes paging into the param attribute. Values that fit (total up to 7905, up to 31
		/// pages, page size up to 255) are packed into one hex number: total in bits 18 and up,
		/// page index in bits 13-17, page count in bits 8-12, page size in bits 0-7. For example,
		/// total 100, index 2, count 5 and size 20 give 0x1904514, written "1904514". Larger values
		/// use a hex list separated by '|'.
		/// </summary>
		public IQQuery(string ns, int pageSize, int pageCount, int pageIndex, int total) {
			this.ns = ns;
			int ONE_PAGE_MAX = 7905;
			if (total > ONE_PAGE_MAX || pageCount > 31 || pageSize > 255){
				// On a first request with no total, only the page count and size are sent, or only
				// the size when the count is zero.
				if (total == 0 && pageIndex == 0){
					param = pageCount == 0 ? pageSize.ToString("x") : string.Format(System.Globalization.NumberFormatInfo.InvariantInfo,"{0:x}|{1:x}", pageCount, pageSize);
				}
				else{
					param = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "{0:x}|{1:x}|{2:x}|{3:x}", total, pageIndex, pageCount, pageSize);
				}
			}
			else{
				// Each field is masked, so an index above 31 is cut to its low 5 bits.
				int n = ((total & 0x3fff) << 18) + ((pageIndex & 0x1f) << 13) + ((pageCount & 0x1F) << 8 ) + (pageSize & 0xff);
				param = Convert.ToString(n, 16);
			}
			
		}


		public IQQuery(string ns, int pageSize) : this(ns, pageSize, 0,0,0) {
		}


		public virtual void Save(XmlElement node){
			
		}
	}

#endregion
	//***************************************************************************
	//                            IQResponse
	//***************************************************************************
#region IQResponse
	[Serializable]
	[System.Xml.Serialization.XmlRoot("response")]
	public class IQResponse{
		private string paramstr;

		[XmlAttribute("ns")]
		public string ns;
		public IQResponse() {
		}

		public IQResponse(string ns) {
			this.ns = ns;
		}

		[XmlAttribute("param")]
		public string param {
			get { return paramstr; }
			// Decodes the format written by IQQuery. In the '|' form, fields are read from the
			// right, size first, so shorter lists still fill the size and count.
			set {
				this.paramstr = value;
				try{
					if (!String.IsNullOrEmpty(value)){
						int pos = value.LastIndexOf('|');
						if (pos >= 0){
							string[] ss = value.Split('|');
							int n = ss.Length;
							for (pos = 0; pos < n; pos++ ) {
								string s = ss[n - 1 - pos];
								try {
									int val = Convert.ToInt32(s, 16);
									switch (pos ) {
										case 0:
											this.PageSize = val;
											break;
										case 1:
											this.PageCount = val;
											break;
										case 2:
											this.PageIndex = val;
											break;
										case 3:
											this.Total = val;
											break;
									}
								}
								catch { }
							}
						}
						else{
							int val = Convert.ToInt32(value,16);
							this.Total = (val >> 18) & 0x3fff;
							// A packed count of zero is read as one page, and the index is clamped
							// to the last page.
							this.PageCount = Math.Max(1, (val >> 8) & 0x1f);
							this.PageIndex = Math.Min( (val >> 13) & 0x1f, this.PageCount -1);
							this.PageSize = val & 0xff;
						}
					}
				}
				catch{
					// On a parse failure the page index and count are reset to zero; the size and
					// total keep what was read.
					this.PageIndex = this.PageCount = 0;
				}
			}
		}

		[XmlIgnore]
		public int PageSize {
			get;
			protected set;
		}
		[XmlIgnore]
		public int PageIndex {
			get;
			protected set;
		}
		[XmlIgnore]
		public int PageCount {
			get;
			protected set;
		}
		[XmlIgnore]
		public int Total {
			get;
			protected set;
		}

		/// <summary>
		/// first page index:  0 .. n-1
		/// </summary>
		[XmlIgnore]
		public bool IsFirstPage {
			get { return PageIndex == 0; }
		}

		[XmlIgnore]
		public bool IsLastPage {
			// A response with no page count is always treated as the last page.
			get { return PageCount == 0 || PageIndex >= PageCount - 1; }
		}

		[XmlIgnore]
		public bool IsPaging {
			get { return PageCount > 0; }
		}

		public int ProgressPercentage {
			get{
				if ( PageCount > 0 ){
					// With 4 pages, index 0 gives 25 and index 3 gives 100.
					return ((PageIndex + 1) * 100) / PageCount;
				}
				return 100;
			}
		}
	}
#endregion

	//***************************************************************************
	//                             MsgPacket
	//***************************************************************************
#region MsgPacket
	public class MsgPacket : Packet{
		//Fields
		private MsgPacketType msgType;
		private MsgBody body;

		//Methods
		public MsgPacket(MsgPacketType msgType, MsgBody body) {
			this.msgType = msgType;
			this.body = body;
		}

		public override void Save(XmlElement Node){
			base.Save(Node);

			Node.SetAttribute( "type", msgType.ToString());
			if ( body != null ){
				SimpleXmlSerializer Xml = new SimpleXmlSerializer();
				Xml.SerializeToNewChild(Node,body);
			}
		}

		//Properties
		public MsgPacketType MsgType {
			get { return msgType; }
			set { msgType = value; }
		}

		public MsgBody Body {
			get { return body; }
		}

		public override string NodeName {
			get { return "msg"; }
		}
	}

#endregion

	//***************************************************************************
	//                           MsgResponsePacket
	//***************************************************************************
#region MsgResponsePacket
	public class MsgResponsePacket: Packet{
		//Fields
		private MsgResponseType msgType;
		private MsgBody body;
		private Type bodyType;
		private int errorCode;
		private string errorText;

		//Methods
		public MsgResponsePacket(MsgResponseType msgType){
			this.msgType = msgType;
		}

		public MsgResponsePacket(XmlElement Node,Type bodyType){
			this.bodyType = bodyType;
			Load(Node);
		}

		/// <summary>
		/// As with IQ replies, a missing or unknown type is treated as an error, and only notify
		/// packets get a body.
		/// </summary>
		protected override void Load(XmlElement Node){
			base.Load(Node);
			string strType = Node.GetAttribute("type");
			if (!String.IsNullOrEmpty(strType)){
				try{msgType = (MsgResponseType)Enum.Parse(typeof(MsgResponseType),strType,true);}
				catch (Exception ){ msgType = MsgResponseType.error;}
			}
			else{
				msgType = MsgResponseType.error;
			}
			switch ( msgType){
				case MsgResponseType.error:
				{//error
					XmlElement ErrorNode = (XmlElement)XmlUtils.FindChildNode(Node, "error" );
					if ( ErrorNode != null ) {
						errorCode = XmlUtils.StrToIntDef ( XmlUtils.GetXmlNodeAttribute ( ErrorNode, "code" ), 0);
						errorText = ErrorNode.InnerText;
					}
					break;
				}
				case MsgResponseType.notify:
				{//response
					XmlElement body = (XmlElement)XmlUtils.FindChildNode(Node, "body" );
					if ( body != null ){
						SimpleXmlSerializer Xml = new SimpleXmlSerializer();
						this.body = (MsgBody)Xml.Deserialize(body, bodyType);
					}
					break;
				}
			}
		}



		//Properties
		//*********************************************************************
		//
		public MsgResponseType MsgType {
			get { return msgType; }
		}

		public MsgBody Body {
			get { return body; }
		}

		public int ErrorCode {
			get { return errorCode; }
		}
		public string ErrorText {
			get { return errorText; }
		}

		public override string NodeName {
			get { return "msg"; }
		}

	}


#endregion

	//***************************************************************************
	//                            MsgResponseEventArgs 
	//***************************************************************************
#region MsgResponseEventArgs 

	public class MsgResponseEventArgs : EventArgs {
		
		private MsgResponsePacket responseIq;
		private XmlElement responsePacket;
		private MsgResponseType state;
		private object userState;

		//Methods
		public MsgResponseEventArgs(MsgResponseType state, object userState) {
			this.state = state;
			this.userState = userState;
		}

		public MsgResponseEventArgs(XmlElement packet, object userState) {
			this.responsePacket = packet;
			this.userState = userState;
			if ( packet != null ){
				responseIq = new MsgResponsePacket(packet,typeof(MsgBody));
				state = responseIq.MsgType;
			}
			else{
				state = MsgResponseType.error;
			}
		}

		public T GetBody<T>() where T : MsgBody {
			// Parses the saved element again with T as the body type; a null packet is not checked
			// before it is passed on.
			MsgResponsePacket accept = new MsgResponsePacket(responsePacket,typeof(T));
			return (T)accept.Body;
		}

		public Exception Exception {
			get {
				if ( state != MsgResponseType.notify ){
					switch ( state ){
						case MsgResponseType.error:
							if ( responseIq != null ){
								return new ResponseErrorException(responseIq.ErrorCode, responseIq.ErrorText);
							}
							break;
						case MsgResponseType.timeout:
							return new IQTimeoutException();
					}
					return new ResponseErrorException(0,"error");
				}
				return null;
			}
		}
		public SyncCompletedEventArgs ToSyncCompletedEventArgs(object userState){
			SyncResult result = SyncResult.None;
			switch ( State ){
				case MsgResponseType.notify: result = SyncResult.Ok; break;
				case MsgResponseType.cancelled: result = SyncResult.Cancelled; break;
				case MsgResponseType.timeout: result = SyncResult.TimeOut; break;
				case MsgResponseType.error:  result = SyncResult.Error; break;
			}
			int errorCode = 0;
			string errtxt = string.Empty;
			if (responseIq != null ){
				errorCode = responseIq.ErrorCode;
				errtxt = responseIq.ErrorText;
			}
			return new SyncCompletedEventArgs( userState, null, result, errorCode, errtxt, null );
		}



		//Properties
		//*********************************************************************
		//

		public object UserState {
			get { return userState;}
		}

		public MsgResponseType State {
			get { return state; }
		}

		public MsgResponsePacket ResponsePacket {
			get { return this.responseIq; }
		}



	}

	#endregion

	//***************************************************************************
	//                             MsgBodyBase
	//***************************************************************************
#region MsgPacketBase
	[Serializable]
	[System.Xml.Serialization.XmlRoot("body")]
	public class MsgBody{
		
		[System.Xml.Serialization.XmlAttribute]
		public string ns;


		[System.Xml.Serialization.XmlAttribute]
		public string from;

		[System.Xml.Serialization.XmlAttribute]
		public string to;

        [XmlText]
		public string Text;
	}

#endregion


	//***************************************************************************
	//                           Packet
	//***************************************************************************
#region Packet
	public class Packet{
		private string id;

		//Methods
		public static Packet FromXml(XmlElement Node){
			if ( XmlUtils.SameText(Node.Name, "iq") ){
				IQResponsePacket iqPacket = new IQResponsePacket(Node,typeof( IQResponse ));
				return iqPacket; 
			}
			else if ( XmlUtils.SameText ( Node.Name , "msg" )) {
				MsgResponsePacket msgPacket = new MsgResponsePacket(Node,typeof(MsgBody));
				return msgPacket;
			}
			else {
				Packet packet = new Packet();
				packet.Load(Node);
				return packet;
			}
		}

		protected virtual void Load(XmlElement Node){
			// GetAttribute returns an empty string when there is no id.
			this.id = Node.GetAttribute("id");
			this.nodeName =  Node.Name;
		}

		public virtual void Save(XmlElement Node){
			Node.SetAttribute( "id", id);
		}

		public string Id {
			get { return id; }
			internal set { id  = value; }
		}

		private string nodeName;
		public virtual string NodeName {
			get { return nodeName;}
		}
	}
#endregion
}
