using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using OBDALIO.Unity.SDK;
using OMS.Core;
using UnityEngine;
using UnityEngine.EventSystems;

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

    // Runs frames until done, at most for the given seconds of wall-clock time.
    public static void StepUntil(Func<bool> done, double seconds = 15)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!done() && DateTime.UtcNow < until)
        {
            Step();
            Thread.Sleep(2);
        }
        Xunit.Assert.True(done(), "timed out: " + string.Join(" | ", Errors));
    }

    // The registration server is sought on a discovery port of the test's own.
    public static void UseOwnDiscoveryPort()
    {
        OmsSettings.DiscoveryPort = StandInServer.FreeUdpPort();
    }

    public static void DoubleClick(ServiceIndicator indicator)
    {
        ExecuteEvents.Execute(indicator.gameObject, new PointerEventData(EventSystem.current) { clickCount = 2 }, ExecuteEvents.pointerClickHandler);
        Step();
    }

    // The emulator run from the services bar is stopped.
    public static void StopEmulator()
    {
        var bar = MainScene.ServicesBar;
        if (bar && ServiceManager.IsCvsConnected)
        {
            DoubleClick(bar.CvsIndicator);
            MainScene.MessageBoxView.OkButton.onClick.Invoke();
            StepUntil(() => !ServiceManager.IsCvsConnected);
        }
    }

    // The manager lets go of the registration server and stops the one it started, the frames run the work
    // its last change queued, and the world is reset, so that none is left for the next test's world.
    public static void StopServices()
    {
        if (MainScene.ServiceManager)
        {
            MainScene.ServiceManager.Disconnect();
            MainScene.ServiceManager.RunOMS = false;
            StepUntil(() => !ServiceManager.IsConnected);
            Thread.Sleep(50);
            Step(2);
        }
        Reset();
    }
}
