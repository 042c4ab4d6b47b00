/*
 * Implements the client side of a request/reply file protocol carried over an AppleSocket,
 * covering file and directory operations plus device and file information queries. Each public
 * operation takes syncObject, builds a packet of a 40-byte header followed by operation data, and
 * sometimes sends a payload or a struct after it. It then reads exactly one reply through
 * ReceiveHeader and one of the Receive overloads. Every request pre-increments packet_num, and
 * ReceiveHeader rejects any reply whose packet number differs. That is why one request and its
 * reply must complete before the next request starts. Results come back as AFCErrorCode values,
 * and some paths also store them in lastErrorCode.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Every public call returns an AFCErrorCode instead of throwing for protocol failures; extra
    /// results such as handles, positions, dictionaries or hashes come back through out parameters,
    /// which are null or zero unless the call succeeds.
    /// </summary>
    public class AFCClient
    {
        /// <summary>
        /// The socket is stored as given. Connected and the flush guard in the full Request
        /// overload check it for null; the other send and receive paths use it directly.
        /// </summary>
        public AFCClient(AppleSocket socket)
        {
            this.socket = socket;
        }

        #region Functions

        /// <summary>
        /// Sends only a header whose lengths announce datalen bytes of data and payloadlen bytes of
        /// payload. The caller must send those bytes itself right afterwards, as FileLock, FileSeek
        /// and both SetFileSize overloads do.
        /// </summary>
        private AFCErrorCode Request(AFCOperation operation, int datalen, int payloadlen)
        {
            AFCErrorCode error = AFCErrorCode.Unknown;

            // entire_length counts header, data and payload, while this_length counts header and
            // data only. For example, a 16-byte struct with no payload gives 40+16 for both,
            // assuming the marshalled header is 40 bytes.
            int headerLen = Marshal.SizeOf(typeof(AFCRequestHeader));
            AFCRequestHeader header = new AFCRequestHeader(operation, ++packet_num,
                headerLen + datalen + payloadlen, headerLen + datalen);

            // The header is converted to little-endian field by field before it is marshalled onto
            // the wire.
            header.HostToLE();
            int numberOfBytesSent = socket.FixSizeSend(header, 0);

            // The flush happens after the header alone, so the header goes out before the caller's
            // body is sent.
            socket.Flush();

            // Success means only that FixSizeSend reported the full header size; nothing is read
            // back here.
            if (numberOfBytesSent  == headerLen)
                error = AFCErrorCode.Success;
            else
                error = AFCErrorCode.WriteError;

            // Only the header-only send records its outcome in lastErrorCode; the raw byte
            // overload below leaves lastErrorCode unchanged.
            lastErrorCode = error;
            return error;
        }

        /// <summary>
        /// Raw send of a byte range with no header and no flush. The result is Success only when
        /// FixSizeSend reports exactly count bytes sent.
        /// </summary>
        private AFCErrorCode Request(byte[] data, int index, int count)
        {
            AFCErrorCode error = AFCErrorCode.Unknown;

            int numberOfBytesSent = socket.FixSizeSend(data, index, count, 0);

            if (numberOfBytesSent == count)
                error = AFCErrorCode.Success;
            else
                error = AFCErrorCode.WriteError;

            return error;
        }

        /// <summary>
        /// Convenience overload for requests that carry data but no trailing payload.
        /// </summary>
        private AFCErrorCode Request(AFCOperation operation, byte[] data, int dataoffset, int datalen)
        {
            return Request(operation, data, dataoffset, datalen, null, 0, 0); ;
        }

        /// <summary>
        /// Builds one contiguous array holding the header followed by the operation data. Any
        /// payload is not included; it is only counted in entire_length.
        /// </summary>
        private byte[] GetRequestPacket(AFCOperation operation, byte[] data, int dataoffset, int datalen, int payloadlen)
        {
            // Fixed at 40 because ToBuffer writes five 8-byte fields.
            var headerLen = 40;

            byte[] packet = new byte[headerLen + datalen];

            // packet_num is pre-incremented, so the first request on a new client carries 1, and
            // ReceiveHeader later expects the reply to echo that same value.
            AFCRequestHeader.ToBuffer(operation, ++packet_num, headerLen + datalen + payloadlen, headerLen + datalen, packet, 0);

            // At most data.Length bytes are copied. The packet starts zeroed, so when callers pass
            // a datalen one larger than the encoded string, the extra byte stays 0 and terminates
            // the string. For example, "a/b" gives 3 bytes copied and a NUL at offset 43.
            if(datalen > 0)
                Array.Copy(data, dataoffset, packet, headerLen, Math.Min(data.Length, datalen));

            return packet;
        }

        /// <summary>
        /// Sends the header and data packet, then the payload if there is one, and flushes only
        /// when everything was sent. A failed packet send returns WriteError without touching the
        /// payload.
        /// </summary>
        private AFCErrorCode Request(AFCOperation operation, byte[] data, int dataoffset, int datalen,
                                        byte[] payload, int payloadoffset, int payloadlen)
        {
            AFCErrorCode error = AFCErrorCode.Unknown;

            byte[] packet = GetRequestPacket(operation, data, dataoffset, datalen, payloadlen);

            // The whole packet goes out in one raw send, so the header and data cannot be split by
            // another writer while the caller holds syncObject.
            error = Request(packet, 0, packet.Length);

            if (error == AFCErrorCode.Success)
            {
                // The payload is sent straight from the caller's array, with no copy. FileWrite
                // uses this to stream file bytes right after the 8-byte handle.
                if (payload != null && payloadlen > 0)
                    error = Request(payload, payloadoffset, payloadlen);

                // lastErrorCode is updated only inside this branch, so a failed packet send leaves
                // the previous value in place.
                lastErrorCode = error;

                // Socket is null-checked here only. Reaching this line already required a working
                // socket for the sends above.
                if (error == AFCErrorCode.Success && socket != null)
                    socket.Flush();
            }

            return error;
        }

        /// <summary>
        /// Reads and checks one reply header. The lengths it returns have the header size
        /// subtracted, so they describe the body only. For example, a reply header saying entire 48
        /// and this 48 yields entireLen 8 and thisLen 8.
        /// </summary>
        private AFCErrorCode ReceiveHeader(out AFCOperation operation, out int entireLen, out int thisLen)
        {
            entireLen = 0;
            thisLen = 0;
            operation = AFCOperation.INVALID;

            AFCErrorCode error = AFCErrorCode.ReadError;

            int headerLen = Marshal.SizeOf(typeof(AFCRequestHeader));
            AFCRequestHeader header = new AFCRequestHeader(AFCOperation.INVALID);

            // FixSizeReceive fills the marshalled header object in place; anything short of a full
            // header leaves the result as ReadError.
            int recv = socket.FixSizeReceive(header, 0);

            if (recv == headerLen)
            {
                operation = header.operation;

                error = AFCErrorCode.Success;

                // Length and packet fields are compared only after converting back to host order.
                header.LEToHost();

                // A magic mismatch sets MUX_ERROR, but the chain of checks below assigns error
                // again on every path. A bad magic therefore only survives as the result if none
                // of those branches run.
                if (header.magic != AFCRequestHeader.AFCMagic)
                {
                    error = AFCErrorCode.MUX_ERROR;
                }

                // The reply must echo the number of the request just sent. A stale reply left over
                // from an earlier exchange fails here with BadHeader.
                if (header.packet_num != packet_num)
                    error = AFCErrorCode.BadHeader;
                else if (header.this_length < headerLen)
                    error = AFCErrorCode.BadHeader;
                else if (header.entire_length < header.this_length || header.entire_length > int.MaxValue)
                    error = AFCErrorCode.BadHeader;
                else if (header.this_length == headerLen)
                {
                    if (header.operation == AFCOperation.DATA)
                        error = AFCErrorCode.Success;
                    else
                        error = AFCErrorCode.IO_ERROR;

                }

                // Lengths are cast to int after the int.MaxValue bound check above. The results
                // are relative to the end of the header, and Receive uses them to decide how much
                // body to read.
                entireLen = (int)header.entire_length - headerLen;
                thisLen = (int)header.this_length - headerLen;
            }

            return error;
        }

        /// <summary>
        /// Reads one reply into the caller's buffer at offset, taking at most count bytes. Any body
        /// bytes beyond that are read and thrown away, so the next reply starts at a header
        /// boundary. FileRead uses this, so a DATA reply of 1000 bytes against count 4096 gives
        /// bytes_recv 1000.
        /// </summary>
        private AFCErrorCode Receive(byte[] buffer, int offset, int count, out int bytes_recv)
        {
            bytes_recv = 0;

            int entireLen, thisLen;
            AFCOperation operation;
            AFCErrorCode error = ReceiveHeader(out operation, out entireLen, out thisLen);

            if (error == AFCErrorCode.Success)
            {
                if (entireLen > 0)
                {
                    // Reads min(count, entireLen) bytes. For example, count 100 with entireLen 300
                    // fills 100 bytes of the caller's buffer and leaves 200 on the socket.
                    int recv = socket.FixSizeReceive(buffer, offset, Math.Min(count, entireLen));

                    if(recv != entireLen && recv <= 0)
                    {
                        error = AFCErrorCode.NOT_ENOUGH_DATA;
                        return error;
                    }

                    bytes_recv += recv;

                    // Leftover body bytes are drained into a 4096-byte scratch buffer so they are
                    // not later parsed as a header.
                    if (bytes_recv < entireLen)
                    {
                        // We need to receive the rest of the packet (we actually want to discard it).  Used a smaller buffer this time
                        byte[] garbageBuffer = new byte[4096];

                        // The loop stops when the announced body length has been consumed or
                        // FixSizeReceive returns zero or less.
                        while (bytes_recv < entireLen && (recv = socket.FixSizeReceive(garbageBuffer, 0, Math.Min(recv, garbageBuffer.Length))) > 0)
                        {
                            bytes_recv += recv;
                        }
                    }
                }

                // A STATUS reply carries its code in the first 8 little-endian bytes at offset.
                // That code becomes the result, and those 8 bytes are not counted in bytes_recv.
                if (operation == AFCOperation.STATUS && bytes_recv >= Marshal.SizeOf(typeof(long)))
                {
                    bytes_recv -= Marshal.SizeOf(typeof(long));

                    error = (AFCErrorCode)(int)LEBitConverter.ToInt64(buffer, offset);
                }
            }

            return error;
        }

        /// <summary>
        /// Reads a whole reply into a newly allocated array sized to the body. It reads the part
        /// counted in this_length first and then the remainder, so on success bytes_recv equals
        /// entireLen. When the body is empty, buffer stays null.
        /// </summary>
        private AFCErrorCode Receive(out AFCOperation resultOp, out byte[] buffer, out int bytes_recv)
        {
            buffer = null;
            bytes_recv = 0;
            int entireLen;
            int thisLen;

            AFCErrorCode error = ReceiveHeader(out resultOp, out entireLen, out thisLen);

            if (error == AFCErrorCode.Success)
            {
                if (entireLen > 0)
                {
                    // One array holds the full body, so data and payload of the reply are
                    // contiguous. For example, thisLen 8 and entireLen 28 read 8 bytes, then 20
                    // bytes at offset 8.
                    buffer = new byte[entireLen];

                    int recv;
                    // Both reads require the exact count; any shortfall returns NOT_ENOUGH_DATA at
                    // once, without updating lastErrorCode.
                    if (thisLen > 0)
                    {
                        recv = socket.FixSizeReceive(buffer, 0, thisLen);
                        if (recv != thisLen)
                        {
                            return AFCErrorCode.NOT_ENOUGH_DATA;
                        }

                        bytes_recv += recv;
                    }

                    // This is the part counted only in entire_length, the reply's payload.
                    int remainingBytesRequired = entireLen - thisLen;
                    if (remainingBytesRequired > 0)
                    {
                        recv = socket.FixSizeReceive(buffer, thisLen, remainingBytesRequired);
                        if (recv != remainingBytesRequired)
                        {
                            return AFCErrorCode.NOT_ENOUGH_DATA;
                        }

                        bytes_recv += recv;
                    }


                    // The location of the status code will always be at the first 8 bytes.
                    if (resultOp == AFCOperation.STATUS && bytes_recv >= Marshal.SizeOf(typeof(long)))
                    {
                        // The status code replaces the result, so a device-side failure reaches
                        // the caller as its AFCErrorCode, and Success when the code is zero.
                        error = (AFCErrorCode)(int)LEBitConverter.ToInt64(buffer, 0);
                    }
                }
            }

            lastErrorCode = error;
            return error;
        }


        /// <summary>
        /// For operations whose reply carries only a status; the body is read and discarded.
        /// </summary>
        private AFCErrorCode Receive()
        {
            AFCOperation resultOp;
            byte[] buffer;
            int bytes_recv;

            return Receive(out resultOp, out buffer, out bytes_recv);
        }

        /// <summary>
        /// Same as the parameterless form but exposes the reply operation to the caller.
        /// </summary>
        private AFCErrorCode Receive(out AFCOperation resultOp)
        {
            byte[] buffer;
            int bytes_recv;

            return Receive(out resultOp, out buffer, out bytes_recv);
        }

        #endregion

        #region AFC functions

        /// <summary>
        /// Sends the path as a NUL-terminated UTF-8 string and returns the status of the reply. The
        /// lock covers both the request and the reply.
        /// </summary>
        public AFCErrorCode RemovePath(string path)
        {
            lock (syncObject)
            {
                byte[] byteArray = Encoding.UTF8.GetBytes(path);
                // Length + 1 makes GetRequestPacket leave a zero byte after the path.
                AFCErrorCode error = Request(AFCOperation.REMOVE_PATH, byteArray, 0, byteArray.Length + 1);

                if (error == AFCErrorCode.Success)
                    error = Receive();

                return error;
            }
        }

        /// <summary>
        /// The data is two NUL-terminated UTF-8 strings back to back, the source path first and
        /// then the destination.
        /// </summary>
        public AFCErrorCode RenamePath(string pathfrom, string pathto)
        {
            lock (syncObject)
            {
                int lenFrom = Encoding.UTF8.GetByteCount(pathfrom) + 1;
                int lenTo = Encoding.UTF8.GetByteCount(pathto) + 1;

                // The array starts zeroed, and each length includes one byte for a terminator. For
                // example, "a" and "bc" give 2 + 3 = 5 bytes: 'a',0,'b','c',0.
                byte[] request = new byte[lenFrom + lenTo];
                Encoding.UTF8.GetBytes(pathfrom, 0, pathfrom.Length, request, 0);
                Encoding.UTF8.GetBytes(pathto, 0, pathto.Length, request, lenFrom);

                AFCErrorCode error = Request(AFCOperation.RENAME_PATH, request, 0, lenFrom + lenTo);

                if (error == AFCErrorCode.Success)
                    error = Receive();

                return error;
            }
        }

        /// <summary>
        /// Same request shape as RemovePath: one NUL-terminated path, with a status-only reply.
        /// </summary>
        public AFCErrorCode MakeDirectory(string path)
        {
            lock (syncObject)
            {
                byte[] request = Encoding.UTF8.GetBytes(path);
                AFCErrorCode error = Request(AFCOperation.MAKE_DIR, request, 0, request.Length + 1);

                if (error == AFCErrorCode.Success)
                    error = Receive();

                return error;
            }
        }

        /// <summary>
        /// Turns a reply body of NUL-separated strings into a dictionary by pairing them in order
        /// as key, value, key, value.
        /// </summary>
        private AFCErrorCode ReadDictResponse(out NSDictionary infoDict)
        {
            infoDict = null;

            AFCOperation resultOp;
            byte[] buffer;
            int bytes_recv;
            AFCErrorCode error = Receive(out resultOp, out buffer, out bytes_recv);

            if (error == AFCErrorCode.Success)
            {
                // Only bytes_recv bytes are decoded. An empty body or empty text leaves infoDict
                // null while the result is still Success.
                string response = Encoding.UTF8.GetString(buffer, 0, bytes_recv);
                if (!string.IsNullOrEmpty(response))
                {
                    infoDict = new NSDictionary();

                    // For example, "a\0b\0c\0d\0" splits into a, b, c, d and an empty last piece,
                    // giving a→b and c→d. The trailing piece lands at an even index and is never
                    // paired.
                    string[] buildInfo = response.Split('\0');

                    int i = 0;

                    string key = null;
                    string value;

                    foreach (var s in buildInfo)
                    {
                        // Even indexes are keys and odd indexes are values. A pair with an empty
                        // key is dropped, and a repeated key keeps its last value.
                        if ((i & 1) == 0)
                        {
                            key = s;
                        }
                        else
                        {
                            value = s;
                            if (!string.IsNullOrEmpty(key))
                            {
                                infoDict[key] = value;
                            }

                            key = null;
                        }

                        i++;
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Requests information for one path, sent NUL-terminated, and parses the NUL-separated
        /// key/value reply through ReadDictResponse.
        /// </summary>
        public AFCErrorCode GetFileInfo(string path, out NSDictionary infoDict)
        {
            lock (syncObject)
            {
                infoDict = null;

                byte[] requestbuffer = Encoding.UTF8.GetBytes(path);

                AFCErrorCode error = Request(AFCOperation.GET_FILE_INFO, requestbuffer, 0, requestbuffer.Length + 1);

                if (error == AFCErrorCode.Success)
                    error = ReadDictResponse(out infoDict);

                return error;
            }
        }


        /// <summary>
        /// The request has no data, only a header, so the reply alone carries the device
        /// information pairs.
        /// </summary>
        public AFCErrorCode GetDeviceInfo(out NSDictionary infoDict)
        {
            lock (syncObject)
            {
                infoDict = null;

                AFCErrorCode error = Request(AFCOperation.GET_DEVINFO, 0, 0);

                if (error == AFCErrorCode.Success)
                    error = ReadDictResponse(out infoDict);

                return error;
            }
        }


        #region File functions


        /// <summary>
        /// Open file command
        /// </summary>
        /// <param name="path">path to file to open (UTF-8)</param>
        /// <param name="fileMode">file opening mode</param>
        /// <param name="fileHandle">On success will be filled with file handle</param>
        /// <returns></returns>
        public AFCErrorCode FileOpen(string path, AFCFileMode fileMode, out long fileHandle)
        {
            lock (syncObject)
            {
                fileHandle = 0;

                // The path length includes the terminator byte; the zeroed request buffer supplies
                // it.
                int pathlen = Encoding.UTF8.GetByteCount(path) + 1;
                int iomodelen = Marshal.SizeOf(typeof(UInt64));
                
                // request buffer
                byte[] requestbuffer = new byte[iomodelen + pathlen];

                // The layout is an 8-byte little-endian mode at offset 0, followed by the path at
                // offset 8.
                LEBitConverter.GetBytes((ulong)fileMode, requestbuffer, 0, iomodelen);

                Encoding.UTF8.GetBytes(path, 0, path.Length, requestbuffer, iomodelen);

                AFCErrorCode error = Request(AFCOperation.FILE_OPEN, requestbuffer, 0, iomodelen + pathlen);

                if (error == AFCErrorCode.Success)
                {
                    AFCOperation resultOp;
                    byte[] receiveBuffer;
                    int bytes_recv;

                    // On success, the first 8 bytes of the reply body hold the handle, read as
                    // little-endian. A body shorter than 8 bytes gives NOT_ENOUGH_DATA, and
                    // fileHandle stays 0.
                    error = Receive(out resultOp, out receiveBuffer, out bytes_recv);

                    if (error == AFCErrorCode.Success)
                    {
                        if (bytes_recv >= Marshal.SizeOf(typeof(long)))
                        {
                            fileHandle = LEBitConverter.ToInt64(receiveBuffer, 0);
                        }
                        else
                            error = AFCErrorCode.NOT_ENOUGH_DATA;
                    }
                }

                return error;
            }
        }

        /// <summary>
        /// read file
        /// </summary>
        /// <param name="fileHandle">file handle of file to read</param>
        /// <param name="buffer">buffer to receive the data</param>
        /// <param name="offset">offset in buffer</param>
        /// <param name="count">length of data to read</param>
        /// <param name="bytes_read">number of bytes read</param>
        /// <returns></returns>
        public unsafe AFCErrorCode FileRead(long fileHandle, byte[] buffer, int offset, int count, out int bytes_read)
        {
            lock (syncObject)
            {
                bytes_read = 0;

                // The handle and the requested size are converted to little-endian before being
                // marshalled. With two long fields, Marshal.SizeOf gives 16 bytes of request data.
                ReadData data = new ReadData();
                data.handle = BitUtils.HostToLE(fileHandle);
                data.size = BitUtils.HostToLE((long)count);

                // request buffer
                int structLength = Marshal.SizeOf(data);
                byte[] requestbuffer = new byte[structLength];

                // Pinning the array lets StructureToPtr write the struct's bytes straight into it.
                fixed (byte* ptr = requestbuffer)
                {
                    Marshal.StructureToPtr(data, (IntPtr)ptr, false);
                }

                AFCErrorCode error = Request(AFCOperation.FILE_READ, requestbuffer, 0, structLength);

                if (error == AFCErrorCode.Success)
                {
                    // The reply is read straight into the caller's buffer. bytes_read never
                    // exceeds count, and any excess the device sent is drained.
                    error = Receive(buffer, offset, count, out bytes_read);
                }
            
                return error;
            }
        }

        /// <summary>
        /// write file
        /// </summary>
        /// <param name="fileHandle">file handle of file to write</param>
        /// <param name="buffer">buffer with data to write</param>
        /// <param name="offset">offset in buffer</param>
        /// <param name="count">length of data to write</param>
        /// <param name="bytes_written">number of bytes written</param>
        /// <returns></returns>
        public AFCErrorCode FileWrite(long fileHandle, byte[] buffer, int offset, int count, out int bytes_written)
        {
            lock (syncObject)
            {
                bytes_written = 0;

                // request buffer
                byte[] requestbuffer = LEBitConverter.GetBytes(fileHandle);

                // The 8-byte handle is the data and the caller's bytes are the payload. Both
                // lengths go into the header, so entire_length is 48 + count.
                AFCErrorCode error = Request(AFCOperation.FILE_WRITE, requestbuffer, 0, requestbuffer.Length, buffer, offset, count);


                if (error == AFCErrorCode.Success)
                {
                    error = Receive();
                }

                // The reply carries only a status, so on success the whole of count is reported as
                // written. On any failure bytes_written stays 0.
                if (error == AFCErrorCode.Success)
                    bytes_written = count;

                return error;
            }
        }

        /// <summary>
        /// close open file
        /// </summary>
        /// <param name="fileHandle">file handle</param>
        /// <returns></returns>
        public AFCErrorCode FileClose(long fileHandle)
        {
            lock (syncObject)
            {
                // request buffer
                byte[] requestbuffer = LEBitConverter.GetBytes(fileHandle);

                // The data is just the 8-byte handle; the reply is status only.
                AFCErrorCode error = Request(AFCOperation.FILE_CLOSE, requestbuffer, 0, requestbuffer.Length, null, 0, 0);

                if (error == AFCErrorCode.Success)
                {
                    error = Receive();
                }

                return error;
            }
        }

        /// <summary>
        /// Apply or release an advisory lock
        /// </summary>
        /// <param name="fileHandle">file handle of file to lock or unlock</param>
        /// <param name="operation">lock operand</param>
        /// <returns></returns>
        public AFCErrorCode FileLock(long fileHandle, AFCLockOperation operation)
        {
            // Uses the header-only Request followed by a separate send of the marshalled LockInfo
            // struct. Both must go out in this order while syncObject is held.
            lock (syncObject)
            {
                LockInfo info = new LockInfo();
                info.handle = BitUtils.HostToLE(fileHandle);
                info.operation = BitUtils.HostToLE((long)operation);

                int len = Marshal.SizeOf(info);

                // The header announces Marshal.SizeOf(info) bytes of data, 16 for two longs, so
                // the struct sent next must match that size exactly.
                AFCErrorCode error = Request(AFCOperation.FILE_LOCK, len, 0);

                if (error == AFCErrorCode.Success)
                {
                    error = AFCErrorCode.WriteError;

                    // If the struct send comes up short, the result stays WriteError and no reply
                    // is read.
                    int numberOfBytesSent = socket.FixSizeSend(info, 0);

                    if (numberOfBytesSent == len)
                    {
                        error = Receive();
                    }
                }

                return error;
            }
        }

        /// <summary>
        /// seek in file
        /// </summary>
        /// <param name="fileHandle">file handle of file to seek</param>
        /// <param name="origin">position to seek from</param>
        /// <param name="offset">bytes to seek</param>
        /// <returns></returns>
        public AFCErrorCode FileSeek(long fileHandle, SeekOrigin origin, long offset)
        {
            // Same header-then-struct pattern as FileLock, with a three-field SeekInfo.
            lock (syncObject)
            {
                SeekInfo info = new SeekInfo();
                info.handle = BitUtils.HostToLE(fileHandle);
                info.offset = BitUtils.HostToLE(offset);
                // whence carries the numeric value of SeekOrigin: Begin 0, Current 1, End 2. The
                // struct order on the wire is handle, whence, offset, not the argument order.
                info.whence = BitUtils.HostToLE((long)origin);

                int len = Marshal.SizeOf(info);

                // The header announces 24 data bytes, for three longs in SeekInfo.
                AFCErrorCode error = Request(AFCOperation.FILE_SEEK, len, 0);

                if (error == AFCErrorCode.Success)
                {
                    error = AFCErrorCode.WriteError;

                    int numberOfBytesSent = socket.FixSizeSend(info, 0);

                    if (numberOfBytesSent == len)
                    {
                        error = Receive();
                    }
                }

                return error;
            }
        }

        /// <summary>
        /// get current position in file
        /// </summary>
        /// <param name="fileHandle">file handle</param>
        /// <param name="position">current file position</param>
        /// <returns></returns>
        public AFCErrorCode FileTell(long fileHandle, out long position)
        {
            // Sends the 8-byte handle; a successful reply carries the position in its first 8
            // little-endian bytes.
            lock (syncObject)
            {
                position = 0;

                // request buffer
                byte[] requestbuffer = LEBitConverter.GetBytes(fileHandle);

                AFCErrorCode error = Request(AFCOperation.FILE_TELL, requestbuffer, 0, requestbuffer.Length);

                if (error == AFCErrorCode.Success)
                {
                    AFCOperation resultOp;
                    byte[] buffer;
                    int bytes_recv;

                    error = Receive(out resultOp, out buffer, out bytes_recv);

                    if (error == AFCErrorCode.Success)
                    {
                        // A body shorter than 8 bytes is NOT_ENOUGH_DATA, and position stays 0.
                        if (bytes_recv >= Marshal.SizeOf(typeof(long)))
                        {
                            position = LEBitConverter.ToInt64(buffer, 0);
                        }
                        else
                            error = AFCErrorCode.NOT_ENOUGH_DATA;
                    }
                }

                return error;
            }
        }

        /// <summary>
        /// set size of opened file
        /// </summary>
        /// <param name="fileHandle">file handle</param>
        /// <param name="newSize">new size in bytes</param>
        /// <returns></returns>
        public AFCErrorCode SetFileSize(long fileHandle, long newSize)
        {
            // Header-then-struct pattern again. truncinfo carries the handle and the new size, 16
            // bytes in total.
            lock (syncObject)
            {
                truncinfo tinfo = new truncinfo();
                tinfo.handle = BitUtils.HostToLE(fileHandle);
                tinfo.newsize = BitUtils.HostToLE(newSize);

                int len = Marshal.SizeOf(tinfo);

                // The byte count in the header must equal what FixSizeSend reports for tinfo,
                // otherwise no reply is read.
                AFCErrorCode error = Request(AFCOperation.FILE_SET_SIZE, len, 0);

                if (error == AFCErrorCode.Success)
                {
                    error = AFCErrorCode.WriteError;

                    int numberOfBytesSent = socket.FixSizeSend(tinfo, 0);

                    if (numberOfBytesSent == len)
                    {
                        error = Receive();
                    }
                }

                return error;
            }
        }

        /// <summary>
        /// set size of file
        /// </summary>
        /// <param name="path">path of file</param>
        /// <param name="newSize">new size in bytes</param>
        /// <returns></returns>
        public AFCErrorCode SetFileSize(string path, long newSize)
        {
            // Resizes by path instead of by handle. The header is sent first, then three raw
            // sends: the 8-byte size, the path bytes and a single zero byte.
            lock (syncObject)
            {
                byte[] infoNewSize = LEBitConverter.GetBytes(newSize);
                byte[] pathBytes = Encoding.UTF8.GetBytes(path);

                // The announced data length is 8 + path bytes + 1 terminator. For example, "f"
                // gives 10.
                AFCErrorCode error = Request(AFCOperation.TRUNCATE, (infoNewSize.Length + pathBytes.Length + 1), 0);

                if (error == AFCErrorCode.Success)
                {
                    error = AFCErrorCode.WriteError;

                    // Each send must be complete before the next one starts; the first short send
                    // leaves WriteError and skips the reply.
                    int numberOfBytesSent = socket.FixSizeSend(infoNewSize, 0, infoNewSize.Length, 0);

                    if (numberOfBytesSent == infoNewSize.Length)
                    {
                        numberOfBytesSent = socket.FixSizeSend(pathBytes, 0, pathBytes.Length, 0);
                        // new byte[1] is a zero byte that terminates the path on the wire.
                        if (numberOfBytesSent == pathBytes.Length && socket.FixSizeSend(new byte[1], 0, 1, 0) == 1)
                        {
                            error = Receive();
                        }
                    }
                }

                return error;
            }
        }


        #endregion

        /// <summary>
        /// Sends the link type as 8 little-endian bytes, then the NUL-terminated target, then the
        /// NUL-terminated link name, and reads a status reply.
        /// </summary>
        public AFCErrorCode MakeLink(string linkName, string target, AFCLinkType linktype)
        {
            lock (syncObject)
            {
                // Leading slashes are removed from both paths, so "/a/b" is sent as "a/b".
                linkName = linkName.TrimStart('/');
                target = target.TrimStart('/');

                byte[] linktypeBytes = LEBitConverter.GetBytes((long)linktype);
                byte[] targetBytes = Encoding.UTF8.GetBytes(target);
                byte[] linknameBytes = Encoding.UTF8.GetBytes(linkName);

                // Each +1 leaves a zero byte in the freshly allocated array, and that byte ends
                // the string before it.
                byte[] toSend = new byte[linktypeBytes.Length + targetBytes.Length + 1
                                        + linknameBytes.Length + 1];

                int index = 0;

                Buffer.BlockCopy(linktypeBytes, 0, toSend, index, linktypeBytes.Length);
                index += linktypeBytes.Length;

                Buffer.BlockCopy(targetBytes, 0, toSend, index, targetBytes.Length);
                // The extra +1 skips the target's terminator byte, so the link name starts right
                // after it.
                index += targetBytes.Length + 1;

                Buffer.BlockCopy(linknameBytes, 0, toSend, index, linknameBytes.Length);

                AFCErrorCode error = Request(AFCOperation.MAKE_LINK, toSend, 0, toSend.Length);

                if (error == AFCErrorCode.Success)
                    error = Receive();

                return error;
            }
        }

        /// <summary>
        /// The data is the 8-byte little-endian mtime, then the path. The array is one byte longer
        /// than both, so the final zero ends the path.
        /// </summary>
        public AFCErrorCode SetFileModTime(string path, long mtime)
        {
            lock (syncObject)
            {
                byte[] mtimeBytes = LEBitConverter.GetBytes(mtime);
                byte[] pathBytes = Encoding.UTF8.GetBytes(path);

                byte[] toSend = new byte[mtimeBytes.Length + pathBytes.Length + 1];

                int index = 0;

                Buffer.BlockCopy(mtimeBytes, 0, toSend, index, mtimeBytes.Length);
                index += mtimeBytes.Length;

                Buffer.BlockCopy(pathBytes, 0, toSend, index, pathBytes.Length);

                AFCErrorCode error= Request(AFCOperation.SET_FILE_MOD_TIME, toSend, 0, toSend.Length);

                if (error == AFCErrorCode.Success)
                    error = Receive();

                return error;
            }
        }

        /// <summary>
        /// Reads a directory structure
        /// </summary>
        /// <param name="path">path of directory</param>
        /// <param name="files">an array with file and directory names</param>
        /// <returns></returns>
        public AFCErrorCode ReadDirectory(string path, out ICollection<string> files)
        {
            // Sends the NUL-terminated directory path and splits the reply body on NUL into the
            // names list.
            lock (syncObject)
            {
                files = null;

                byte[] pathBytes = Encoding.UTF8.GetBytes(path);
                AFCErrorCode error = Request(AFCOperation.READ_DIR, pathBytes, 0, pathBytes.Length + 1);

                if (error == AFCErrorCode.Success)
                {
                    AFCOperation resultOp;
                    byte[] buffer;
                    int bytes_recv;

                    error = Receive(out resultOp, out buffer, out bytes_recv);

                    if (error == AFCErrorCode.Success)
                    {


                        // The whole reply buffer is decoded. An empty result leaves files null
                        // while the result stays Success.
                        string s = Encoding.UTF8.GetString(buffer);
                        if (!string.IsNullOrEmpty(s))
                        {
                            List<string> fileList = new List<string>();

                            // Every NUL-separated piece is added, including empty ones. A body
                            // ending in NUL therefore adds an empty last entry.
                            foreach (string i in s.Split('\0'))
                                fileList.Add(i);

                            files = fileList;
                        }
                    }
                }

                return error;
            }
        }

        /// <summary>
        /// Hashes a complete file using SHA-1
        /// </summary>
        /// <param name="path">path of file</param>
        /// <param name="fileHash">SHA-1 hash of file</param>
        /// <returns></returns>
        public AFCErrorCode GetFileHash(string path, out byte[] fileHash)
        {
            // Asks for a hash of the whole file at path. The result is the raw reply body,
            // accepted only when the reply operation is DATA.
            lock (syncObject)
            {
                fileHash = null;

                byte[] pathBytes = Encoding.UTF8.GetBytes(path);
                AFCErrorCode error = Request(AFCOperation.GET_FILE_HASH, pathBytes, 0, pathBytes.Length + 1);

                if (error == AFCErrorCode.Success)
                {
                    AFCOperation resultOp;
                    byte[] buffer;
                    int bytes_recv;

                    error = Receive(out resultOp, out buffer, out bytes_recv);

                    if (error == AFCErrorCode.Success)
                    {
                        // Any other reply operation that still passed the status check becomes
                        // Unknown, and fileHash stays null.
                        if (resultOp == AFCOperation.DATA)
                        {
                            fileHash = buffer;
                        }
                        else
                            error = AFCErrorCode.Unknown;
                    }
                }

                return error;
            }
        }

        /// <summary>
        /// Hashes a section in a file using SHA-1 from a starting position
        /// </summary>
        /// <param name="path">path of file</param>
        /// <param name="start">starting position in bytes</param>
        /// <param name="length">length in bytes</param>
        /// <param name="fileHash">SHA-1 hash of file</param>
        /// <returns></returns>
        public AFCErrorCode GetFileHashRange(string path, long start, long length, out byte[] fileHash)
        {
            // Like GetFileHash, but the data starts with 8-byte little-endian start and length
            // values before the path.
            lock (syncObject)
            {
                fileHash = null;

                byte[] startbytes = LEBitConverter.GetBytes(start);
                byte[] lengthbytes = LEBitConverter.GetBytes(length);
                byte[] pathBytes = Encoding.UTF8.GetBytes(path);

                // The buffer size holds both 8-byte values, the path and two extra bytes, which
                // stay zero.
                byte[] toSend = new byte[startbytes.Length + lengthbytes.Length + 1 + pathBytes.Length + 1];

                int index = 0;

                Buffer.BlockCopy(startbytes, 0, toSend, index, startbytes.Length);
                index += startbytes.Length;

                Buffer.BlockCopy(lengthbytes, 0, toSend, index, lengthbytes.Length);
                index += lengthbytes.Length;

                // The path is copied at offset 16, and the zeroed tail ends it.
                Buffer.BlockCopy(pathBytes, 0, toSend, index, pathBytes.Length);

                AFCErrorCode error = Request(AFCOperation.GET_FILE_HASH_RANGE, toSend, 0, toSend.Length);

                if (error == AFCErrorCode.Success)
                {
                    AFCOperation resultOp;
                    byte[] buffer;
                    int bytes_recv;

                    error = Receive(out resultOp, out buffer, out bytes_recv);

                    if (error == AFCErrorCode.Success)
                    {
                        if (resultOp == AFCOperation.DATA)
                        {
                            fileHash = buffer;
                        }
                        else
                            error = AFCErrorCode.Unknown;
                    }
                }

                return error;
            }
        }

        /// <summary>
        /// Hashes a complete file using SHA-1
        /// </summary>
        /// <param name="path">path of file</param>
        /// <param name="fileHash">SHA-1 hash of file</param>
        /// <returns></returns>
        public AFCErrorCode GetFileHashString(string path, out string fileHash)
        {
            // Takes no lock of its own; GetFileHash takes syncObject for the exchange. The bytes
            // are then turned into text with ByteArrayHelper.ToHexString.
            fileHash = null;
            byte[] pathBytes;

            AFCErrorCode error = GetFileHash(path, out pathBytes);

            if (error == AFCErrorCode.Success)
            {
                fileHash = ByteArrayHelper.ToHexString(pathBytes, true);
            }

            return error;
        }

        /// <summary>
        /// Hashes a section in a file using SHA-1 from a starting position
        /// </summary>
        /// <param name="path">path of file</param>
        /// <param name="start">starting position in bytes</param>
        /// <param name="length">length in bytes</param>
        /// <param name="fileHash">SHA-1 hash of file</param>
        /// <returns></returns>
        public AFCErrorCode GetFileHashRangeString(string path, long start, long length, out string fileHash)
        {
            // Same wrapping as GetFileHashString but for the range hash; the lock is taken inside
            // GetFileHashRange.
            fileHash = null;
            byte [] pathBytes;

            AFCErrorCode error = GetFileHashRange(path, start, length, out pathBytes);

            if (error == AFCErrorCode.Success)
            {
                fileHash = ByteArrayHelper.ToHexString(pathBytes, true);
            }

            return error;
        }
        
        #endregion

        // Fields
        private AppleSocket socket;
        /// <summary>
        /// Holds the outcome of the last header-only request, full request or full-buffer receive.
        /// Other paths do not update it.
        /// </summary>
        private AFCErrorCode lastErrorCode;
        /// <summary>
        /// Incremented once per request and compared with the packet number in each reply header;
        /// volatile makes every read see the latest write.
        /// </summary>
        private volatile uint packet_num;

        /// <summary>
        /// False both when no socket was given and when the socket reports itself disconnected.
        /// </summary>
        public bool Connected => this.socket != null && this.socket.Connected;
        /// <summary>
        /// Reports only what the paths that set lastErrorCode stored, so it may lag behind the
        /// result of the most recent public call.
        /// </summary>
        public AFCErrorCode LastErrorCode => this.lastErrorCode;

        /// <summary>
        /// Sequential layout lets FixSizeSend and FixSizeReceive marshal the five fields in
        /// declaration order: magic, entire length, this length, packet number, operation.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class AFCRequestHeader
        {
            // Fields
            public ulong magic;
            public long entire_length;
            public long this_length;
            public long packet_num;
            public AFCOperation operation;

            /// <summary>
            /// Every outgoing header carries this constant, and ReceiveHeader compares incoming
            /// headers against it.
            /// </summary>
            public const ulong AFCMagic = 0x4141504C36414643;
            // Methods
            public AFCRequestHeader(AFCOperation operation)
            {
                magic = AFCMagic;
                this.operation = operation;
                entire_length = 0;
                this_length = 0;
                packet_num = 0;
            }

            public AFCRequestHeader(AFCOperation operation, uint packet_num, int entireLength, int dataLength)
            {
                this.magic = AFCMagic;
                this.entire_length = entireLength;
                this.this_length = dataLength;
                this.packet_num = packet_num;
                this.operation = operation;
            }

            /// <summary>
            /// Writes the same five fields as 8-byte little-endian values starting at index, 40
            /// bytes in all. This matches the headerLen hard-coded in GetRequestPacket.
            /// </summary>
            public static void ToBuffer(AFCOperation operation, uint packet_num, int entireLength, int dataLength, byte[] buffer, int index)
            {
                LEBitConverter.GetBytes(AFCMagic, buffer, index, 8);

                LEBitConverter.GetBytes((ulong)entireLength, buffer, index += 8, 8);

                LEBitConverter.GetBytes((ulong)dataLength, buffer, index += 8, 8);

                LEBitConverter.GetBytes((ulong)packet_num, buffer, index += 8, 8);

                LEBitConverter.GetBytes((ulong)operation, buffer, index += 8, 8);
            }


            /// <summary>
            /// Converts each field in place to wire order; this must run before the struct is sent
            /// and only once per header.
            /// </summary>
            public void HostToLE()
            {
                magic = BitUtils.HostToLE(magic);
                entire_length = BitUtils.HostToLE(entire_length);
                this_length = BitUtils.HostToLE(this_length);
                packet_num = BitUtils.HostToLE(packet_num);
                operation = (AFCOperation)BitUtils.HostToLE((long)operation);
            }

            /// <summary>
            /// The inverse of HostToLE, applied to a header after it is received and before its
            /// fields are compared.
            /// </summary>
            public void LEToHost()
            {
                magic = BitUtils.LEToHost(magic);
                entire_length = BitUtils.LEToHost(entire_length);
                this_length = BitUtils.LEToHost(this_length);
                packet_num = BitUtils.LEToHost(packet_num);
                operation = (AFCOperation)BitUtils.LEToHost((long)operation);
            }
        }

        /// <summary>
        /// Body of FILE_SET_SIZE: handle, then new size, 16 bytes, sent after the header by
        /// SetFileSize(long, long).
        /// </summary>
        private struct truncinfo
        {
            public long handle;
            public long newsize;
        }

        /// <summary>
        /// Body of FILE_SEEK in wire order: handle, whence, offset, 24 bytes.
        /// </summary>
        private struct SeekInfo
        {
            public long handle;
            public long whence;
            public long offset;
        }

        /// <summary>
        /// Body of FILE_LOCK: handle, then lock operation, 16 bytes.
        /// </summary>
        private struct LockInfo
        {
            public long handle;
            public long operation;
        }

        /// <summary>
        /// Body of FILE_READ: handle, then the number of bytes requested, marshalled into a byte
        /// array by FileRead.
        /// </summary>
        private struct ReadData
        {
            public long handle;
            public long size;
        }


        /// <summary>
        /// Every public AFC operation holds this lock across its request and reply, so exchanges
        /// from different threads cannot interleave or mismatch packet numbers.
        /// </summary>
        private object syncObject = new object();

    }
}
