using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using OMS.Core;
using Xunit;

// Test helper: a stand-in server program (PhoneServer, WatchdogServer) started from the tests' folder on
// 127.0.0.1, registering at the registration server of the test's discovery port, and killed on Dispose.
public sealed class StandInServer : IDisposable
{
    readonly Process _process;
    readonly StringBuilder _output = new StringBuilder();
    bool _disposed;

    public StandInServer(string program, params string[] args)
    {
        var info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? program + ".exe" : program))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var arg in args)
        {
            info.ArgumentList.Add(arg);
        }
        info.ArgumentList.Add("--discovery-port");
        info.ArgumentList.Add(OmsSettings.DiscoveryPort.ToString());
        info.ArgumentList.Add("--parent");
        info.ArgumentList.Add(Environment.ProcessId.ToString());
        _process = new Process { StartInfo = info };
        _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.Start();
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    public string Output
    {
        get { lock (_output) return _output.ToString(); }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        if (!_process.HasExited)
        {
            _process.Kill(true);
        }
        _process.WaitForExit(5000);
        _process.Dispose();
    }

    // A free port below the systems' ephemeral ranges (32768 and up on Linux, 49152 on Windows): a port the system
    // picked could go to the next socket bound to port 0 (a discovery client's) before the test's server binds it.
    public static int FreeUdpPort()
    {
        while (true)
        {
            var port = Random.Shared.Next(20000, 32768);
            try
            {
                using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
                return port;
            }
            catch (SocketException)
            {
            }
        }
    }

}
