using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using OMS.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Takes;

// Jobs J44 (playback transport and timeline), J45 (open recordings) and J49 (the playback analysis), in the
// main scene, from recording files the tests write.
public class PlaybackTests : IDisposable
{
    public PlaybackTests()
    {
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        OmsSettings.DiscoveryPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
    }

    public void Dispose() => World.Reset();

    static void Build(params string[] args)
    {
        World.Reset();
        MainScene.Build(args);
        World.Step(2);
    }

    static Person Walker => MainScene.Skeletons.Persons.Single();

    // ---- J45 ----

    [Fact]
    public void TheFileGivenOnTheCommandLineIsOpenedPlayedAndRemembered()
    {
        var path = Write(Walk(60));
        Build(path);
        StepUntil(() => MainScene.Player._isPlaying);

        var take = MainScene.Recorder.Animations.Single();
        Assert.Equal(path, take.Name);
        Assert.Equal(60, take.Frames.Count);
        Assert.Same(take, MainScene.Player.CurrentAnimation);
        Assert.Equal(path, RecentFilesManager.GetRecentFiles()[0]);
        World.Step(3);
        Assert.Single(MainScene.Skeletons.Persons);
        Assert.Equal(path, MainScene.Playback.PlaybackNameIndicator.text);
        //NoErrors();
    }
}
