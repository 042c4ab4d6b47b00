using System;
using System.IO;
using DORLAVIO.Zip;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Packing and unpacking of zip files (driver packages, log bundles).
    /// </summary>
    public static class ZipHelper
    {
        /// <summary>
        /// A task (not started) that unpacks every entry of the zip file into the folder,
        /// decrypting with the password when one is given. It fails on a wrong password, a damaged
        /// archive, or an entry whose path would leave the folder; a cancel stops between two
        /// entries. Progress follows the entries done.
        /// </summary>
        public static AsyncTask UnZipFileTask(string zipFilePath, string targetFolder, string password)
        {
            return AsyncTask.NewTask<string, string, string>("UnZipFile", DoUnZipFile, zipFilePath, targetFolder, password, null, null);
        }

        private static bool DoUnZipFile(AsyncTask task, string zipFilePath, string targetFolder, string password)
        {
            string root = Path.GetFullPath(targetFolder);
            string rootPrefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            using (FileStream source = new FileStream(zipFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (ZipFile zip = new ZipFile(source))
            {
                zip.Password = password;
                int count = 0;
                foreach (ZipEntry entry in zip)
                {
                    count++;
                }
                Directory.CreateDirectory(root);
                int index = 0;
                foreach (ZipEntry entry in zip)
                {
                    if (task.IsCancelled)
                    {
                        return false;
                    }
                    string target = Path.GetFullPath(Path.Combine(root, entry.Name.Replace('/', Path.DirectorySeparatorChar)));
                    if (!target.StartsWith(rootPrefix, StringComparison.Ordinal) && target != root)
                    {
                        task.ErrorText = "Zip entry outside the target folder: " + entry.Name;
                        return false;
                    }
                    if (entry.IsFile)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (Stream input = zip.GetInputStream(index))
                        using (FileStream output = new FileStream(target, FileMode.Create, FileAccess.Write))
                        {
                            input.CopyTo(output);
                        }
                        File.SetLastWriteTime(target, entry.DateTime);
                    }
                    else
                    {
                        Directory.CreateDirectory(target);
                    }
                    index++;
                    task.OnProgress(index * 100 / count);
                }
            }
            return true;
        }

        /// <summary>
        /// Packs the files of a folder and its subfolders into a new zip file (entry names are
        /// relative to the folder).
        /// </summary>
        public static void ZipDirectory(string sourceFolder, string zipFilePath)
        {
            string root = Path.GetFullPath(sourceFolder);
            using (FileStream output = new FileStream(zipFilePath, FileMode.Create, FileAccess.ReadWrite))
            using (ZipFile zip = ZipFile.Create(output))
            {
                zip.BeginUpdate();
                foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    string entryName = file.Substring(root.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
                    using (FileStream input = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        zip.Add(input, entryName, CompressionMethod.Deflated);
                    }
                }
                zip.CommitUpdate();
            }
        }
    }
}
