namespace ZALRELIN.Device.IOS.Protocols;

using System;

/// <summary>
/// Operations available to clients.
/// </summary>
public enum AFCOperation : ulong
{
    /// <summary>
    /// Not a valid operation, so zero never matches a real request.
    /// </summary>
    INVALID = 0x00,

    /// <summary>
    /// Status for previous operation.
    /// </summary>
    STATUS = 0x01,

    /// <summary>Data</summary>
    DATA = 0x02,

    /// <summary>
    /// Directory listing request
    /// </summary>
    READ_DIR = 0x03,

    ///<summary>Display the contents of a file.</summary>
    READ_FILE = 0x04,

    /// <summary>
    /// Write to a file, overwriting or creating a new one.
    /// 写入覆盖
    /// </summary>
    WRITE_FILE = 0x05,

    /// <summary>
    /// Write to a file with no truncation.
    /// In-place.
    /// </summary>
    WRITE_PART = 0x06,

    /// <summary>
    /// Truncate file.
    /// 截断
    /// </summary>
    TRUNCATE = 0x07,

    /// <summary>
    /// Delete file or directory.
    /// 删除文件或目录
    /// </summary>
    REMOVE_PATH = 0x08,

    /// <summary>
    /// Create a directory.
    /// 创建一个文件目录
    /// </summary>
    MAKE_DIR = 0x09,

    /// <summary>
    /// Get file information.
    /// </summary>
    GET_FILE_INFO = 0x0A,

    /// <summary>
    /// Get device file system information (FS size, block size, etc)
    /// </summary>
    GET_DEVINFO = 0x0B,

    /// <summary>
    /// Write to a file atomically. Temp file -> rename.
    /// </summary>
    WRITE_FILE_ATOM = 0x0C,

    /// <summary>
    /// A file handle is only valid during the AFC connection and expire upon disconnect.
    /// 携带文件打开信息
    /// </summary>
    FILE_OPEN = 0x0D,

    /// <summary>
    /// Return valid file handle for packet number.
    /// 返回文件句柄
    /// </summary>
    FILE_OPEN_RES = 0x0E,

    /// <summary>
    /// Read retrieves the given number of bytes from the file starting from the current file cursor position.
    /// FILE_READ connection->filehandle     (=================== data send)
    /// FILE_READ connection->filehandle, 0xf0 00 00 00 00 00 00 00  (=============== data receive)
    /// </summary>
    FILE_READ = 0x0F,

    /// <summary>
    /// Write sends the client raw data to be written to the file starting from the current file cursor position.
    /// </summary>
    FILE_WRITE = 0x10,

    /// <summary>
    /// Move the file cursor to a specific location in the file.
    /// </summary>
    FILE_SEEK = 0x11,

    /// <summary>
    /// Return the current file cursor position.
    /// </summary>
    FILE_TELL = 0x12,

    /// <summary>
    /// Return the current file cursor position is a response.
    /// </summary>
    FILE_TELL_RES = 0x13,

    /// <summary>
    /// Close file.
    /// </summary>
    FILE_CLOSE = 0x14,

    /// <summary>
    /// Truncate or extend file.
    /// </summary>
    FILE_SET_SIZE = 0x15,

    /// <summary>
    /// Get device connection info (FS block size, total bytes;
    /// </summary>
    GET_CON_INFO = 0x16,

    /// <summary>
    /// Set AFC connection options.
    /// </summary>
    SET_CON_OPTIONS = 0x17,

    /// <summary>
    /// 重命名
    /// </summary>
    RENAME_PATH = 0x18,

    /// <summary>
    /// Set file system type, e.g. local or remote disk image.
    /// </summary>
    SET_FS_BS = 0x19,

    /// <summary>
    /// Set data transfer socket properties.
    /// </summary>
    SET_SOCKET_BS = 0x1A,

    /// <summary>
    /// A lock's validity is only for the duration of AFC connection.
    /// </summary>
    FILE_LOCK = 0x1B,

    /// <summary>
    /// Setup hardlink or symlink.
    /// </summary>
    MAKE_LINK = 0x1C,

    /// <summary>
    /// Get file has
    /// </summary>
    GET_FILE_HASH = 0x1D,

    /// <summary>
    /// Set file access/modification time.
    /// </summary>
    SET_FILE_MOD_TIME = 0x1E,

    /// <summary>
    /// Get file hash with range.
    /// </summary>
    GET_FILE_HASH_RANGE = 0x1F,

    /// <summary>
    /// Exchange delete the origin file.
    /// </summary>
    FILE_SET_IMMUTABLE_HINT = 0x20,

    /// <summary>
    /// Get directory size.
    /// </summary>
    GET_SIZE_OF_PATH_CONTENTS = 0x21,

    /// <summary>
    /// Delete file or directory recursively.
    /// </summary>
    REMOVE_PATH_AND_CONTENTS = 0x22,

    /// <summary>
    /// The operation codes are fixed values on the wire, so existing numbers must not change.
    /// </summary>
    DIR_OPEN = 0x23,

    DIR_OPEN_RESULT = 0x24,

    DIR_READ = 0x25,

    DIR_CLOSE = 0x26,

    FILE_READ_OFFSET = 0x27,

    FILE_WRITE_OFFSET = 0x28
}

/// <summary>
/// Values are fixed open modes on the wire and are not bit flags.
/// </summary>
public enum AFCFileMode : int
{
    None = 0,

    /// <summary>
    /// 只读打开，现有。
    /// </summary>
    ReadOnly = 1,

    /// <summary>
    /// 读写打开，现有。
    /// </summary>
    ReadWrite = 2,
    /// <summary>
    /// 读写，新建。
    /// </summary>
    WriteNew = 3,

    /// <summary>
    /// Writes overwriting, creating a new.
    /// </summary>
    Truncate = 4,

    /// <summary>
    /// Writes appended to the destination file.
    /// </summary>
    Append = 5,

    /// <summary>
    /// Reads appended to the destination file.
    /// </summary>
    RAppend = 6
}

/// <summary>
/// The File type returned from Get_FileInfo.
/// </summary>
[Flags]
public enum AFCFileType : int
{
    None = 0,

    /// <summary>
    /// A regular file.
    /// </summary>
    File = 1,

    /// <summary>
    /// A directory.
    /// </summary>
    Directory = 2,

    /// <summary>
    /// 格式化块设备
    /// </summary>
    BlockDevice = 4,

    /// <summary>
    /// 格式化字符设备
    /// </summary>
    CharDevice = 8,

    /// <summary>
    /// Block/Char
    /// </summary>
    FIFO = 16,

    /// <summary>
    /// A link of hard or symbol.
    /// </summary>
    Link = 32,

    /// <summary>
    /// Included in AllFile, so it is treated as a file.
    /// </summary>
    FileMask = 64,

    /// <summary>
    /// Socket。
    /// </summary>
    Socket = 128,

    /// <summary>
    /// 未知的类型
    /// </summary>
    Unknown = 256,

    /// <summary>
    /// AllFile leaves out CharDevice, FIFO, Socket and Unknown.
    /// </summary>
    AllFile = File | BlockDevice | Link | FileMask,

    AllFolder = Directory,

    All = AllFile | AllFolder
}

/// <summary>
/// The File link type for MAKE_LINK operation.
/// </summary>
public enum AFCLinkType : int
{
    None = 0,

    /// <summary>
    /// 硬引用
    /// </summary>
    Hard = 1,

    /// <summary>
    /// 软引用
    /// </summary>
    Symbol = 2,
}

/// <summary>
/// Shared/Exclusive is a FLOCK_NB blocking type.
/// </summary>
public enum AFCLockOperation : int
{
    /// Update a lock of Lock_Shared
    Shared = 1 | 4,

    /// Update a lock of Exclusive
    Exclusive = 2 | 4,

    /// Release the held lock.
    Unlock = 8 | 4
}

/// <summary>
/// Results for AFC commands.
/// </summary>
public enum AFCErrorCode : int
{
    /// <summary>
    /// Zero is the only success value. All other values are failures or states.
    /// </summary>
    Success = 0,

    Unknown = 1,

    UnknownError = Unknown,

    BadHeader = 2,

    NoResources = 3,

    ReadError = 4,

    WriteError = 5,

    UnknownPacket = 6,

    InvalidArgument = 7,

    NotFound = 8,

    IsDirectory = 9,

    Permission = 10,

    NotConnected = 11,

    Timeout = 12,

    Overrun = 13,

    EOF = 14,

    Unsupported = 15,

    FileExists = 16,

    Busy = 17,

    NotEnoughSpace = 18,

    OP_WOULD_BLOCK = 19,

    IO_ERROR = 20,

    OP_INTERRUPTED = 21,

    OP_IN_PROGRESS = 22,

    INTERNAL_ERROR = 23,

    /// <summary>
    /// Values 24 to 29 are not used by this enum.
    /// </summary>
    MUX_ERROR = 30,

    NO_MEM = 31,

    NOT_ENOUGH_DATA = 32,

    DIR_NOT_EMPTY = 33,

    /// <summary>
    /// Force signed type to have room for all possible values.
    /// </summary>
    FORCE_SIGNED_TYPE = -1
}

/// <summary>
/// Used as indexes, not flags.
/// </summary>
internal enum AppAttributes : int
{
    IsSystem = 0,
    IsIllegal = 1
}

/// <summary>
/// Any is zero and matches both User and System apps.
/// </summary>
public enum AppType : int
{
    Any = 0,
    User = 1,
    System = 2
}
