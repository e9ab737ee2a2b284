// Part of the servers' stand-ins (registration, camera vision, phone, watchdog): reads the programs' options and stops them with the process that started them.
using System;
using System.Diagnostics;
using System.Threading;

namespace Servers
{
    static class ServerProcess
    {
        public static string Option(string[] args, string name, string fallback)
        {
            var i = Array.IndexOf(args, name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
        }

        // Cancels the source when the process with that id exits (or is gone already).
        public static void WatchParent(int pid, CancellationTokenSource stopping)
        {
            Process process;
            try
            {
                process = Process.GetProcessById(pid);
            }
            catch (ArgumentException)
            {
                stopping.Cancel();
                return;
            }
            process.EnableRaisingEvents = true;
            process.Exited += (s, e) => stopping.Cancel();
            if (process.HasExited)
            {
                stopping.Cancel();
            }
        }
    }
}
