// Example host doing installutil's part: InstallUtil [/u] [/name=value ...] ASSEMBLY
using System.Collections;
using System.Configuration.Install;
using System.Linq;

static class InstallUtil
{
    static void Main(string[] args)
    {
        // Every argument but the last is an option and the last is the assembly path, so ["/u",
        // "a.dll"] gives options ["/u"].
        string[] options = args.Take(args.Length - 1).ToArray();
        AssemblyInstaller installer = new AssemblyInstaller(args.Last(), options);
        // Only an exact "/u" uninstalls, and it passes no saved state.
        if (options.Contains("/u"))
        {
            installer.Uninstall(null);
            return;
        }
        // Install and Commit share one dictionary, so Commit sees what Install recorded.
        Hashtable state = new Hashtable();
        installer.Install(state);
        installer.Commit(state);
    }
}
