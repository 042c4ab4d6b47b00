/*
 * Declares the kinds of MTP object (file, folder, storage, playlist, m3u) and the modes for
 * opening a file on the device; MtpDefine itself has only an empty constructor.
 */
namespace ZALRELIN.Device.MTP
{
    public enum MTP_File_Type
    {
        /// <summary>
        /// MTP_file is 0, so the later members take 1 to 4 in declaration order.
        /// </summary>
        MTP_file = 0,
        MTP_folder,
        MTP_storage,
        MTP_playlist,
        MTP_m3u,
    }

    public enum MTP_File_Action
    {
        /// <summary> 获取MTP文件对象，如果文件或路径不存在，返回null。</summary>
        Open = 0,
        /// <summary> 打开指定的文件，如果不存在，那么创建并忽略参数。</summary>
        OpenOrCreate,
        /// <summary> 打开现有文件并将其截断为零字节大小。</summary>
        Truncate,
        /// <summary> 打开文件（如果文件可用），否则创建新文件。如果文件已存在，则数据将附加到打开的文件。若要将某种类型的数据追加到输出文件中。如果文件或新的路径不存在，将抛异常 System.IO.FileNotFoundException。</summary>
        Append,
    }

    public class MtpDefine
    {
        public MtpDefine()
        {

        }
    }
}
