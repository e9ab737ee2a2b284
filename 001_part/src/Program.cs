/*
 * Sends the first command-line argument to a running Mocap Studio process with a main window as a
 * WM_COPYDATA message of UTF-8 bytes, or starts Mocap Studio.exe with it if none is found.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

class Program
{
    private const int WM_COPYDATA = 0x4A;

    /// <summary>
    /// Sequential layout matches the native struct, so SendMessage reads dwData, cbData and lpData
    /// by position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    private struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    [DllImport("User32.dll", SetLastError = true)]
    private static extern bool SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

    static void Main(string[] args)
    {
        // A missing or empty argument ends the program without sending or starting anything.
        if (args.Length == 0 || string.IsNullOrEmpty(args[0])) return;
        string message = args[0];

        if (string.IsNullOrEmpty(message)) return;

        // Find the main process
        var proc = Process.GetProcessesByName("Mocap Studio")
                          .Where(p => p.MainWindowHandle != IntPtr.Zero)
                          .FirstOrDefault();

        if (proc != null)
        {
            SendViaCopyData(proc.MainWindowHandle, message);
        }
        else
        {
            // App not open, start it with the arg instead
            string exePath = "Mocap Studio.exe";
            
            // ArgumentList passes the message as a single argument even if it contains spaces.
            Process.Start(new ProcessStartInfo
            {
                FileName = exePath,
                ArgumentList = { message },
                UseShellExecute = false
            });
        }
    }

    static bool SendViaCopyData(IntPtr hWnd, string message)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(message);
        // The buffer holds only the UTF-8 bytes with no trailing zero, so the receiver must use
        // cbData as the length.
        IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
        Marshal.Copy(bytes, 0, ptr, bytes.Length);

        COPYDATASTRUCT cds = new COPYDATASTRUCT
        {
            dwData = IntPtr.Zero,
            cbData = bytes.Length,
            lpData = ptr
        };

        bool result = SendMessage(hWnd, WM_COPYDATA, IntPtr.Zero, ref cds);
        // SendMessage returns only after the receiver has handled the message, so the buffer is no
        // longer needed.
        Marshal.FreeHGlobal(ptr);
        return result;
    }
}
