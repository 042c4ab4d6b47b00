/*
 * Packet classes for the Android device protocol, each mapped to XML by System.Xml.Serialization
 * attributes. Requests derive from IQQuery and pass a tag string to its constructor (ftp, notify,
 * wallpaper, sms, thread, filestream); replies derive from IQResponse; message bodies derive from
 * MsgBody. Public fields carry the payload, and nested classes and structs model child elements.
 * XmlElement, XmlRoot and XmlAttribute set the wire names where they differ from the C# names.
 */
using System;
using System.Xml.Serialization;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Utility;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region 

    /// <summary>
    /// Reply with a displaysetting element that holds the brightness and screentimeout values.
    /// </summary>
    [Serializable]
    public class DisplaySettingResponse : IQResponse
    {
        public DisplaySettingNode displaysetting;
        #region 
        [Serializable]
        public class DisplaySettingNode
        {
           
            public int brightness;

            public long screentimeout;

        }
        #endregion
    }
    #endregion

    #region "FTPQuery"
    /// <summary>
    /// Request with the fixed action add and an ftp element that carries the command port, data
    /// port and charset.
    /// </summary>
    [Serializable()]
    public class FTPQuery : IQQuery
    {

        public FileAction action;

        [Serializable]
        public class FTPNode
        {
            public int cmdport;

            public int dataport;

            public string charset;
        }

        [XmlElement("ftp")]
        public FTPNode item;

        /// <summary>
        /// Initializes a new instance of the <see cref="FTPQuery"/> class.
        /// </summary>
        /// <param name="cmdport"></param>
        /// <param name="dataport"></param>
        public FTPQuery(int cmdport, int dataport)
            : base("ftp")
        {
            action = FileAction.add;
            item = new FTPNode();
            item.cmdport = cmdport;
            item.dataport = dataport;
            // Sends the web name of this host's Encoding.Default as the charset.
            item.charset = System.Text.Encoding.Default.WebName;
        }
    }
    #endregion

    #region FTPResponse
    /// <summary>
    /// Reply with one enabled value; because FTPNode is a struct, ftp can never be null and reads 0
    /// when the reply leaves it out.
    /// </summary>
    [Serializable()]
    public class FTPResponse : IQResponse
    {
        [Serializable()]
        public struct FTPNode
        {
            public int enabled;
        }

        public FTPNode ftp;
    }
    #endregion

    #region StatisticsResponse
    /// <summary>
    /// Reply with per-category statistics under a deviceinfo element, one StatNode per data
    /// category.
    /// </summary>
    [Serializable]
    public class StatisticsResponse : IQResponse
    {
        public DeviceInfoNode deviceinfo;

        #region DeviceInfoNode
        [Serializable]
        public class DeviceInfoNode
        {
            public StatNode contact;

            public StatNode sms;

            public StatNode renvatec;

            public StatNode installedappinfo;

            public StatNode image;

            public StatNode audio;

            public StatNode video;

            public StatNode allinstalledappinfo;

            /// <summary>
            /// event is a C# keyword, so the field is named events and XmlElement maps it to the
            /// wire name "event".
            /// </summary>
            [XmlElement("event")]
            public StatNode events;

            public StatNode calllog;
        }
        #endregion

        #region StatNode
        /// <summary>
        /// A value type, so each category in DeviceInfoNode exists with zero counts and sizes even
        /// when the reply omits it.
        /// </summary>
        [Serializable]
        public struct StatNode
        {
            public int length;

            public long size;

            public long sdPathSize;

            public long sdextPathSize;
        }
        #endregion
    }
    #endregion

    #region DaemonRootPowerResponse
    /// <summary>
    /// Reply whose deviceinfo element carries the myroot value.
    /// </summary>
    [Serializable]
    public class DaemonRootPowerResponse : IQResponse
    {
        [XmlElement("deviceinfo")]
        public DaemonRootNode deviceinfo;

        [Serializable]
        public class DaemonRootNode
        {
            public int myroot;
        }
    }
    #endregion

    #region DeviceScreenRotation
    /// <summary>
    /// Reply whose deviceinfo element carries the rotation value.
    /// </summary>
    [Serializable]
    public class DeviceScreenRotation : IQResponse
    {
        [XmlElement("deviceinfo")]
        public ScreenRotation screenRotation;

        [Serializable]
        public class ScreenRotation
        {
            public int rotation;
        }
    }
    #endregion

    #region BatteryNotifyMsgBody
    /// <summary>
    /// Battery notification; batterylevel arrives as text, while batterystate and batterystatus are
    /// integers.
    /// </summary>
    [Serializable()]
    public class BatteryNotifyMsgBody : MsgBody
    {
        [XmlElement("batteryinfo")]
        public BatteryInfoNode item;

        [Serializable]
        public class BatteryInfoNode
        {
            public string batterylevel;

            public int batterystate;

            /// <summary>
            /// 该参数取值范围和BatteryManager.EXTRA_STATUS相同
            /// </summary>
            public int batterystatus;
        }
    }
    #endregion

    #region StatisticsNotifyMsgBody
    [Serializable()]
    public class StatisticsNotifyMsgBody : MsgBody
    {
        public int recommend;
    }
    #endregion

    #region ScreenStatusNotifyMsgBody
    /// <summary>
    /// Screen notification whose screeninfo element carries screenstate.
    /// </summary>
    [Serializable()]
    public class ScreenStatusNotifyMsgBody : MsgBody
    {
        [XmlElement("screeninfo")]
        public Screeninfo item;

        [Serializable]
        public class Screeninfo
        {
            /// <summary>
            /// 手机状态
            /// 状态位值的意义未定义
            /// </summary>
            public int screenstate;
        }
    }
    #endregion
    #region NotifyQuery
    /// <summary>
    /// Request under the notify tag carrying an action.
    /// </summary>
    [Serializable]
    public class NotifyQuery : IQQuery
    {
        public string action;
        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyQuery"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        public NotifyQuery(NotifyAction action)
            : base("notify")
        {
            // The enum is stored through ToString, so the XML carries the member's name rather
            // than its number.
            this.action = action.ToString();
        }
    }
    #endregion

    #region NotifyResponse
    /// <summary>
    /// isrunning is mapped twice, once directly on the response and once inside the notify element.
    /// </summary>
    [Serializable()]
    public class NotifyResponse : IQResponse
    {
        [XmlElement("notify")]
        public notify item;
        public bool isrunning;
        [Serializable]
        public class notify
        {
            public bool isrunning;
        }
    }
    #endregion



    ////MG服务状态通知
    #region MGNotifySeviceBody
    [Serializable()]
    public class MGNotifySeviceBody : MsgBody
    {
        /// <summary>
        /// The service state arrives in a deviceinfo element with a single isrunning flag.
        /// </summary>
        [XmlElement("deviceinfo")]
        public NotifySevice item;

        [Serializable]
        public class NotifySevice
        {
            public bool isrunning;
           
        }
    }   
    #endregion


    #region WallpaperSettingQuery

    /// <summary>
    /// Request under the wallpaper tag; the node can carry both the home screen and the lock screen
    /// wallpaper paths.
    /// </summary>
    [Serializable]
    public class WallpaperSettingQuery: IQQuery
    {
        public MediaAction action;

        [XmlElement("wallpaper")]
        public WallpaperSettingNode setting;

        public WallpaperSettingQuery(MediaAction action, WallpaperSettingNode node)
            : base("wallpaper")
        {
            setting = node;
            this.action = action;
        }

    }

    [Serializable]
    public class WallpaperSettingNode
    {
        public string homescreenwallpaper;

        public string lockscreenwallpaper;
    }
    #endregion
    
    #region RingtonePack
    /// <summary>
    /// Shared fields for both ringtone kinds; the two subclasses add only their XmlRoot names,
    /// sysringtone and userringtone, which decide the root element when one is serialized on its
    /// own.
    /// </summary>
    [Serializable()]
    public class RingtonePack
    {
        public int id;

        /// <summary>
        /// 取值范围：1，4，8，平台不识别类型。
        /// type为1时，保存的部分铃声类型。
        /// type为4时，自定义铃声设置。
        /// type为8时，通知类设置。
        /// </summary>
        public RingTonetype type;

        public string path;

        public string name;

    }

    [Serializable()]
    [XmlRoot("sysringtone")]
    public class SystemRingtonePack : RingtonePack
    {
    }

    [Serializable()]
    [XmlRoot("userringtone")]
    public class UserRingtonePack : RingtonePack
    {
    }
    #endregion

    #region SmsQuery 设备信息请求
    /// <summary>
    /// Request under the sms tag for the messages of one thread; the action is always "all".
    /// </summary>
    [Serializable]
    public class SmsQuery : IQQuery
    {
        [Serializable]
        public struct ThreadNode
        {
            [XmlAttribute]
            public Int32 id;
        }

        public string action;

        public ThreadNode thread;

        /// <summary>
        /// 获取会话消息
        /// </summary>
        /// <param name="threadId"></param>
        public SmsQuery(Int32 threadId) : base("sms")
        {
            // thread is a struct field, so its id is set in place without creating a ThreadNode,
            // and XmlAttribute writes the id as an attribute of the thread element.
            thread.id = threadId;
            action = "all";
        }

    }
    #endregion

    #region RENVATECUpdateQuery 设备信息请求
    /// <summary>
    /// Goes out under the filestream tag rather than sms, with the fixed action insertmmspart.
    /// </summary>
    [Serializable]
    public class RENVATECUpdateQuery : IQQuery
    {
        public string action;
        public int mediaid;
        public long length;
        /// <summary>
        /// 增加彩信附件
        /// </summary>
        /// <param name="mediaid">一条彩信中多个附件的序列。</param>
        /// <param name="length">多个附件添加时需要用到，附件file的长度</param>
        public RENVATECUpdateQuery(int mediaid, long length)
            : base("filestream")
        {
            this.mediaid = mediaid;
            this.length = length;
            this.action = "insertmmspart";
        }
    }
    #endregion

    #region SmsUpdateQuery 消息批量更新请求
    /// <summary>
    /// Single-message request under the sms tag; the node is written as one sms element.
    /// </summary>
    [Serializable]
    public class SmsUpdateQuery : IQQuery
    {
        public MediaAction action;

        [XmlElement("sms")]
        public SmsResponse.SmsNode sms;

        public SmsUpdateQuery(MediaAction action, SmsResponse.SmsNode item) : base("sms")
        {
            this.action = action;
            this.sms = item;
        }
    }
    #endregion

    #region SmsBatchUpdateQuery 消息批量更新请求
    [Serializable]
    public class SmsBatchUpdateQuery : IQQuery
    {
        public MediaAction action;

        /// <summary>
        /// XmlElement on the array writes each node directly as a repeated element, with no
        /// wrapping array element.
        /// </summary>
        [XmlElement()]
        public DataSubNode[] nodes;

        public SmsBatchUpdateQuery(MediaAction action, DataSubNode[] nodes) : base("sms")
        {
            this.action = action;
            this.nodes = nodes;
        }
    }
    #endregion

    #region SmsThreadUpdateQuery 消息会话删除请求
    [Serializable]
    public class SmsThreadUpdateQuery : IQQuery
    {
        public MediaAction action;
        
        [XmlElement("thread")]
        public SmsThreadResponse.SmsThreadNode thread;

        public SmsThreadUpdateQuery(MediaAction action, SmsThreadResponse.SmsThreadNode thread)
            : base("thread")
        {
            this.action = action;
            this.thread = thread;
        }
        /// <summary>
        /// Refers to a thread by id only, with action none; the other SmsThreadNode fields keep
        /// their defaults.
        /// </summary>
        public SmsThreadUpdateQuery(int threadId) : base("thread")
        {
            action = MediaAction.none;
            thread = new SmsThreadResponse.SmsThreadNode();
            thread.id = threadId;
        }
    }
    #endregion

    #region SmsThreadQuery 消息会话删除请求
    [Serializable]
    public class SmsThreadQuery : IQQuery
    {
        public MediaAction action;

        [XmlElement("thread")]
        public SmsThreadResponse.SmsThreadNode thread;

        /// <summary>
        /// Same shape as the id-only SmsThreadUpdateQuery constructor, but with the action chosen
        /// by the caller.
        /// </summary>
        public SmsThreadQuery(MediaAction action, int threadId) : base("thread")
        {
            this.action = action;
            thread = new SmsThreadResponse.SmsThreadNode();
            thread.id = threadId;
        }
    }
    #endregion

    #region SmsResponse 交互返回
    [Serializable]
    public class SmsResponse : IQResponse
    {
        #region SmsNode
        /// <summary>
        /// One message as listed or sent; smstype is marked XmlIgnore and so never travels in the
        /// XML.
        /// </summary>
        [Serializable]
        [XmlRoot("sms")]
        public class SmsNode : DataSubNode
        {
            /// <summary>
            /// 
            /// 发件人地址，手机号（内带type="pdu",present="1"等属性，用来表示手机号类型）。
            /// </summary>
            [XmlElement("number")]
            public string number;

            [System.ComponentModel.DefaultValue(0)]
            public int contactid;

            public string name;

            /// <summary>
            /// 
            /// 会话id，短信、彩信通过这个id确定是属于哪个“短信会话”。
            /// </summary>
            [System.ComponentModel.DefaultValue(0)]
            public int threadid;

            /// <summary>
            /// 时间
            /// pdu时间MM/dd//yyyy hh:mm:ss  mm表示分钟 PC解析使用时间函数表示例TimeSpan ts = new TimeSpan(DateTime.Parse("1970-1-1 08:00:00").Ticks);
            /// pduresult_time /1000 + ts.Seconds
            ///- Int. The date the message was sent.
            /// </summary>
            [System.ComponentModel.DefaultValue(0)]
            public long time;

            public string content;

            /// <summary>
            /// 未存储的文件上传是根据后缀设置消息类型smstype="1"：txt，smstype="3"：renvatec,smstype="4"：vcard,smstype="5"：vcalendar
            /// </summary>
            [XmlIgnore()]
            public ZALRELIN.Device.SmsType smstype;

            /// <summary>
            /// 标识收发状态
            ///接收："1"
            ///发送："2"
            ///已发送："4"
            ///草稿："5"
            ///待发送："6"
            /// </summary>
            [System.ComponentModel.DefaultValue(PacketSmsSendState.None)]
            public PacketSmsSendState type;

            /// <summary>
            /// - Int. 1 if the message has been read, 0 otherwise.
            /// </summary>
            [System.ComponentModel.DefaultValue(0)]
            public int read;

             [System.ComponentModel.DefaultValue(0)]
            /// <summary>
            /// - Int. 1 if the message is locked, 0 otherwise.
            /// </summary>
            public int locked;

            public string subject;

            /// <summary>
            /// - The message subject. Not all messages have this,
            ///Short（查询整体消息列表时不会包含）：不显示body内容
            /// </summary>
            public pdu pdu;

            /// <summary>
            /// - The message body. Not all messages have this.
            /// 查询整体消息列表时不会包含,如需获取则需要通过单条消息id进行查询
            /// </summary>
            public part[] parts;
        }
        #endregion

        

        #region pdu
        [Serializable()]
        public class pdu
        {
            /// <summary>
            /// Every new pdu starts with these multipart RENVATEC header values. Callers override only
            /// what differs.
            /// </summary>
            public pdu()
            {
                ct_t = "application/vnd.wap.multipart.related";
                m__cls = "personal";
                m__type = "128";
                v = "18";
                pri = 129;
                rr = 129;
                d__rpt = 129;
                sub_cs = 0;
                seen = 0;
                m__size = 0;
            }

            public string ct_t;

            public string sub;

            public int sub_cs;

            /// <summary>
            /// The constructor leaves exp unset, so a new pdu has exp 0, while its DefaultValue is
            /// 0x7fffffff (int.MaxValue).
            /// </summary>
            [System.ComponentModel.DefaultValue(0x7fffffff)]
            public int exp;

            public string m__cls;

            public string m__type;

            public string v;

            public int m__size;

            public int pri;

            public int rr;

            public int d__rpt;

            public int seen;
        }
        #endregion

        /// <summary>
        /// Each message is a repeated sms element directly under the response.
        /// </summary>
        [XmlElement("sms")]
        public SmsNode[] items;

        public SmsAction action;

        #region part
        [Serializable()]
        public class part
        {
            public part()
            {
                // chset is the only field the constructor sets, so every new part starts with
                // "106".
                chset = "106";
            }

            /// <summary>
            /// 
            /// 彩信附件，虽然为彩信配件，但是协议里面将其归类于消息的范畴。
            /// </summary>
            [System.ComponentModel.DefaultValue(0)]
            public int id;

            /// <summary>
            /// 
            /// 配件所属的彩信的唯一标识。“mid”字段表示附件所属的彩信id，用于区分文件属于哪一个彩信。
            /// 如果是彩信文件，会多出“mid”字段。
            /// </summary>
            [System.ComponentModel.DefaultValue(0)]
            public int mid;

            /// <summary>
            /// 
            /// seq用来表示smil属性，0为非smil，-1表示smil。android平台存在smil标志。
            /// </summary>
            [System.ComponentModel.DefaultValue(0)]
            int _seq;

            
            public string ct;

            public string name;

            public string chset;

            public string cd;

            public string fn;

            public string cid;

            public string cl;

            public string ctt_s;

            public string ctt_t;

            public string data;

            public string text;

            [System.ComponentModel.DefaultValue(0)]
            public int seq
            {
                get
                {
                    // Computed from ct on every read, with no setter: a ct of "application/smil",
                    // trimmed and compared ignoring case, gives -1, and any other value gives 0.
                    // _seq only holds the last computed value.
                    if (String.Equals(ct.Trim(), "application/smil", StringComparison.OrdinalIgnoreCase))
                    {
                        _seq = -1;
                    }
                    else
                    {
                        _seq = 0;
                    }
                    return _seq;
                }
            }
        }
        #endregion

       
    }
    #endregion
    
    #region SmsThreadResponse 会话列表
    /// <summary>
    /// Thread list; each SmsThreadNode is a repeated thread element, and XmlElement maps its
    /// numbers field to the element name number.
    /// </summary>
    [Serializable]
    public class SmsThreadResponse : IQResponse
    {
        #region SmsThreadNode
        [Serializable]
        [XmlRoot("thread")]
        public class SmsThreadNode : DataSubNode
        {
            /// <summary>
            /// 
            /// 未读消息数。
            /// </summary>
            [System.ComponentModel.DefaultValue(0)]
            public int msgcount;

            /// <summary>
            /// 
            /// Int. The number of unread messages in this thread.
            /// </summary>
            [System.ComponentModel.DefaultValue(0)]
            public int unreadcount;

            public string snippet;

            [System.ComponentModel.DefaultValue(0)]
            public long time;

            /// <summary>
            /// 设备的handset发生了变化需要修改post使用
            /// </summary>
            [XmlElement("number")]
            public string numbers;
            /// <summary>
            /// 确定会话删除“短信会话删除”。
            /// - Int. 1 if the entire thread has been read, 0 otherwise.
            /// </summary> 
            [System.ComponentModel.DefaultValue(0)]
            public int read;
        }
        #endregion

        /// <summary>
        /// 
        /// 会话列表,之所以称为会话列表是因为会话中可能存在多条“短信实体”。
        /// </summary>
        [XmlElement("thread")]
        public SmsThreadNode[] items;
    }
    #endregion

    #region SmsBatchResponse 会话和消息列表
    /// <summary>
    /// Threads and messages side by side as repeated thread and sms elements, reusing the node
    /// types of SmsThreadResponse and SmsResponse.
    /// </summary>
    [Serializable]
    public class SmsBatchResponse : IQResponse
    {
        /// <summary>
        /// 
        /// 会话列表,之所以称为会话列表是因为会话中可能存在多条“短信实体”。
        /// </summary>
        [XmlElement("thread")]
        public SmsThreadResponse.SmsThreadNode[] thread;

        /// <summary>
        /// 
        /// 
        /// 会话列表中包含的具体消息；
        /// "sms"整体节点开放给接口，用户只需要信任接口就可以达到对应的功能（eg: 信任接口可以发送短消息）
        /// </summary>
        [XmlElement("sms")]
        public SmsResponse.SmsNode[] sms;
    }
    #endregion

    #region SmsMsgBody 发送短信时的消息体
    [Serializable()]
    public class SmsMsgBody : MsgBody
    {
        public SmsNode sms;

        [Serializable()]
        public struct SmsNode
        {
            public ContentNode content;

            [Serializable()]
            public struct ContentNode
            {
                [XmlText()]
                public String value;
            }
        }
        public SmsMsgBody(string to,string content)
        {
            this.ns = "sms";
            this.to = to;
            // sms and content are structs held in fields, so this assignment writes straight into
            // the nested value; ns and to are members inherited from MsgBody.
            sms.content.value = content;
        }
    }
    #endregion

    #region ReceiveSmsMsgBody 接收到短信时的消息体
    /// <summary>
    /// An incoming message body reuses SmsResponse.SmsNode, so a received message has the same
    /// fields as a message listed by SmsResponse.
    /// </summary>
    [Serializable()]
    public class ReceiveSmsMsgBody : MsgBody
    {
        public SmsResponse.SmsNode sms;
    }
    #endregion

}
