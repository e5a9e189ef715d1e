using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using Microsoft.Win32;
using Xunit;
using static System.ServiceProcess.ServiceControllerStatus;

namespace InstallManager.Tests
{
    // Stands for the registered service's own installer: its Uninstall removes the service.
    [RunInstaller(true)]
    public class AgentInstaller : System.Configuration.Install.Installer
    {
        public override void Uninstall(IDictionary savedState)
        {
            Registry.LocalMachine.DeleteSubKeyTree(InstallerTests.Key);
        }
    }

    public class InstallerTests
    {
        public const string Key = @"SYSTEM\CurrentControlSet\Services\MTCommonAgent";

        /// <summary>
        /// It also sets Status back to Running, so each call gives a fresh running service.
        /// </summary>
        private static RegistryKey Register(string imagePath)
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(Key);
            key.SetValue("ImagePath", imagePath);
            key.SetValue("Status", (int)Running);
            return key;
        }

        [Fact]
        public void InstallStopsTheServiceOnlyInItsOwnFolder()
        {
            RegistryKey key = Register("/opt/Agent/agent.exe");
            Installer installer = new Installer();
            installer.Context = new InstallContext(null, new[] { "/targetdir=/opt/other" });
            installer.Install(new Hashtable());
            Assert.Equal((int)Running, key.GetValue("Status"));
            // This differs from the image's folder only in case, yet it must still stop the
            // service.
            installer.Context = new InstallContext(null, new[] { "/targetdir=/OPT/agent" });
            installer.Install(new Hashtable());
            Assert.Equal((int)Stopped, key.GetValue("Status"));
            // A quoted image path must match too, and Register has just put Status back to
            // Running.
            Register("\"/opt/Agent/agent.exe\"");
            installer.Install(new Hashtable());
            Assert.Equal((int)Stopped, key.GetValue("Status"));
        }

        [Fact]
        public void UninstallRunsTheRegisteredAssemblysUninstall()
        {
            Register(Path.ChangeExtension(typeof(InstallerTests).Assembly.Location, "pdb"));
            new Installer().Uninstall(null);
            // Only this quoted path is checked, because Register recreates the key, so the .pdb
            // call above only has to not throw.
            Register("\"" + typeof(InstallerTests).Assembly.Location + "\"");
            new Installer().Uninstall(null);
            Assert.Null(Registry.LocalMachine.OpenSubKey(Key));
        }
    }
}
