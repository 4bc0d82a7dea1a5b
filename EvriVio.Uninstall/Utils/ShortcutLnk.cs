/*
 * Deletes a named shortcut from the current user's desktop or Start-menu Programs folder;
 * File.Delete ignores a file that does not exist.
 */
using System;
using System.IO;

namespace EvriVio.Uninstall.Utils
{
    /// <summary>
    /// 删除安装程序创建的快捷方式
    /// </summary>
    public static class ShortcutLnk
    {
        public static void DeleteShortcutOnDesktop(string lnkName)
        {
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), lnkName));
        }

        public static void DeleteShortcutOnStartMenu(string lnkName)
        {
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), lnkName));
        }
    }
}
