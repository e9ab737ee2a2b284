using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// Test helper: a fresh engine world for each test, frames stepped as the program's loop steps them,
// and the errors logged meanwhile.
public static class World
{
    public static readonly List<string> Errors = new List<string>();

    static World()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Directory.CreateTempSubdirectory("world").FullName);
        Application.logMessageReceivedThreaded += (message, stack, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
            {
                lock (Errors) Errors.Add(message);
            }
        };
    }

    public static void Reset()
    {
        PlayerLoopHost.ResetWorld();
        lock (Errors) Errors.Clear();
    }

    public static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++) PlayerLoopHost.Step();
    }
}
