using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;
using ZALRELIN.Common;
using ZALRELIN.Serialization;
using System.ComponentModel;


namespace ZALRELIN.Device.Android.Protocols.Packets{
    #region queries

    [Serializable]
    public class AppInfoQuery : IQQuery {
        public MediaAction action;
		[DefaultValue(false)]
		public bool issystem;
		[System.Serializable]
		public class AppNode {
			public string packagename;
			[DefaultValue(0)]
			public int issystem;
			public AppNode(string packagename) {
				this.packagename = packagename;
			}
		}

        [XmlElement("installedappinfo")]
        public AppNode item;

		/// <summary>
		/// Paged query for installed apps; the flag chooses system or user apps.
		/// </summary>
		public AppInfoQuery( MediaAction action, int pageSize, bool isSystem) : base("installedappinfo",pageSize) {
			this.action = action;
			this.issystem = isSystem;
		}

		public AppInfoQuery( MediaAction action, string packname) : base("installedappinfo") {
			this.action = action;
			// A null or empty package name sends the query with no app element.
			if ( !String.IsNullOrEmpty(packname) ) {
				this.item = new AppNode(packname);
			}
		}
    }

    /// <summary>
    /// apk file install or uninstall
    /// </summary>
    [Serializable]
    public class AppQuery : IQQuery {
        public MediaAction action;
		[Serializable]
		public struct AppNode {
			public string sourcedir;
			[DefaultValue(0)]
			public int location;
		}


        [XmlElement("installedappinfo")]
        public AppNode item;

		/// <summary>
		/// The location enum value is sent as an int.
		/// </summary>
		public AppQuery( MediaAction action, string packagePath, AppInstallLocation location) : base("installedappinfo") {
			this.action = action;
			this.item.sourcedir = packagePath;
			this.item.location = (int)location;
		}

    }

	[Serializable]
	public class RunAppQuery : IQQuery {
		[XmlElement("installedappinfo")]
		public RunAppNode item;
		/// <summary>
		/// Serialized as an element with the fixed value "appjump", which asks the phone to open
		/// the package.
		/// </summary>
		public string action = "appjump";

		

		[Serializable]
		public struct RunAppNode {
			public string packagename;
		}
		public RunAppQuery(string packageName) : base("installedappinfo") {
			item.packagename = packageName;
		}
	}
    #endregion


    #region Responses

	[Serializable]
    public class InstalledAppResponse : IQResponse {
        public bool exist;
    }

    [Serializable]
    public class InstallAppResponse : IQResponse {

        /// <summary>
        /// Reuses the node type from AppResponse, so install results carry the same fields as the
        /// app list.
        /// </summary>
        [XmlElement("installedappinfo")]
        public AppResponse.AppNode item;

		public bool unmarket;
    }

    [Serializable]
    public class UninstallAppResponse : IQResponse {
        public int retCode;
    }

    [Serializable]
    public class MoveAppResponse : IQResponse {
        public int retCode;
    }

    [Serializable]
    public class AppResponse : IQResponse {
		
		[Serializable]
		public class AppNode{
			
			public string packagename;
			public string versionname;
			public string appname;
			public int issystem;
			public string icon;
			public string sourcedir;
			public int versioncode;
			public long size;
			public long installdate;
			public long cachesize;
			public long datasize;
			public string permissions;
			public int memory;
			public int isrunning;
			public int isextstorage;
			public int iscanmove;
			public int uid;
			public int isbootapp;
		}

        [XmlElement("installedappinfo")]
        public AppNode[] items;
    }

	[Serializable]
	public class AppBootResponse : IQResponse {

		[Serializable]
		public class ApppackagenameNode{
			public string packagename;
		}

		[XmlElement("installedappinfo")]
		public ApppackagenameNode[] items;
	}

    [Serializable]
    public class BrowserHistoryResponse : IQResponse {
        public int count;
    }

    [Serializable]
    public class MemoryPercentageResponse : IQResponse {
        public int process;
    }
    #endregion

#region Note


	#region MsgBody AppPackageAdd TMessageBody; { Notify for Application Package Add }
 
	[Serializable]
	public class AppPackageAddMsgBody : MsgBody {

		[Serializable]
		public class PackageAddNode{
			public string name;
		}

		[XmlElement("packageadd")]
		public PackageAddNode item;

	}


	#endregion

	#region MsgBody AppPackageRemove TMessageBody; { Notify for Application Package Remove }

	[Serializable]
	public class AppPackageRemoveMsgBody : MsgBody {
		[Serializable]
		public class PackageRemoveNode{
			public string name;
		}

		[XmlElement("packageremove")]
		public PackageRemoveNode item;

	}
	#endregion

	#region MsgBody RootRequestConfirm TMessageBody; {Notify for Device Root Confirm }

	[Serializable]
	public class RootRequestConfirmMsgBody : MsgBody {
		[Serializable]
		public class ConfirmOnPhoneNode{
			public ConfirmOnPhoneType type;
		}  

		[XmlElement("confirmonphone")]
		public ConfirmOnPhoneNode item;

	}

 

	#endregion

	#region MsgBody AppMessageNotify TMessageBody; { Notify for Application Message }
	[Serializable]
	public class AppMessageNotifyBody : MsgBody {
		[Serializable]
		public class AppMessageNode{
			public string tickerText;
			public string title;
			public string text;
			public string summarytext;
			public string textlines;
			public string packagename;
			public long time;
		}

		[XmlElement("notify")]
		public AppMessageNode item;

	}

  

	#endregion

	
#endregion

}
