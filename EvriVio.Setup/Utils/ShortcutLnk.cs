/*
 * Creates and deletes .lnk files in the current user's desktop and Start-menu Programs folders.
 * Creation goes through the WScript.Shell COM object, late-bound via dynamic. Creation appends
 * ".lnk" to name, but the delete methods expect the full file name, extension included.
 */
using System;
using System.IO;

namespace EvriVio.Setup.Utils
{
    /// <summary>
    /// 桌面和开始菜单快捷方式，通过 Windows 的 WScript.Shell 创建
    /// </summary>
    public static class ShortcutLnk
    {
        private static string Desktop => Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        private static string StartMenu => Environment.GetFolderPath(Environment.SpecialFolder.Programs);

        public static void CreateShortcutOnDesktop(string name, string targetPath, string description, string iconLocation)
        {
            CreateShortcut(Desktop, name, targetPath, description, iconLocation);
        }

        public static void CreateShortCutOnStartMenu(string name, string targetPath, string description, string iconLocation)
        {
            CreateShortcut(StartMenu, name, targetPath, description, iconLocation);
        }

        public static void DeleteShortcutOnDesktop(string lnkName)
        {
            // File.Delete does nothing when the file is missing, so deleting twice does not throw.
            File.Delete(Path.Combine(Desktop, lnkName));
        }

        public static void DeleteShortcutOnStartMenu(string lnkName)
        {
            File.Delete(Path.Combine(StartMenu, lnkName));
        }

        private static void CreateShortcut(string directory, string name, string targetPath, string description, string iconLocation)
        {
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            // CreateShortcut only returns an object for the path. Nothing is on disk until Save,
            // and Save overwrites an existing link at that path.
            dynamic shortcut = shell.CreateShortcut(Path.Combine(directory, name + ".lnk"));
            shortcut.TargetPath = targetPath;
            // The working directory is the target's folder, so relative paths in the started
            // program resolve there.
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
            // A null description falls back to the shortcut name.
            shortcut.Description = description ?? name;
            shortcut.IconLocation = iconLocation;
            shortcut.Save();
        }
    }
}
