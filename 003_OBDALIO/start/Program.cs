using UnityEngine;

// The program's start: builds the main scene and runs the frames until the application quits.
public static class Program
{
    static int Main(string[] args)
    {
        PlayerLoopHost.InstallSynchronizationContext();
        Debug.Log("Started with arguments: " + string.Join(" ", args));
        MainScene.Build(args);
        PlayerLoopHost.Run();
        return PlayerLoopHost.ExitCode;
    }
}
