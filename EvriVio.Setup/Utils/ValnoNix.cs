/*
 * Extracts 7z archives from a stream or a file, and zip archives from a stream, all through
 * SharpCompress and one shared routine. It also grants the built-in Users group full control of a
 * folder tree. Extraction errors are thrown to the caller, while permission errors are only
 * logged.
 */
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Readers;
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace EvriVio.Setup.Utils
{
    /// <summary>
    /// 安装包解压和安装目录权限
    /// </summary>
    public static class ValnoNix
    {
        public static void ExtractFileWith7z(Stream stream, string dir)
        {
            using (var archive = SevenZipArchive.Open(stream))
                ExtractAll(archive, dir);
        }

        public static void ExtractFileWith7z(string file, string dir)
        {
            using (var archive = SevenZipArchive.Open(file))
                ExtractAll(archive, dir);
        }

        public static void UnZipFile(Stream stream, string dir)
        {
            using (var archive = ZipArchive.Open(stream))
                ExtractAll(archive, dir);
        }

        /// <summary>
        /// 解压全部文件到 dir，覆盖已有文件
        /// </summary>
        private static void ExtractAll(IArchive archive, string dir)
        {
            // Creates dir and any missing parent folders first, so extraction does not fail for
            // lack of a target folder.
            Directory.CreateDirectory(dir);
            using (var reader = archive.ExtractAllEntries())
                reader.WriteAllToDirectory(dir, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
        }

        /// <summary>
        /// 给 Users 组文件夹的完全控制权限，子文件夹和文件继承。失败时记录日志
        /// </summary>
        public static void AddSecurityControlToFolder(string dir)
        {
            try
            {
                var folder = new DirectoryInfo(dir);
                var security = folder.GetAccessControl();
                // The rule uses the well-known SID instead of a group name, so it does not depend
                // on how the Users group is named on this system.
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None, AccessControlType.Allow));
                // Writes the changed ACL back; until this call, AddAccessRule had only changed the
                // in-memory copy.
                folder.SetAccessControl(security);
            }
            catch (Exception e)
            {
                LoggerHelper.WriteError(e.ToString(), "设置文件夹权限错误", "安装包程序", ErrorLevel.Error);
            }
        }
    }
}
