using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using OBDALIO.MocapUI.Views;
using OBDALIO.Unity.SDK.Recorder;
using OMS.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Takes;
using AnimationCurve = OBDALIO.Unity.SDK.Recorder.AnimationCurve;
using static World;

// Recording takes and the rotation-curve graph in the main scene, and the rules of the takes'
// curves that playback, the graph and the exports rest on.
public class RecordingTests : IDisposable
{
    public RecordingTests()
    {
        World.UseOwnDiscoveryPort();
    }

    public void Dispose() => World.Reset();

    // Opens a one-second take, then records it again with Ctrl+click on Record; the recording stops by
    // itself at the end of the playback and is post-processed.
    static Animation RecordPlayback()
    {
        World.Reset();
        MainScene.Build(new[] { Write(Walk(31)) });
        StepUntil(() => MainScene.Player._isPlaying);
        MediaHost.SetKey(KeyCode.LeftControl, true);
        MainScene.Recording.ToggleRecordingButton.onClick.Invoke();
        MediaHost.SetKey(KeyCode.LeftControl, false);
        Assert.True(MainScene.Recorder.IsRecording);
        var take = MainScene.Recorder.CurrentAnimation;
        StepUntil(() => !MainScene.Recorder.IsRecording && take.MetaData.ContainsKey("AssimpExporter") && !MainScene.ProgressDialog.IsVisible);
        World.Step(2);
        return take;
    }

    // ---- record takes ----

    [Fact]
    public void RecordingAPlaybackKeepsItsFramesAndTheCharactersCurves()
    {
        var take = RecordPlayback();

        Assert.StartsWith("take.obdalio_", take.Name);
        Assert.InRange(take.Frames.Count, 25, 31);
        var hips = take.AnimationCurvesByPersonId["1"][(int)HumanBodyBones.Hips];
        Assert.Same(take.AnimationCurves[MainScene.Skeletons.Persons.Single().Character.Animator.GetBoneTransform(HumanBodyBones.Hips)], hips);
        // The walker goes 1 m along x in the take's one second.
        Assert.InRange(hips.Positions.Last().Value.x - hips.Positions.First().Value.x, 0.8f, 1.01f);
        Assert.InRange(take.Duration, 0.8, 1.01);
        Assert.Equal(2, MainScene.Recording.AnimationPanel.GetComponentsInChildren<AnimationView>().Length);
        Assert.True(MainScene.Recording.ToggleRecordingButton.interactable);
        NoErrors();
    }

    [Fact]
    public void LiveSkeletonsAreKeptAsFramesOfTheirCaptureTimeAndPosedIntoCurves()
    {
        World.Reset();
        MainScene.Build(new string[0]);
        World.Step(2);
        // Without a server or a playback the recording panel would stop the take at once.
        MainScene.Recording.enabled = false;
        var recorder = MainScene.Recorder;
        recorder.StartRecording("live");
        recorder.StartRecording("again");
        Assert.Contains(World.Errors, e => e.Contains("Cannot start recording again"));

        foreach (var time in new[] { 5.0, 5.5 })
        {
            MainScene.Skeletons.OnSkeleton(new OBDALIO.Unity.SDK.Skeleton(Reply("1", time, Vector3.zero)));
            MainScene.Skeletons.OnSkeleton(new OBDALIO.Unity.SDK.Skeleton(Reply("2", time, new Vector3(2, 0, 0))));
            World.Step();
        }
        recorder.StopRecording();

        var take = recorder.CurrentAnimation;
        Assert.Equal(new[] { 2, 2 }, take.Frames.Select(f => f.SkeletonFrame.Count));
        Assert.Equal(new[] { 0, 0.5 }, take.PlaybackKeyeframes.Select(k => k.Time));
        Assert.Equal(5.0, take.ServerStartTimestamp);
        var hips = take.AnimationCurvesByPersonId["2"][(int)HumanBodyBones.Hips];
        Assert.Equal(new[] { 0, 0.5 }, hips.Positions.Select(k => k.Time));
        Assert.Equal(2f, hips.Positions[0].Value.x, 3);

        // Deleting the take being recorded stops the recording first.
        recorder.StartRecording("deleted");
        recorder.Delete(recorder.CurrentAnimation);
        Assert.False(recorder.IsRecording);
        Assert.Equal(new[] { "live" }, recorder.Animations.Select(a => a.Name));
    }

    // ---- rotation-curve graph ----

    [Fact]
    public void TheGraphPlotsTheEulerAnglesOfTheChosenCurve()
    {
        var take = RecordPlayback();
        MainScene.GraphPanel.gameObject.SetActive(true);
        World.Step();
        var graph = MainScene.Graphs;
        graph.AnimationDropdown.value = graph.AnimationDropdown.options.FindIndex(o => o.text == take.Name);
        var curve = take.AnimationCurves.Values.First(c => c.ShortPath.EndsWith("/Hips/Spine"));
        graph.CurveDropdown.value = graph.CurveDropdown.options.FindIndex(o => o.text == curve.ShortPath);
        World.Step();

        var graphs = graph.CurrentTimeLine.parent.GetComponentsInChildren<Graph>();
        Assert.Equal(3, graphs.Length);
        var mesh = graphs[0].GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(curve.LocalRotations.Count, mesh.vertexCount);
        Assert.Equal(curve.LocalRotations.Last().Time, mesh.vertices.Last().x, 4);
        NoErrors();
    }

    // ---- rules of the curves ----

    static AnimationCurve Curve(params (float time, Vector3 position, float yaw)[] keys)
    {
        var curve = new AnimationCurve("c", "root/c");
        foreach (var (time, position, yaw) in keys)
        {
            curve.Positions.Add(new Vector3Keyframe(time, position));
            curve.LocalPositions.Add(new Vector3Keyframe(time, position));
            curve.LocalRotations.Add(new QuaternionKeyframe(time, Quaternion.Euler(0, yaw, 0)));
        }
        return curve;
    }

    [Fact]
    public void InterpolationSamplesEveryCurveOfATakeOverTheSameFrames()
    {
        var take = new Animation("t");
        take.AnimationCurves.Add(new GameObject("a").transform, Curve((0.25f, Vector3.zero, 0), (0.75f, Vector3.one, 90)));
        take.AnimationCurves.Add(new GameObject("b").transform, Curve((0, Vector3.zero, 0), (1, Vector3.one, 0)));

        var sampled = take.Interpolate(4);

        var a = sampled.AnimationCurves.Values.First();
        Assert.All(sampled.AnimationCurves.Values, c => Assert.Equal(5, c.Positions.Count));
        // Before its first key a curve holds the first value, after its last the last one.
        Assert.Equal(new[] { 0f, 0f, 0.5f, 1f, 1f }, a.Positions.Select(k => k.Value.x));
        Assert.Equal(new[] { 0, 0.25, 0.5, 0.75, 1.0 }, a.Positions.Select(k => k.Time));
        Assert.Equal(45f, a.LocalRotations[2].Value.eulerAngles.y, 3);
        Assert.Throws<ArgumentOutOfRangeException>(() => take.Interpolate(0));
    }

    [Fact]
    public void ReductionDropsOnlyTheKeysItsNeighboursGiveBack()
    {
        // A straight run to x = 1 at t = 1, then back: only the ends and the corner stay.
        var keys = Enumerable.Range(0, 21).Select(i => (i / 10f, new Vector3(i <= 10 ? i / 10f : 2 - i / 10f, 0, 0), 0f)).ToArray();
        var reduced = Curve(keys).Reduce();
        Assert.Equal(new[] { 0.0, 1.0, 2.0 }, reduced.Positions.Select(k => Math.Round(k.Time, 3)));

        // A key is kept at least every MaxReducedSpan keys, so a long constant run still has keys.
        var constant = Curve(Enumerable.Range(0, 100).Select(i => (i / 100f, Vector3.zero, 0f)).ToArray()).Reduce();
        Assert.InRange(constant.Positions.Count, 100 / AnimationCurve.MaxReducedSpan + 2, 10);
    }

    [Fact]
    public void FilteredEulerAnglesHaveNoJumpsOfATurn()
    {
        var rotations = new[] { 350f, 10f, 30f, -170f }.Select((yaw, i) => new QuaternionKeyframe(i, Quaternion.Euler(0, yaw, 0))).ToList();
        Assert.Equal(new[] { 350f, 10f, 30f, 190f }, AnimationCurve.GetEulerRotations(rotations).Select(k => (float)Math.Round(k.Value.y)));
        Assert.Equal(new[] { 350f, 370f, 390f, 550f }, AnimationCurve.GetEulerFilteredRotations(rotations).Select(k => (float)Math.Round(k.Value.y)));
    }
}
