// Stand-in for the Squirrel (squirrel.windows) library (not served by any package registry here): the
// installer hooks. Squirrel's installer starts the program with "--squirrel-install <version>",
// "--squirrel-updated <version>", "--squirrel-uninstall <version>" or "--squirrel-firstrun"; this calls
// the matching callback and nothing else (it does not exit the process). Without such an argument it
// does nothing.
using System;
using System.Linq;

namespace Squirrel
{
    public static class SquirrelAwareApp
    {
        public static void HandleEvents(Action<Version> onInitialInstall = null, Action<Version> onAppUpdate = null,
            Action<Version> onAppUninstall = null, Action onFirstRun = null)
        {
            var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            if (args.Length == 0) return;
            if (args[0] == "--squirrel-firstrun")
            {
                onFirstRun?.Invoke();
                return;
            }
            if (args.Length < 2 || !Version.TryParse(args[1], out var version)) return;
            switch (args[0])
            {
                case "--squirrel-install": onInitialInstall?.Invoke(version); break;
                case "--squirrel-updated": onAppUpdate?.Invoke(version); break;
                case "--squirrel-uninstall": onAppUninstall?.Invoke(version); break;
            }
        }
    }
}
