/*
 * Two plain holders of public fields, WhatsappMsg for a message and WhatsappAttachment for one
 * attachment, each copying its values into a base record through Fill. The caller passes the
 * message's attachment records into WhatsappMsg.Fill as a ready list; WhatsappAttachment.Fill can
 * fill each record in that list. Neither Fill checks or converts values: fields are copied as they
 * stand, except where a field moves to a differently named record member.
 */
namespace ZALRELIN.Device.Base
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using VFSLib;

    /// <summary>
    /// A message from an individual.
    /// </summary>
    internal class WhatsappMsg
    {
        // ReSharper disable UnusedField.Compiler
        // ReSharper disable NotAccessedField.Compiler
        // ReSharper disable FieldCanBeMadeReadOnly.Compiler

        [Obfuscation]
        public int msgid;

        [Obfuscation]
        public int docid;

        [Obfuscation]
        public int flag;

        [Obfuscation]
        public int grouptype;

        [Obfuscation]
        public bool isfromme;

        [Obfuscation]
        public int msgstatus;

        [Obfuscation]
        public int msgtype;

        [Obfuscation]
        public int sort;

        [Obfuscation]
        public int parentmsgid;

        /// <summary>
        /// msgtime is stored as the record's time in Fill; sendtime keeps its own name there.
        /// </summary>
        [Obfuscation]
        public DateTime msgtime;

        [Obfuscation]
        public DateTime sendtime;

        [Obfuscation]
        public string fromJID;

        [Obfuscation]
        public string msgname;

        [Obfuscation]
        public string stanzaid;

        [Obfuscation]
        public string text;

        [Obfuscation]
        public string toJID;

        // ReSharper restore FieldCanBeMadeReadOnly.Compiler
        // ReSharper restore NotAccessedField.Compiler
        // ReSharper restore UnusedField.Compiler

        public void Fill(BaseWhatsappMessageRecord record,List<BaseWhatsappMsgAttachmentRecord> attachmentslist)
        {
            // The record stores a reference to the caller's list, so later changes to that list
            // show up through the record.
            record.attachmentslist = attachmentslist;
            // The message's msgid becomes the record's id.
            record.id = msgid;
            record.docid = docid;
            record.flag = flag;
            // number first gets the sender's JID. For messages the user sent, it is overwritten
            // below.
            record.fromJID = record.number = fromJID;
            record.grouptype = grouptype;
            record.isfromme = isfromme;
            record.msgname = msgname;
            record.msgstatus = msgstatus;               
            record.time = msgtime;
            record.msgtype = msgtype;
            record.parentmsgid = parentmsgid;
            record.sendtime = sendtime;
            record.sort = sort;
            record.stanzaid = stanzaid;
            record.text = text;
            record.toJID = toJID;
            
            // This must run after the assignment of number above, or the sender's JID would
            // replace this text. The literal, including its trailing space, is stored verbatim,
            // while fromJID still keeps the JID.
            if (isfromme) record.number = "is from me ";
        }
    }

    /// <summary>
    /// An attachment to a message.
    /// </summary>
    internal class WhatsappAttachment
    {
        // ReSharper disable UnusedField.Compiler
        // ReSharper disable NotAccessedField.Compiler
        // ReSharper disable FieldCanBeMadeReadOnly.Compiler

        [Obfuscation]
        public int attachmentid;

        [Obfuscation]
        public int filesize;

        [Obfuscation]
        public int origin;

        [Obfuscation]
        public int duration;

        [Obfuscation]
        public double latitude;

        [Obfuscation]
        public double longitude;

        [Obfuscation]
        public DateTime createtime;

        [Obfuscation]
        public string authorname;

        [Obfuscation]
        public string attachmentpath;

        [Obfuscation]
        public string attachmenturl;

        [Obfuscation]
        public string title;

        [Obfuscation]
        public string vcardname;

        [Obfuscation]
        public string vcardtype;
        
        [Obfuscation]
        public string thumbpath;

        [Obfuscation]
        public int msgid;

        // ReSharper restore FieldCanBeMadeReadOnly.Compiler
        // ReSharper restore NotAccessedField.Compiler
        // ReSharper restore UnusedField.Compiler

        public void Fill(BaseWhatsappMsgAttachmentRecord record)
        {
            // The attachment's own id goes to record.id. Its msgid is copied separately below.
            record.id = attachmentid;           
            record.fileSize = filesize;
            // attachmentpath is stored as record.path, not under its own name.
            record.path = attachmentpath;
            record.attachmenturl = attachmenturl;
            record.authorname = authorname;
            record.createTime = createtime;
            record.latitude = latitude;
            record.longitude = longitude;
            record.thumbpath = thumbpath;
            // The attachment's title is stored as the record's text.
            record.text = title;
            record.vcardname = vcardname;
            record.vcardtype = vcardtype;
            // msgid is copied unchanged to record.msgid, while WhatsappMsg.Fill puts its own msgid
            // into record.id.
            record.msgid = msgid;
        }
    }
}
