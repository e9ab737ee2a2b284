using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using NumSharp;
using OBDALIO.MocapUI.Views;
using OMS.Core;
using SFB;
using UnityEngine;
using Xunit;
using static Takes;
using static World;

// A take opened from a file is exported from its row in the recording panel; the take is
// first solved (replayed through the characters) and post-processed into a scene, then written by the
// exporter the chosen file's extension picks. The File menu's Export does the same for the take being played.
public class ExportTests : IDisposable
{
    public ExportTests()
    {
        World.UseOwnDiscoveryPort();
    }

    public void Dispose() => World.Reset();

    // Exports a one-second take of a walker to a file named take.<extension>, from its row or from the File
    // menu; returns its path.
    static string Export(string extension, string waitFor = null, bool torch = false, bool fromFileMenu = false)
    {
        World.Reset();
        MainScene.Build(new[] { Write(Walk(31, torch: torch)) });
        StepUntil(() => MainScene.Player._isPlaying);
        var path = Path.Combine(Directory.CreateTempSubdirectory("export").FullName, "take." + extension);
        var take = MainScene.Recorder.Animations.Single();
        StandaloneFileBrowser.NextAnswer = new[] { path };
        (fromFileMenu ? MainScene.FileMenuController.ExportButton : MainScene.Recording.AnimationPanel.GetComponentsInChildren<AnimationView>().Single(v => v.Animation == take).ExportButton).onClick.Invoke();
        var file = Path.Combine(Path.GetDirectoryName(path), waitFor ?? Path.GetFileName(path));
        StepUntil(() => File.Exists(file) && !MainScene.ProgressDialog.IsVisible, 30);
        World.Step(2);
        Assert.Single(take.AnimationCurvesByPersonId);
        // The exported file's folder is then opened in the system's file browser, which this host lacks.
        lock (World.Errors) Assert.True(World.Errors.All(e => e.StartsWith("FileBrowserUtility: Cannot open folder " + Path.GetDirectoryName(path))), string.Join("\n", World.Errors));
        return path;
    }

    static string[] Lines(string path) => File.ReadAllLines(path);

    // ---- the Assimp formats ----

    [Fact]
    public void AnAssimpFormatWritesTheSceneOfTheSolvedTake()
    {
        var text = File.ReadAllText(Export("scenetxt"));
        Assert.Contains("Hips", text);
        Assert.Contains("take.obdalio", text);
    }

    [Fact]
    public void TheScenesKeysAreInTicksAsItsDurationIs()
    {
        // The take lasts a second; its duration and its last key, in ticks, both come to a second.
        var animation = new Assimp.AssimpContext().ImportFile(Export("scenetxt")).Animations.Single();
        Assert.Equal(1, animation.DurationInTicks / animation.TicksPerSecond, 2);
        Assert.Equal(1, animation.NodeAnimationChannels.SelectMany(c => c.PositionKeys).Max(k => k.Time) / animation.TicksPerSecond, 2);
    }

    // ---- FBX export ----

    [Fact]
    public void FbxHoldsTheCharactersNodesAndTheirAnimationCurves()
    {
        var text = File.ReadAllText(Export("fbx"));
        Assert.Contains("Hips", text);
        Assert.Contains("AnimationCurve", text);
    }

    [Fact]
    public void FbxCurvesFollowTheWalkOfTheTake()
    {
        // The walker goes 1 m along x; the hips' translation curve, in cm, carries the walk as the CSV export does.
        var text = File.ReadAllText(Export("fbx"));
        string Find(string pattern) => Regex.Match(text, pattern).Groups[1].Value;
        var hips = Find(@"Model: (\d+), ""Model::Hips""");
        var translation = Find($@"C: ""OP"",(\d+),{hips}, ""Lcl Translation""");
        var curve = Find($@"C: ""OP"",(\d+),{translation}, ""d\|X""");
        var x = Find($@"AnimationCurve: {curve},(?s:.*?)KeyValueFloat: \*\d+ {{\s*a: (\S+)").Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        Assert.InRange(Math.Abs(x[^1] - x[0]), 90, 100);
    }

    // ---- an exported FBX comes back through the model store ----

    [Fact]
    public void TheModelStoreKeepsAnFbxAndImportsItAsObjects()
    {
        var fbx = Export("fbx");
        var stored = PersistentModelStore.SaveFbx(fbx);
        Assert.Equal(Path.Combine(Application.persistentDataPath, "FBX", "take.fbx"), stored);
        File.WriteAllText(Path.Combine(PersistentModelStore.GetStoragePath(), "broken.fbx"), "not an fbx");

        var models = PersistentModelStore.LoadAllFbxModels();

        // The broken file is reported and skipped; the take comes back with the character's bones.
        var model = Assert.Single(models);
        Assert.Equal("take", model.name);
        Assert.Contains(model.GetComponentsInChildren<Transform>(), t => t.name.Contains("Hips"));
        Assert.Contains("FBX Import failed!", World.Errors);
        Assert.Null(PersistentModelStore.SaveFbx("/no/such/model.fbx"));
        File.Delete(stored);
        File.Delete(Path.Combine(PersistentModelStore.GetStoragePath(), "broken.fbx"));
    }

    // ---- CSV export ----

    [Fact]
    public void CsvWritesEachPersonsJointPositionsAndBiomechanicalAngles()
    {
        var path = Export("csv", "take_1_bio.csv", torch: true);
        var torch = Lines(Path.ChangeExtension(path, null) + "_T1.csv");
        Assert.Equal("ServerTime,Time,Pos X,Pos Y,Pos Z,Euler X,Euler Y,Euler Z,Pivot Pos X,Pivot Pos Y,Pivot Pos Z,Pivot Euler X,Pivot Euler Y,Pivot Euler Z", torch[0]);
        Assert.All(torch.Skip(1), l => Assert.Equal(14, l.Split(',').Length));
        Assert.Equal(1f, float.Parse(torch[1].Split(',')[3]), 3);
        var positions = Lines(Path.ChangeExtension(path, null) + "_1_positions.csv");
        Assert.StartsWith("ServerTime,Time,Hips Pos X,Hips Pos Y,Hips Pos Z,LeftHip Pos X", positions[0]);
        // One row per frame at 120 fps over the take's second.
        Assert.InRange(positions.Length - 1, 118, 122);
        var hipsX = positions.Skip(1).Select(l => float.Parse(l.Split(',')[2])).ToArray();
        Assert.InRange(hipsX.Last() - hipsX.First(), 0.8f, 1.01f);
        var bio = Lines(Path.ChangeExtension(path, null) + "_1_bio.csv");
        Assert.StartsWith("ServerTime,Time,", bio[0]);
        Assert.True(bio[0].Split(',').Length > 10, bio[0]);
    }

    // ---- C3D export ----

    [Fact]
    public void C3dWritesTheJointsAsMarkerTracks()
    {
        var bytes = File.ReadAllBytes(Export("c3d"));
        // The header block: the parameter block's number, the C3D key, then the point count.
        Assert.Equal(0x50, bytes[1]);
        Assert.True(BitConverter.ToInt16(bytes, 2) > 10);
    }

    // ---- NPZ export ----

    [Fact]
    public void NpzHoldsTheMarkerTracksAsArrays()
    {
        var npz = np.load_npz(File.ReadAllBytes(Export("npz")), false, 100000);
        var labels = npz["labels"];
        var positions = npz["positions"];
        Assert.Equal(labels.size, positions.shape[1]);
        Assert.Equal(3, positions.shape[2]);
        Assert.InRange(positions.shape[0], 118, 122);
        Assert.Equal(120f, npz["frame_rate"].GetSingle(0));
    }

    [Fact]
    public void SmplxWritesTheBodyParametersOfEachPerson()
    {
        var path = Export("SMPLX", "take_1.npz");
        var npz = np.load_npz(File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(path), "take_1.npz")), false, 100000);
        Assert.Equal(63, npz["pose_body"].shape[1]);
        Assert.Equal(npz["trans"].shape[0], npz["root_orient"].shape[0]);
        // The hips go 1 m along the engine's x, which is -x in SMPL-X's right-handed frame.
        var trans = npz["trans"];
        Assert.InRange(trans.GetSingle(0, 0) - trans.GetSingle(trans.shape[0] - 1, 0), 0.8f, 1.01f);
    }

    // ---- File > Export exports the take being played ----

    [Fact]
    public void TheFileMenusExportWritesTheTakeBeingPlayed()
    {
        var text = File.ReadAllText(Export("scenetxt", fromFileMenu: true));
        Assert.Contains("Hips", text);
        Assert.Contains("take.obdalio", text);
    }
}
