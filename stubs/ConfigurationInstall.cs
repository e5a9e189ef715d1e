// Stand-in for System.Configuration.Install, built into InstallManager.dll off Windows: Mono's
// copy has empty bodies and no NuGet package serves it. Only the members that are called.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;

namespace System.Configuration.Install
{
    public class InstallContext
    {
        // Keys are case-insensitive.
        public StringDictionary Parameters { get; } = new StringDictionary();

        /// <summary>
        /// The log path is ignored, and arguments without a leading '/' or an '=' are dropped. The
        /// .NET InstallContext also writes a log, and it accepts '-' and bare switches.
        /// </summary>
        public InstallContext(string logFilePath, string[] commandLine)
        {
            foreach (string argument in commandLine)
            {
                int equals = argument.IndexOf('=');
                if (argument.StartsWith("/") && equals > 0)
                {
                    Parameters[argument.Substring(1, equals - 1)] = argument.Substring(equals + 1);
                }
            }
        }
    }

    public class Installer : Component
    {
        public InstallContext Context { get; set; }

        public List<Installer> Installers { get; } = new List<Installer>();

        public virtual void Install(IDictionary stateSaver)
        {
            Installers.ForEach(installer => installer.Install(stateSaver));
        }

        public virtual void Commit(IDictionary savedState)
        {
            Installers.ForEach(installer => installer.Commit(savedState));
        }

        public virtual void Rollback(IDictionary savedState)
        {
            Installers.ForEach(installer => installer.Rollback(savedState));
        }

        // Children are removed in reverse order.
        public virtual void Uninstall(IDictionary savedState)
        {
            for (int i = Installers.Count - 1; i >= 0; i--)
            {
                Installers[i].Uninstall(savedState);
            }
        }
    }

    /// <summary>
    /// It adds nothing to Installer here, so a failed Install is not rolled back, unlike the .NET
    /// TransactedInstaller, which calls Rollback when Install throws.
    /// </summary>
    public class TransactedInstaller : Installer
    {
    }

    // Makes a child of each public [RunInstaller(true)] type in the assembly at fileName.
    public class AssemblyInstaller : Installer
    {
        public AssemblyInstaller(string fileName, string[] commandLine)
        {
            InstallContext context = new InstallContext(null, commandLine);
            foreach (Type type in Assembly.LoadFrom(fileName).GetExportedTypes())
            {
                if (type.GetCustomAttribute<RunInstallerAttribute>()?.RunInstaller == true)
                {
                    Installer installer = (Installer)Activator.CreateInstance(type);
                    installer.Context = context;
                    Installers.Add(installer);
                }
            }
        }
    }
}
