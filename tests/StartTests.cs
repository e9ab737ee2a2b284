/*
 * Checks program start-up two ways. The first test builds the main scene in this process with one
 * argument, steps it, and checks how cameras, viewport, layout, property grid and tools are wired.
 * The second runs the launcher as a separate `dotnet` process with a unique take path. It then
 * polls the `Player.log` in a temporary persistent-data folder until the start line naming that
 * path appears. Whether it passes or fails, it kills every process whose command line still holds
 * that path, using `ReadShared` and `ProcessesWithArgument`.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using OBDALIO.PropertyGrid;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class StartTests
{
    [Fact]
    public void TheMainSceneStartsEachJoinedPart()
    {
        World.Reset();
        // The single argument must come back unchanged through `Arguments`; the 30 steps let
        // start-up run before any check reads the scene.
        MainScene.Build(new[] { "/tmp/take.rec" });
        World.Step(30);

        Assert.Empty(World.Errors);
        Assert.Equal(new[] { "/tmp/take.rec" }, MainScene.Arguments);

        // The viewport camera renders into a texture of the viewport's size, and the overlay camera into the same.
        var camera = MainScene.MainCamera;
        Assert.Same(camera, MainScene.ViewportCamera.Camera);
        Assert.Same(camera.targetTexture, MainScene.Viewport.texture);
        // The rect width is a float and the texture width an int, so the width is rounded first: a
        // viewport 1279.6 wide must give a texture 1280 wide.
        Assert.Equal(Mathf.RoundToInt(MainScene.Viewport.rectTransform.rect.width), camera.targetTexture.width);
        Assert.Same(camera.targetTexture, camera.transform.Find("Overlay Camera").GetComponent<Camera>().targetTexture);

        // The first layout and the first tab are shown; the overlay hidden by the graph layout is back.
        Assert.True(MainScene.Viewport.gameObject.activeInHierarchy);
        // Only the first layout and tab are up, so the graph and presets panels are inactive
        // themselves, not just hidden by a parent.
        Assert.False(MainScene.GraphPanel.gameObject.activeSelf);
        Assert.True(MainScene.PropertyGrid.gameObject.activeInHierarchy);
        Assert.False(MainScene.PresetsPanel.gameObject.activeSelf);
        var fps = Object.FindObjectOfType<OBDALIO.MocapUI.Views.FrameRateView>();
        Assert.StartsWith("fps: ", fps.FrameRateLabel.text);

        // The property grid shows the viewport camera and the floor grid first, through its category and row prefabs.
        var categories = MainScene.PropertyGrid.Content.GetComponentsInChildren<PropertyGridCategory>();
        // Only the first two category headers are compared, in order; any further categories may
        // follow.
        Assert.Equal(new[] { "Free Camera View", "Line Grid" }, categories.Select(c => c.GetComponentInChildren<Text>().text).Take(2));
        var rows = MainScene.PropertyGrid.PropertyUIByItemPropertyName.Values;
        Assert.Contains(rows, r => r.PropertyNameText.text == "Cells Per Meter");
        // Each row's object name must equal its label with trailing asterisks cut off, so "Cells
        // Per Meter*" must be named "Cells Per Meter".
        Assert.All(rows, r => Assert.Equal(r.PropertyNameText.text.TrimEnd('*'), r.name));
        var search = MainScene.PropertyGrid.SearchBar.GetComponent<SearchBar>();
        // With no search text yet, the clear button is hidden and the search icon shown.
        Assert.False(search.ClearButton.gameObject.activeSelf);
        Assert.True(search.SearchIcon.gameObject.activeSelf);

        // The tools: the floor grid's lines, the ruler's label, the frame rate.
        var grid = Object.FindObjectOfType<LineGrid>();
        Assert.NotNull(grid.GetComponent<MeshFilter>().sharedMesh);
        Assert.Equal(grid.BaseColor, grid.GetComponent<Renderer>().sharedMaterials[0].color);
        // The ruler's second child carries its length label as its object name.
        Assert.Equal("100cm", Object.FindObjectOfType<MeasurementTool>().transform.GetChild(1).name);
        Assert.Equal(120, Application.targetFrameRate);
    }

    [Fact]
    public void TheLauncherStartsTheApplicationWithTheFile()
    {
        // Climbs from the test output folder toward the file system root until a folder holding
        // `Program.sln` is found, and uses that as the repository root.
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Program.sln"))) root = Path.GetDirectoryName(root);
        string source = File.ReadAllText(Path.Combine(root, "001_part", "src", "Program.cs"));
        // Takes the executable's file name from the quoted `exePath` assignment in the launcher's
        // source, so this test follows whatever name the launcher uses.
        string app = Regex.Match(source, "exePath = \"([^\"]+)\"").Groups[1].Value;
        // The start's own output folder, of the same configuration as the tests'.
        string folder = Path.Combine(root, "003_OBDALIO", "start", Path.GetRelativePath(Path.Combine(root, "tests"), AppContext.BaseDirectory));
        Assert.True(File.Exists(Path.Combine(folder, app)), "no " + app + " in " + folder);

        string data = Directory.CreateTempSubdirectory().FullName;
        // A GUID makes the argument unique, so `ProcessesWithArgument` finds only processes of
        // this run; the space checks that a path with a space reaches the program as one argument.
        string take = Path.Combine(data, "take " + Guid.NewGuid().ToString("N") + ".rec");
        // `ArgumentList` passes each entry as one whole argument, so the space in the take path
        // needs no quoting.
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = folder };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "001_part.dll"));
        info.ArgumentList.Add(take);
        // The log is read from this folder, so the started program is expected to write
        // `Player.log` under the path given in this variable.
        info.Environment["UNITY_PERSISTENT_DATA_PATH"] = data;
        string log = "";
        try
        {
            // The launcher is awaited for at most 30 s. The application it starts may keep
            // running, so success is judged from the log, not from the exit.
            using (var launcher = Process.Start(info)) launcher.WaitForExit(30000);
            // Re-reads the whole log every 100 ms until it names the take or 30 s pass; a log that
            // is not there yet reads as empty and the loop goes on.
            for (var clock = Stopwatch.StartNew(); !log.Contains(take) && clock.Elapsed < TimeSpan.FromSeconds(30); Thread.Sleep(100))
            {
                log = ReadShared(Path.Combine(data, "Player.log"));
            }
            Assert.Contains("Started with arguments: " + take, log);
        }
        finally
        {
            // Runs even when an assertion fails, so no started process outlives the test.
            foreach (int id in ProcessesWithArgument(take))
            {
                try
                {
                    using var process = Process.GetProcessById(id);
                    process.Kill();
                    process.WaitForExit(10000);
                }
                catch (ArgumentException)
                {
                }
            }
        }
    }

    /// <summary>
    /// Reads a file that another process may still hold open for writing or deleting. Returns an
    /// empty string while the file does not exist yet, so the polling loop just tries again.
    /// </summary>
    static string ReadShared(string path)
    {
        if (!File.Exists(path)) return "";
        // Sharing both `ReadWrite` and `Delete` lets the open succeed while the running program
        // keeps its log open.
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        return new StreamReader(stream).ReadToEnd();
    }

    // The ids of the processes whose command line holds the argument (read from /proc).
    static IEnumerable<int> ProcessesWithArgument(string argument)
    {
        // Each numeric folder under `/proc` is a process. Its `cmdline` holds the arguments
        // separated by NUL characters, so splitting on `\0` gives the exact arguments.
        foreach (var dir in Directory.GetDirectories("/proc"))
        {
            string[] line;
            try
            {
                // Reading can fail when the process ends between the listing and the read, or when
                // access is denied; such folders are skipped.
                line = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0');
            }
            catch (Exception)
            {
                continue;
            }
            // `Contains` on the array compares whole arguments, so a path that only appears inside
            // a longer argument does not match; non-numeric folders such as `self` fail
            // `TryParse`.
            if (int.TryParse(Path.GetFileName(dir), out int id) && line.Contains(argument))
            {
                yield return id;
            }
        }
    }
}
