/*
 * Runs the setup's registry writes and the uninstaller's removals against the machine's live
 * registry and checks that they cancel out. Also checks how the setup turns the .NET Framework
 * Release value into a version string. Both tests write under HKLM and HKCR, so they need rights
 * to change those hives.
 */
using Microsoft.Win32;
using System.IO;
using Xunit;
using SetupRegister = EvriVio.Setup.Utils.Register;
using UninstallRegister = EvriVio.Uninstall.Utils.Register;

namespace EvriVio.Tests
{
    public class RegistryTests
    {
        [Fact]
        public void UninstallerRemovesWhatTheSetupRegisters()
        {
            var installPath = Path.Combine(Path.GetTempPath(), "zijia");
            SetupRegister.RegisterSoftwareInstallerToSystem(installPath);
            SetupRegister.RegisterToBootup(Path.Combine(installPath, "EvriVio.Update.exe"));
            SetupRegister.RegisterProcessToClassRoot(Path.Combine(installPath, "EvriVio.FontWeb.exe"));
            // IsSoftwareInstalled returns the registered install path here, and null once the
            // entry has been removed.
            Assert.Equal(installPath, SetupRegister.IsSoftwareInstalled());

            UninstallRegister.RemoveSoftwareInstallerFromSystem();
            UninstallRegister.RemoveFromBootup();
            UninstallRegister.RemoveProcessFromClassRoot();

            Assert.Null(SetupRegister.IsSoftwareInstalled());
            // The boot entry is expected in the machine-wide Run key under the value name 字加.
            using (var run = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                Assert.Null(run.GetValue("字加"));
            // The class key that RegisterProcessToClassRoot creates is expected under the name
            // zijia.
            Assert.Null(Registry.ClassesRoot.OpenSubKey("zijia"));
        }

        [Fact]
        public void DotNetVersionFollowsTheReleaseValue()
        {
            const string ndp = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
            // 461808 is the Release value that the setup must report as 4.7.2.
            using (var key = Registry.LocalMachine.CreateSubKey(ndp))
                key.SetValue("Release", 461808);
            Assert.Equal("4.7.2", SetupRegister.Get45PlusFromRegistry());

            // With no Release value, the method returns a message containing "detected" instead of
            // a version.
            using (var key = Registry.LocalMachine.CreateSubKey(ndp))
                key.DeleteValue("Release");
            Assert.Contains("detected", SetupRegister.Get45PlusFromRegistry());
        }
    }
}
