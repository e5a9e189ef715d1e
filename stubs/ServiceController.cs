// Stand-in for the Windows service control manager, which these machines lack: a service's
// state is the int value Status under HKLM\SYSTEM\CurrentControlSet\Services\<name>.
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController : IDisposable
    {
        private String Key;

        public ServiceController(string name)
        {
            Key = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + name;
        }

        public void Stop()
        {
            Registry.SetValue(Key, "Status", (int)ServiceControllerStatus.Stopped);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while ((int)Registry.GetValue(Key, "Status", 0) != (int)desiredStatus)
            {
                Thread.Sleep(100);
            }
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }
}
