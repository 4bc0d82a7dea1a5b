/*
 * Unpacks the packages that the setup carries into fresh temporary folders through ValnoNix, then
 * checks the files that come out. Parallel test execution is switched off for the whole test
 * assembly, so these tests run one at a time.
 */
using EvriVio.Setup.Utils;
using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvriVio.Tests
{
    public class PackageTests
    {
        private static string NewFolder()
        {
            // A random name under the temp path gives each test its own empty folder.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        [Fact]
        public void ClassicPackageInTheSetupExtractsWithTheUninstaller()
        {
            var dir = NewFolder();
            // The classic zip is read from the setup assembly's WPF resource set (g.resources)
            // under its lower-case key.
            using (var resources = new ResourceSet(typeof(ValnoNix).Assembly.GetManifestResourceStream("EvriVio.Setup.g.resources")))
                ValnoNix.UnZipFile((Stream)resources.GetObject("evrivio.zip"), dir);

            Assert.True(File.Exists(Path.Combine(dir, "EvriVio.Update.exe")));
            Assert.True(File.Exists(Path.Combine(dir, "EvriVio.FontWeb.exe")));
            var uninstaller = typeof(EvriVio.Uninstall.Utils.Register).Assembly.Location;
            // The packed Uninstall.exe must match the built uninstaller assembly byte for byte.
            Assert.Equal(File.ReadAllBytes(uninstaller), File.ReadAllBytes(Path.Combine(dir, "Uninstall.exe")));
        }

        [Fact]
        public void SevenZipPackageExtractsOverAnEarlierInstall()
        {
            var dir = NewFolder();
            // The second extraction into the same folder must overwrite the files from the first
            // without failing.
            for (int i = 0; i < 2; i++)
                using (var stream = File.OpenRead("small.7z"))
                    ValnoNix.ExtractFileWith7z(stream, dir);

            Assert.Equal("update", File.ReadAllText(Path.Combine(dir, "resources", "static", "update", "Uninstall.exe")));
            Assert.Equal("app", File.ReadAllText(Path.Combine(dir, "字加.exe")));
        }
    }
}
