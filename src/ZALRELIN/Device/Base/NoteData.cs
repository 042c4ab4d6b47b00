using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Builds the body blob the notes database keeps for a note (ZICNOTEDATA.ZDATA): a gzip
	/// compressed protocol buffer NoteStore { 1: 0, 2: Document { 1: 0, 2: version 0, 3: Note {
	/// 2: text, 5: attribute runs } } }. Each attribute run { 1: length in characters, 12:
	/// attachment { 1: identifier, 2: type } } covers a piece of the text; an attachment stands in
	/// the text as one U+FFFC character. The notes reader finds the text again after the
	/// Document's "08 00 10 00".
	/// </summary>
	public class NoteData
	{
		private const byte NoteTextKey = 0x12;      // Note field 2, length-delimited
		private const byte RunLengthKey = 0x08;     // AttributeRun field 1, varint
		private const byte AttributeRunKey = 0x2A;  // Note field 5, length-delimited
		private const byte AttachmentInfoKey = 0x62; // AttributeRun field 12, length-delimited
		private static readonly byte[] AttachmentMark = Encoding.UTF8.GetBytes("\uFFFC");

		/// <summary>
		/// The length as a protocol buffer varint (seven bits a byte, lowest first, the high bit
		/// set on all but the last byte): 405 gives { 0x95, 0x03 }. withTextKey puts the key of the
		/// note text field before it, withRunLengthKey the key of an attribute run's length.
		/// </summary>
		public static List<byte> GetNodeContentLength(int length, bool withTextKey, bool withRunLengthKey)
		{
			List<byte> bytes = new List<byte>();
			if (withTextKey)
			{
				bytes.Add(NoteTextKey);
			}
			if (withRunLengthKey)
			{
				bytes.Add(RunLengthKey);
			}
			uint value = (uint)length;
			while (value >= 0x80)
			{
				bytes.Add((byte)(value | 0x80));
				value >>= 7;
			}
			bytes.Add((byte)value);
			return bytes;
		}

		/// <summary>
		/// The compressed blob of a note whose text is content (UTF-8), contentLength characters
		/// long, followed by the given attachments. Without note content the text is empty. The
		/// folder a note is in is kept in the note's row, not in this blob.
		/// </summary>
		public byte[] CreateEncryNoteData(bool hasNoteContent, int folderid, byte[] content, int contentLength, List<BaseIOSNoteAttachmentRecord> attachments)
		{
			List<byte> text = new List<byte>();
			List<byte> runs = new List<byte>();
			if (hasNoteContent && content != null && contentLength > 0)
			{
				text.AddRange(content);
				AddLengthDelimited(runs, AttributeRunKey, GetNodeContentLength(contentLength, false, true));
			}
			if (attachments != null)
			{
				foreach (BaseIOSNoteAttachmentRecord attachment in attachments)
				{
					text.AddRange(AttachmentMark);
					List<byte> info = new List<byte>();
					AddString(info, 0x0A, attachment.thumbname);
					AddString(info, 0x12, MimeTypes.UTIByMimeType(attachment.MimeType));
					List<byte> run = GetNodeContentLength(1, false, true);
					AddLengthDelimited(run, AttachmentInfoKey, info);
					AddLengthDelimited(runs, AttributeRunKey, run);
				}
			}

			List<byte> note = GetNodeContentLength(text.Count, true, false);
			note.AddRange(text);
			note.AddRange(runs);

			List<byte> document = new List<byte> { 0x08, 0x00, 0x10, 0x00 };
			AddLengthDelimited(document, 0x1A, note);

			List<byte> store = new List<byte> { 0x08, 0x00 };
			AddLengthDelimited(store, 0x12, document);

			using (MemoryStream memo = new MemoryStream())
			{
				using (GZipStream gzip = new GZipStream(memo, CompressionMode.Compress))
				{
					byte[] raw = store.ToArray();
					gzip.Write(raw, 0, raw.Length);
				}
				return memo.ToArray();
			}
		}

		private static void AddLengthDelimited(List<byte> target, byte key, List<byte> body)
		{
			target.Add(key);
			target.AddRange(GetNodeContentLength(body.Count, false, false));
			target.AddRange(body);
		}

		private static void AddString(List<byte> target, byte key, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return;
			}
			AddLengthDelimited(target, key, new List<byte>(Encoding.UTF8.GetBytes(value)));
		}
	}
}
