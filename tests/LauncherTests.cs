/*
 * Checks that the launcher starts the application with the argument it gets. A shell script is
 * written under the application's file name in a temporary working folder, and it records the
 * arguments it is started with. The launcher's run is judged by what that script wrote, or by the
 * script never having run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

public class LauncherTests
{
    // The application's file name as the launcher writes it.
    static string AppFileName()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Program.sln"))) dir = Path.GetDirectoryName(dir);
        string source = File.ReadAllText(Path.Combine(dir, "001_part", "src", "Program.cs"));
        // Takes the quoted string assigned to exePath in the launcher's source, so the script gets
        // the same name the launcher starts.
        return Regex.Match(source, "exePath = \"([^\"]+)\"").Groups[1].Value;
    }

    static string RunLauncher(string argument)
    {
        string work = Directory.CreateTempSubdirectory().FullName;
        string marker = Path.Combine(work, "started.txt");
        string app = Path.Combine(work, AppFileName());
        // printf '%s' joins all arguments with nothing between them, so "/tmp/take one.rec" comes
        // back with its space only if it reached the script as one argument.
        File.WriteAllText(app, "#!/bin/sh\nprintf '%s' \"$@\" > \"" + marker + "\"\n");
        File.SetUnixFileMode(app, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = work };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "001_part.dll"));
        if (argument != null) info.ArgumentList.Add(argument);
        using (var launcher = Process.Start(info)) launcher.WaitForExit(30000);
        // Polls up to 20 times at 100 ms, 2 s in all, for the script's file after the launcher
        // exits; null means the file never appeared.
        for (int i = 0; i < 20 && !File.Exists(marker); i++) Thread.Sleep(100);
        return File.Exists(marker) ? File.ReadAllText(marker) : null;
    }

    [Fact]
    public void StartsTheApplicationWithTheMessage()
    {
        Assert.Equal("/tmp/take one.rec", RunLauncher("/tmp/take one.rec"));
    }

    [Fact]
    public void EmptyOrMissingArgumentStartsNothing()
    {
        // An empty string is still passed as an argument, while null adds none; in both cases the
        // file must stay unwritten.
        Assert.Null(RunLauncher(""));
        Assert.Null(RunLauncher(null));
    }
}
