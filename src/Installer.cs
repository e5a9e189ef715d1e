/*
 * Runs during setup of the service whose name is held below. On install it reads the existing
 * service's executable path from the registry and stops the running service if setup targets that
 * same folder. On uninstall it runs the uninstall step of the installers in that executable before
 * the base uninstall. Errors in these steps are caught and ignored, so the base step still runs.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Collections;
using System.ServiceProcess;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;

namespace InstallManager
{
    //ProjectInstaller
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        //required designer variable.
        private System.ComponentModel.IContainer components = null;

        //Clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {        
        }

        /// <summary>
        /// Used both as the registry key name under Services and as the name passed to
        /// ServiceController.
        /// </summary>
        private String ServiceName = "MTCommonAgent";

        public Installer()
        { 
            //This call is required by the Designer
            InitializeComponent();
        }

        //overridden Methods
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            try
            {
                // A null key means no service by this name is registered, so there is nothing to
                // uninstall.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName);
                if (rk != null)
                {
                    // ImagePath may be stored in quotes; trimming them gives a plain path, e.g.
                    // "C:\App\agent.exe" in quotes becomes C:\App\agent.exe.
                    String RootPath = rk.GetValue("ImagePath").ToString().Trim('"');

                    System.Configuration.Install.TransactedInstaller legacyTransactedInstaller = new System.Configuration.Install.TransactedInstaller();
                    System.Configuration.Install.AssemblyInstaller legacyAssemblyInstaller = new System.Configuration.Install.AssemblyInstaller(RootPath, new string[] { });

                    legacyTransactedInstaller.Installers.Add(legacyAssemblyInstaller);
                    // Runs with no saved state, for the assembly found at the registered path.
                    legacyTransactedInstaller.Uninstall(null);
                }
            }
            catch (Exception)
            {
            }

            base.Uninstall(savedState);
        }

        public override void Install(IDictionary stateSaver)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName);
                if (rk != null)
                {
                    String RootPath = rk.GetValue("ImagePath").ToString().Trim('"');
                    // Both sides are trimmed and lowercased, so the folder comparison ignores
                    // case.
                    string NewRootPath = Context.Parameters["targetdir"].Trim().ToLower();

                    // Example: targetdir c:\app\ trims to c:\app, and C:\App\agent.exe gives the
                    // directory C:\App, which lowercases to c:\app, so they match.
                    if (NewRootPath.TrimEnd('\\') == Path.GetDirectoryName(RootPath).Trim().ToLower())
                    {
                        using (ServiceController ServiceBeingUninstalled = new ServiceController(ServiceName))
                        {
                            //stop service before installing
                            ServiceBeingUninstalled.Stop();
                            // No timeout is given, so this waits until the service reports
                            // Stopped.
                            ServiceBeingUninstalled.WaitForStatus(ServiceControllerStatus.Stopped);
                            ServiceBeingUninstalled.Close();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            //call the base Install() to start the installation
            base.Install(stateSaver);
        }
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }
    }
}
