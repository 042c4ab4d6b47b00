/*
 * Builds local paths to copied message parts and writes the fixed binary blobs that describe a
 * message's attachments. There is a GUID list format and an attributed-body format. Callers go
 * through GenerateAttachmentInfo or the list overload of GenerateAttachmentAttributedBody. Each of
 * these drops to a single-item builder (GenerateOneAttachmentInfo, or the string overload) when
 * there is only one attachment. Otherwise it assembles the blob from fixed byte runs, UTF-8 GUIDs
 * or titles, and length fields encoded by AddStrLength.
 */
namespace ZALRELIN.Device.Base.SMS {
    using System;
    using System.IO;
    using System.Globalization;
    using System.Collections.Generic;
    using System.Text;

    internal static class IOSSMSDBGeneral {
        public const string VarMobilePath = "/var/mobile/";
        public const string VarMobileLibraryPath = "/var/mobile/Library/";
        public const string VarSMSRootPath = "/var/mobile/Library/SMS/";
        public const string VarSMSAttachmentsRootPath = "/var/mobile/Library/SMS/Attachments/";
        public const string VarSMSPartsRootPath = "/var/mobile/Library/SMS/Parts/";
        public const char SMSAttachmentPlaceHolderChar = '\uFFFC';

        /// <summary>
        /// Looks for the folder Parts\{low byte of ThreadId as two hex digits}\{low four bits of
        /// the item Id as two decimal digits} under localRootPath. For example, ThreadId 300 and Id
        /// 37 give Parts\2c\05. If that folder exists, the method returns true with paths
        /// "{Id}-{partId}.{extension}" and "{Id}-{partId}-preview" inside it. The files themselves
        /// are not checked. extension is passed by ref and is read but never changed.
        /// </summary>
        public static bool FindRENVATECParts(IBaseIOSSmsItem smsItem, string localRootPath, string contentloc, int contentId, int partId, out string localPath, out string previewPath, ref string extension, out bool needFlipPreview) {
            localPath = string.Empty;
            previewPath = string.Empty;
            needFlipPreview = false;
            // smsItem must also implement IRWIntIdKeyDataItem and IMsgItem, because both as-casts
            // are dereferenced without a null check.
            int id = (smsItem as IRWIntIdKeyDataItem).Id;
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(localRootPath, string.Format(NumberFormatInfo.InvariantInfo, "Parts\\{0:x2}\\{1:d2}", smsItem.ThreadId & 0xFF, id & 0xF)));
            if (dir.Exists) {
                string fileName = string.Format(NumberFormatInfo.InvariantInfo, "{0}-{1}.{2}", id, partId, extension);
                string previewName = string.Format(NumberFormatInfo.InvariantInfo, "{0}-{1}-preview", id, partId);
                localPath = PathUtils.Combine(dir.FullName, fileName);
                previewPath = PathUtils.Combine(dir.FullName, previewName);
                // The preview is flagged for flipping only when the message's send state is Sent.
                needFlipPreview = (smsItem as IMsgItem).SendState == SmsSendState.Sent;
                return true;
            }
            else {
                localPath = string.Empty;
                previewPath = string.Empty;
                needFlipPreview = false;
                return false;
            }
        }

        /// <summary>
        /// Only file attachments count here; text entries are ignored.
        /// </summary>
        public static byte[] GenerateAttachmentInfo(IAttachmentList attachments) {
            List<string> guidList = new List<string>();
            foreach (IBaseIOSAttachment attach in attachments) {
                if (attach.IsFile) {
                    guidList.Add(attach.Guid);
                }
            }
            // No file attachments gives null, and exactly one switches to the single-GUID layout,
            // so the list layout below always holds two or more GUIDs.
            if (guidList.Count == 0) {
                return null;
            }
            if (guidList.Count == 1) {
                return GenerateOneAttachmentInfo(guidList[0]);
            }
            List<byte> byteList = new List<byte>();
#region attachmentInfo
                byte[] attachmentHeaderByteArray = new byte[]{
                    0x04,0x0B,0x73,0x74,0x72,0x65,0x61,0x6D,0x74,0x79,0x70,0x65,0x64,0x81,0xE8,0x03,0x84,0x01,0x40,0x84,0x84,0x84,0x07,0x4E,0x53,0x41,0x72,0x72,0x61,0x79,0x00,0x84,0x84,0x08,0x4E,0x53,0x4F,0x62,0x6A,0x65,0x63,0x74,0x00,0x85,0x84,
                    0x01,0x69
                };
                byteList.AddRange(attachmentHeaderByteArray);
                // The GUID count is written with AddStrLength, so a count of 128 or more takes
                // three bytes instead of one.
                AddStrLength(byteList, guidList.Count);
                byteList.AddRange(new byte[] {
                    0x92,0x84,0x84,0x84,0x08,0x4E,0x53,0x53,0x74,0x72,0x69,0x6E,0x67
                });
                byteList.AddRange(new byte[] {
                    0x01,0x94,0x84,0x01,0x2B
                });
                int attachmentIndex = 0;
                // Each GUID is written as one byte holding its UTF-8 length, followed by the
                // bytes. Every GUID after the first is preceded by a fixed five-byte separator.
                // For two GUIDs the output is: header, count, fixed run, len, guid1, separator,
                // len, guid2, then the two closing bytes.
                foreach (string guid in guidList) {
                    if (attachmentIndex > 0) {
                        byteList.AddRange(new byte[] {
                            0x86,0x92,0x84,0x96,0x97
                        });
                    }
                    byte[] eachAttachmentInfo = Encoding.UTF8.GetBytes(guid);
                    byteList.Add((byte)eachAttachmentInfo.Length);
                    byteList.AddRange(eachAttachmentInfo);
                    attachmentIndex++;
                }
                byteList.AddRange(new byte[] {
                    0x86,0x86
                });
                return byteList.ToArray();
#endregion
        }

        /// <summary>
        /// Builds the attributed body for a mix of file and text attachments. All text is written
        /// first as one string. After that, runs are written one per attachment: each carries its
        /// length, and files also carry their GUID.
        /// </summary>
        public static byte[] GenerateAttachmentAttributedBody(IAttachmentList attachs, Version version) {
            // The length flag depends only on the device's major version: 0x97 below 6, 0x98 from
            // 6 up. IsAttributedStringFormat starts from the same test but is cleared by any text
            // attachment, so the two can differ.
            bool IsAttributedStringFormat = version.Major < 6;
            byte attachmentTextLengthFlag = IsAttributedStringFormat ? (byte)0x97 : (byte)0x98;
            List<string> fileAttachmentGUIDList = new List<string>();
            foreach (IBaseIOSAttachment attachment in attachs) {
                if (attachment.IsFile) {
                    fileAttachmentGUIDList.Add(attachment.Guid);
                }
                else {
                    IsAttributedStringFormat = false;
                }
            }
            int attachsTotalCount = attachs.Count;
            int fileAttachmentCount = fileAttachmentGUIDList.Count;
            // A single file uses the one-GUID overload. A single text entry is archived as a plain
            // string, or gives null when its title is empty. Any other count, including zero,
            // continues below.
            if (attachsTotalCount == 1 && fileAttachmentCount == 1) {
                return GenerateAttachmentAttributedBody(fileAttachmentGUIDList[0]);
            }
            else if (attachsTotalCount == 1) {
                string text = attachs[0].Title;
                if (!string.IsNullOrEmpty(text)) {
                    ZALRELIN.Device.IOS.NSArchiver archiver = new ZALRELIN.Device.IOS.NSArchiver();
                    archiver.Add(text);
                    return archiver.GetAttributeBody;
                }
                return null;
            }

            // The general layout reads attachs[0], so it needs at least one attachment.
            List<byte> byteList = new List<byte>();
                #region attributedBody for media
                byteList.AddRange(new byte[] { 
                    0x04,0x0B,0x73,0x74,0x72,0x65,0x61,0x6D,0x74,0x79,0x70,0x65,0x64,0x81,0xE8,0x03,0x84,0x01,0x40,0x84,0x84,0x84,0x19,0x4E,0x53,0x4D,0x75,0x74,0x61,0x62,0x6C,0x65,0x41,0x74,0x74,0x72,0x69,0x62,0x75,0x74,0x65,0x64,0x53,0x74,
                    0x72,0x69,0x6E,0x67,0x00,0x84,0x84,0x12,0x4E,0x53,0x41,0x74,0x74,0x72,0x69,0x62,0x75,0x74,0x65,0x64,0x53,0x74,0x72,0x69,0x6E,0x67,0x00,0x84,0x84,0x08,0x4E,
                    0x53,0x4F,0x62,0x6A,0x65,0x63,0x74,0x00,0x85,0x92,0x84,0x84,0x84,0x0F,0x4E,0x53,0x4D,0x75,0x74,0x61,0x62,0x6C,0x65,0x53,0x74,0x72,0x69,0x6E,0x67,0x01,0x84,
                    0x84,0x08,0x4E,0x53,0x53,0x74,0x72,0x69,0x6E,0x67,0x01,0x95,0x84,0x01,0x2B
                });
                #endregion

                #region attachment text where 'UFFFC' means attachment 

                // The body string holds the three placeholder bytes named in the region heading
                // for each file, and the UTF-8 title for each text. Empty titles add nothing, and
                // the total byte count is written before the bytes.
                List<byte> subByteList = new List<byte>();

                foreach (IBaseIOSAttachment attachment in attachs) {
                    if (attachment.IsFile) {
                        subByteList.AddRange(new byte[] { 0xEF, 0xBF, 0xBC });
                    }
                    else {
                        if (!string.IsNullOrEmpty(attachment.Title)) {
                            // if attachment is text...
                            subByteList.AddRange(Encoding.UTF8.GetBytes(attachment.Title));
                        }
                    }
                }

                int textLength = subByteList.Count;
                AddStrLength(byteList, textLength);
                byteList.AddRange(subByteList);

                #endregion

                #region  First segment

                IBaseIOSAttachment firstAttach = attachs[0] as IBaseIOSAttachment;

                byteList.AddRange(new byte[] { 
                    0x86,0x84,0x02,0x69,0x49,0x01
                });

                int firstLength = 0;
                // Despite the name, firstFile is true when the first attachment is text rather
                // than a file.
                bool firstFile = !firstAttach.IsFile;

                // The first run's length is the title's UTF-16 character count, 0 for a null
                // title, or 1 for a file's placeholder.
                if (firstFile) {
                    // if attachment is text...
                    if (firstAttach.Title != null) {
                        firstLength = firstAttach.Title.Length;
                    }
                }
                else {
                    // if attachment is file..
                    firstLength = 1;
                }

                AddStrLength(byteList, firstLength);

                byteList.AddRange(new byte[] { 
                    0x92,0x84,0x84,0x84,0x0C,0x4E,0x53,0x44,0x69,0x63,0x74,0x69,0x6F,0x6E,0x61,0x72,0x79,0x00,0x95,0x84,0x01,0x69
                });

                // When the first attachment is text, its run is closed here. When it is a file,
                // only the block that goes before its GUID is written; the loop then adds the
                // GUID.
                if (firstFile) {
                    byteList.AddRange(new byte[] { 
                        0x01,0x92,0x84,0x98,0x98,0x1D,0x5F,0x5F,0x6B,0x49,0x4D,0x4D,0x65,0x73,0x73,0x61,0x67,0x65,0x50,0x61,0x72,0x74,0x41,0x74,0x74,0x72,0x69,0x62,0x75,0x74,0x65,0x4E,0x61,0x6D,0x65,0x86,0x92,0x84,0x84,0x84,0x08,0x4E,0x53,0x4E,0x75,0x6D,0x62,0x65,0x72,0x00,0x84,0x84,0x07,0x4E,0x53,0x56,0x61,0x6C,0x75,0x65,0x00,0x95,0x84,0x01,0x2A,0x84,0x9B,
                        0x9B,0x00,0x86,0x86,0x99,0x02,0x01,0x92,0x84,0x9A,0x9B
                    });
                }
                else {
                    byteList.AddRange(new byte[] { 
                        0x02,0x92,0x84,0x98,0x98,0x22,0x5F,0x5F,0x6B,0x49,0x4D,0x46,0x69,0x6C,0x65,0x54,0x72,0x61,0x6E,0x73,0x66,0x65,0x72,0x47,0x55,0x49,0x44,0x41,0x74,0x74,0x72,0x69,0x62,0x75,0x74,0x65,0x4E,0x61,0x6D,0x65,0x86,0x92,0x84,attachmentTextLengthFlag,
                        0x98,0x24
                    });
                }
                #endregion

                // attachmentIndex counts every attachment. processedCount counts only those that
                // reach the run tail at the end of the loop body. previousAttachIsText records the
                // kind of the previous entry so the next text entry can rewrite its tail.
                int attachmentIndex = 0;
                int processedCount = 0;
                bool previousAttachIsText = false;
                // Example for major version 7 with [text "Hi", file G]. The body string has 5
                // bytes and the first run has length 2. Index 0 (text) is skipped. Index 1 (file)
                // gets the GUID prefix, G, the firstFile closing block, index byte 1 and, being
                // last, three 0x86 bytes.
                foreach (IBaseIOSAttachment attachment in attachs) {
                    bool currentAttachIsText = !attachment.IsFile;
                    if (!currentAttachIsText) {
                        // The first file after a leading text run gets the full GUID prefix. Later
                        // files get a shorter separator whose bytes depend on whether the first
                        // attachment was text.
                        if (firstFile && processedCount == 0) {
                            byteList.AddRange(new byte[] { 
                                0x02,0x92,0x84,0x98,0x98,0x22,0x5F,0x5F,0x6B,0x49,0x4D,0x46,0x69,0x6C,0x65,0x54,0x72,0x61,0x6E,0x73,0x66,0x65,0x72,0x47,0x55,0x49,0x44,0x41,0x74,0x74,0x72,0x69,0x62,0x75,0x74,0x65,0x4E,0x61,0x6D,0x65,0x86,0x92,0x84,attachmentTextLengthFlag,
                                0x98,0x24
                          });
                        }
                        else if (attachmentIndex > 0) {
                            if (firstFile) {
                                byteList.AddRange(new byte[] { 
                                    0x01,0x92,0x84,0x9A,0x9B,0x02,0x92,0xA1,0x92,0x84,attachmentTextLengthFlag,0x98,0x24
                                });
                            }
                            else
                            {
                                byteList.AddRange(new byte[] { 
                                    0x01,0x92,0x84,0x9A,0x9B,0x02,0x92,0x9B,0x92,0x84,attachmentTextLengthFlag,0x98,0x24
                                });
                            }
                        }

                        byteList.AddRange(Encoding.UTF8.GetBytes(attachment.Guid));

                        // Files after the first close their GUID with a block chosen by format:
                        // attributed-string format, a leading text run, or a leading file.
                        if (attachmentIndex > 0) {
                            if (IsAttributedStringFormat) {
                                byteList.AddRange(new byte[] { 
                                    0x86,0x92,0x9D,0x92,0x9E
                                });
                            }
                            else if (firstFile) {
                                byteList.AddRange(new byte[] { 
                                    0x86,0x92,0x9B,0x92,0x84,0x9D,0x9E,0x9F,0x9B
                                });
                            }
                            else {
                                byteList.AddRange(new byte[] { 
                                    0x86,0x92,0x9D,0x92,0x84,0x9F,0x9E,0xA1,0x9B
                                });
                            }
                        }

                        if (!currentAttachIsText) {
                            // Only a file at index 0 gets the trailing run block. In
                            // attributed-string format it also gets two more closing bytes.
                            if (attachmentIndex == 0) {
                                byteList.AddRange(new byte[] { 
                                    0x86,0x92,0x84,0x98,0x98,0x1D,0x5F,0x5F,0x6B,0x49,0x4D,0x4D,0x65,0x73,0x73,0x61,0x67,0x65,0x50,0x61,0x72,0x74,0x41,0x74,0x74,0x72,0x69,0x62,0x75,0x74,0x65,0x4E,0x61,0x6D,0x65,0x86,0x92,0x84,0x84,0x84,0x08,0x4E,0x53,
                                    0x4E,0x75,0x6D,0x62,0x65,0x72,0x00,0x84,0x84,0x07,0x4E,0x53,0x56,0x61,0x6C,0x75,0x65,0x00,0x95,0x84,0x01,0x2A,0x84,0x9B,0x9B
                                });
                                if (IsAttributedStringFormat) {
                                    byteList.AddRange(new byte[] { 0x00, 0x86 });
                                }
                            }
                        }
                    }
                    else {
                        if (attachmentIndex > 0) {
                            string attachTitle = attachment.Title;
                            int currentLength;
                            if (attachTitle == null) {
                                currentLength = 0;
                            }
                            else {
                                currentLength = attachTitle.Length;
                            }

                            // A title longer than 127 characters needs a three-byte length field.
                            // When the first attachment is text and the previous entry was a file,
                            // that file's 14-byte tail is removed and written again. The tail is
                            // its 9-byte closing block, its index byte and its 4-byte
                            // continuation. The replacement is longer and repeats the same index
                            // byte (attachmentIndex - 1) and continuation value (attachmentIndex +
                            // 1).
                            if (firstFile && !previousAttachIsText && currentLength > 127) {
                                byteList.RemoveRange(byteList.Count - 14, 14);
                                byteList.AddRange(new byte[] { 
                                    0x86,0x92,0x84,0x98,0x98,0x1D,0x5F,0x5F,0x6B,0x49,0x4D,0x4D,0x65,0x73,0x73,0x61,0x67,0x65,0x50,0x61,0x72,0x74,0x41,0x74,0x74,0x72,0x69,0x62,0x75,0x74,0x65,0x4E,0x61,0x6D,0x65
                                });
                                byteList.AddRange(new byte[] { 
                                    0x86,0x92,0x84,0x9D,0x9E,0x9F,0x9B
                                }); byteList.Add((byte)(attachmentIndex - 1)); byteList.AddRange(new byte[] { 
                                    0x86,0x86,0x99,(byte)(attachmentIndex + 1)
                                });
                            }

                            // A null title is written as length 0.
                            AddStrLength(byteList, currentLength);

                            if (firstFile) {
                                byteList.AddRange(new byte[] { 
                                    0x92,0x84,0x9A,0x9B,0x01,0x92,0x9B,0x92,0x84,0x9D,0x9E,0x9F,0x9B
                                });
                            }
                            else {
                                byteList.AddRange(new byte[] { 
                                    0x92,0x84,0x9A,0x9B,0x01,0x92,0x9D,0x92,0x84,0x9F,0x9E,0xA1,0x9B
                                });
                            }
                        }
                        else {
                            // The first text entry was already written as the first run. It only
                            // moves the index forward, and skips processedCount and the tail.
                            previousAttachIsText = currentAttachIsText;
                            attachmentIndex++;
                            continue;
                        }
                    }

                    // Every run ends with its index byte, unless the attributed-string format is
                    // in use. A run that is not last then adds a continuation that names the next
                    // index plus one. The last run adds two or three closing bytes instead.
                    if (!IsAttributedStringFormat) {
                        byteList.Add((byte)attachmentIndex);
                    }

                    if (attachmentIndex < attachsTotalCount - 1) {
                        if (IsAttributedStringFormat) {
                            byteList.AddRange(new byte[] { 
                                0x86,0x99,((byte)(attachmentIndex + 2))
                            });
                        }
                        else {
                            byteList.AddRange(new byte[] { 
                                0x86,0x86,0x99,((byte)(attachmentIndex + 2))
                            });
                        }
                    }
                    else {
                        if (IsAttributedStringFormat) {
                            byteList.AddRange(new byte[] { 
                                0x86,0x86
                            });
                        }
                        else {
                            byteList.AddRange(new byte[] { 
                                0x86,0x86,0x86
                            });
                        }
                    }
                    previousAttachIsText = currentAttachIsText;
                    processedCount++;
                    attachmentIndex++;
                }
                return byteList.ToArray();
        }

        /// <summary>
        /// Writes a single GUID after a fixed header and ends it with two closing bytes. No length
        /// is computed here; the list builder, by contrast, writes each GUID's byte count.
        /// </summary>
        public static byte[] GenerateOneAttachmentInfo(string guid) {
            List<byte> byteList = new List<byte>();
#region attachmentInfo
                byte[] attachmentHeaderByteArray = new byte[]{
                    0x04,0x0B,0x73,0x74,0x72,0x65,0x61,0x6D,0x74,0x79,0x70,0x65,0x64,0x81,0xE8,0x03,0x84,0x01,0x40,0x84,0x84,0x84,0x0E,0x4E,0x53,0x4D,0x75,0x74,0x61,0x62,0x6C,0x65,0x41,0x72,0x72,0x61,0x79,0x00,0x84,0x84,0x07,0x4E,0x53,0x41,
                    0x72,0x72,0x61,0x79,0x00,0x84,0x84,0x08,0x4E,0x53,0x4F,0x62,0x6A,0x65,0x63,0x74,0x00,0x85,0x84,0x01,0x69,0x01,0x92,0x84,0x84,0x84,0x0F,0x4E,0x53,0x4D,0x75,
                    0x74,0x61,0x62,0x6C,0x65,0x53,0x74,0x72,0x69,0x6E,0x67,0x01,0x84,0x84,0x08,0x4E,0x53,0x53,0x74,0x72,0x69,0x6E,0x67,0x01,0x95,0x84,0x01,0x2B,0x24
                };
                byteList.AddRange(attachmentHeaderByteArray);
                byte[] eachAttachmentInfo = Encoding.UTF8.GetBytes(guid);
                byteList.AddRange(eachAttachmentInfo);
                byteList.AddRange(new byte[] {
                    0x86,0x86
                });
                return byteList.ToArray();
#endregion
        }

        /// <summary>
        /// Writes the body for exactly one file attachment from fixed runs around the UTF-8 GUID.
        /// The header already includes the placeholder text and a first run of length 1. The
        /// capacity of 308 only presizes the list.
        /// </summary>
        public static byte[] GenerateAttachmentAttributedBody(string attachGuid) {
            List<byte> byteList = new List<byte>(308);
            byteList.AddRange(new byte[] { 
                0x04,0x0B,0x73,0x74,0x72,0x65,0x61,0x6D,0x74,0x79,0x70,0x65,0x64,0x81,0xE8,0x03,0x84,0x01,0x40,0x84,0x84,0x84,0x19,0x4E,0x53,0x4D,0x75,0x74,0x61,0x62,0x6C,0x65,0x41,0x74,0x74,0x72,0x69,0x62,0x75,0x74,0x65,0x64,0x53,0x74,0x72,0x69,
                0x6E,0x67,0x00,0x84,0x84,0x12,0x4E,0x53,0x41,0x74,0x74,0x72,0x69,0x62,0x75,0x74,0x65,0x64,0x53,0x74,0x72,0x69,0x6E,0x67,0x00,0x84,0x84,0x08,0x4E,0x53,0x4F,
                0x62,0x6A,0x65,0x63,0x74,0x00,0x85,0x92,0x84,0x84,0x84,0x0F,0x4E,0x53,0x4D,0x75,0x74,0x61,0x62,0x6C,0x65,0x53,0x74,0x72,0x69,0x6E,0x67,0x01,0x84,0x84,0x08,
                0x4E,0x53,0x53,0x74,0x72,0x69,0x6E,0x67,0x01,0x95,0x84,0x01,0x2B,0x03,0xEF,0xBF,0xBC,0x86,0x84,0x02,0x69,0x49,0x01,0x01,0x92,0x84,0x84,0x84,0x0C,0x4E,0x53,
                0x44,0x69,0x63,0x74,0x69,0x6F,0x6E,0x61,0x72,0x79,0x00,0x95,0x84,0x01,0x69
            });

            byteList.AddRange(new byte[] 
            { 
                0x02,0x92,0x84,0x98,0x98,0x22,0x5F,0x5F,0x6B,0x49,0x4D,0x46,0x69,0x6C,0x65,0x54,0x72,0x61,0x6E,0x73,0x66,0x65,0x72,0x47,0x55,0x49,0x44,0x41,0x74,0x74,0x72,0x69,0x62,0x75,0x74,0x65,0x4E,0x61,0x6D,0x65,0x86,0x92,0x84,0x98,0x98,0x24
            });
            
            byteList.AddRange(Encoding.UTF8.GetBytes(attachGuid));
            
            byteList.AddRange(new byte[] { 
                0x86,0x92,0x84,0x98,0x98,0x1D,0x5F,0x5F,0x6B,0x49,0x4D,0x4D,0x65,0x73,0x73,0x61,0x67,0x65,0x50,0x61,0x72,0x74,0x41,0x74,0x74,0x72,0x69,0x62,0x75,0x74,0x65,0x4E,
                0x61,0x6D,0x65,0x86,0x92,0x84,0x84,0x84,0x08,0x4E,0x53,0x4E,0x75,0x6D,0x62,0x65,0x72,0x00,0x84,0x84,0x07,0x4E,0x53,0x56,0x61,0x6C,0x75,0x65,0x00,0x95,0x84,
                0x01,0x2A,0x84,0x9B,0x9B,0x00,0x86,0x86,0x86
            });

            return byteList.ToArray();
        }

        /// <summary>
        /// Writes a length field: values up to 127 take one byte. Values up to 32767 take 0x81
        /// followed by two little-endian bytes, so 200 becomes 81 C8 00. Larger values take 0x82
        /// followed by four bytes, so 40000 becomes 82 40 9C 00 00.
        /// </summary>
        private static void AddStrLength(List<byte> byteList, int value) {
            if (value > Int16.MaxValue) {
                byteList.Add(0x82);
                byteList.Add((byte)value);
                byteList.Add((byte)(value >> 8));
                byteList.Add((byte)(value >> 16));
                byteList.Add((byte)(value >> 24));
            }
            else if (value > SByte.MaxValue) {
                byteList.Add(0x81);
                byteList.Add((byte)value);
                byteList.Add((byte)(value >> 8));
            }
            else {
                byteList.Add((byte)value);
            }
        }
    }
}
