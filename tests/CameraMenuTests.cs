/*
 * Tests the right-click menu on the camera gizmos in the main scene against a local camera vision
 * server that serves two cameras. Each test right-clicks a gizmo through the media host's
 * simulated mouse and clicks the menu's buttons through their onClick events. Results are read
 * back from the camera views' recording flags, the viewport feed and the visibility of the menu
 * and the message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Cvs;
using static World;

// The camera gizmos' right-click menu (which cameras' video is recorded), run in the main scene against
// the camera vision server's stand-in.
public class CameraMenuTests : CvsTestBase
{
    /// <summary>
    /// The scene's camera views, keyed by camera id; the tests wait until both served cameras have
    /// a view here.
    /// </summary>
    static Dictionary<string, CameraView> Views => MainScene.Cameras.CameraViewByCameraId;
    static CameraContextMenuController Menu => MainScene.CameraMenu;
    static string Label(Button button) => button.GetComponentInChildren<Text>().text;
    /// <summary>
    /// Sorts the ids and writes each id that is recorded, or "-" for one that is not. With cam0
    /// excluded this gives "- cam1".
    /// </summary>
    static string Recorded() => string.Join(" ", Views.Keys.OrderBy(k => k).Select(k => Views[k].IsVideoRecordingEnabled ? k : "-"));

    // A right-click on the middle of the camera's gizmo box.
    static void RightClick(string id)
    {
        // GetWorldCorners fills the array in the order bottom-left, top-left, top-right,
        // bottom-right, so corners[0] is the viewport's bottom-left corner.
        var corners = new Vector3[4];
        MainScene.Viewport.rectTransform.GetWorldCorners(corners);
        var gizmo = Views[id].Gizmo.transform;
        // The main camera's screen point is taken relative to the viewport, so the viewport's
        // corner is added to place the mouse over the gizmo.
        MediaHost.SetMousePosition(corners[0] + MainScene.MainCamera.WorldToScreenPoint(gizmo.TransformPoint(new Vector3(0, 0, 0.15f))));
        // The press and the release each get their own step, and the menu is expected to be
        // showing after the release step.
        MediaHost.SetMouseButton(1, true);
        World.Step();
        MediaHost.SetMouseButton(1, false);
        World.Step();
        Assert.True(Menu.ContextMenu.gameObject.activeSelf);
    }

    static void Click(Button button)
    {
        // onClick.Invoke also fires on a hidden button, so the visibility check makes sure the
        // user could actually reach it.
        Assert.True(button.gameObject.activeInHierarchy, button.name + " is not shown");
        button.onClick.Invoke();
    }

    [Fact]
    public void TheGizmoMenuIncludesAndExcludesCamerasInVideoRecordingAndOffersToTurnItOn()
    {
        Start();
        // Two cameras placed apart, at -6 and 6, so each gizmo can be clicked on its own.
        _cvs = Run(_folder, Server(Camera(_folder, "cam0", -6), Camera(_folder, "cam1", 6)));
        StepUntil(() => Views.Count == 2);
        // Both cameras start out included in recording.
        Assert.Equal("cam0 cam1", Recorded());

        RightClick("cam0");
        Assert.Equal("Exclude cam0 from Recording", Label(Menu.ToggleIsVideoRecordingEnabledButton));
        // Excluding a camera closes the menu; recording as a whole is off, so a message box offers
        // to turn it on, and its OK switches the indicator on.
        Click(Menu.ToggleIsVideoRecordingEnabledButton);
        Assert.Equal("- cam1", Recorded());
        Assert.False(Menu.ContextMenu.gameObject.activeSelf);
        // Video recording is off, so the menu offers to turn it on.
        Assert.False(MainScene.VideoRecordingIndicator.IsOn);
        Click(MainScene.MessageBoxView.OkButton);
        Assert.True(MainScene.VideoRecordingIndicator.IsOn);

        RightClick("cam0");
        Assert.Equal("Include cam0 in Recording", Label(Menu.ToggleIsVideoRecordingEnabledButton));
        Assert.Equal("Include only cam0 in Recording", Label(Menu.ExcludeAllButThisButton));
        // This time no box is expected, because recording was turned on by the step before.
        Click(Menu.ExcludeAllButThisButton);
        Assert.Equal("cam0 -", Recorded());
        Assert.False(MainScene.MessageBoxView.gameObject.activeSelf);

        RightClick("cam1");
        // Inverse flips every camera, so "cam0 -" becomes "- cam1".
        Click(Menu.InverseButton);
        Assert.Equal("- cam1", Recorded());
        Click(Menu.IncludeAllButton);
        Assert.Equal("cam0 cam1", Recorded());
        RightClick("cam1");
        Click(Menu.ExcludeAllButton);
        Assert.Equal("- -", Recorded());
        Assert.True(World.Errors.Count == 0, string.Join(" | ", World.Errors));
    }

    [Fact]
    public void PointingAtLookThroughListsTheCamerasToLookThrough()
    {
        Start();
        _cvs = Run(_folder, Server(Camera(_folder, "cam0", -6), Camera(_folder, "cam1", 6)));
        StepUntil(() => Views.Count == 2);

        RightClick("cam0");
        Assert.False(Menu.LookThroughContainer.gameObject.activeInHierarchy);
        // Raises a pointer-enter on the Look Through item, the way hovering would, so that the
        // submenu of cameras fills.
        ExecuteEvents.Execute(Menu.LookThroughButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler);
        var items = Menu.LookThroughContainer.GetComponentsInChildren<Button>();
        Assert.Equal(new[] { "cam0", "cam1" }, items.Select(Label).OrderBy(l => l));
        Click(items.Single(b => Label(b) == "cam1"));
        // Only the chosen camera now has a viewport feed view, and the menu is closed.
        Assert.True(Views["cam1"].ViewportFeedView && !Views["cam0"].ViewportFeedView);
        Assert.False(Menu.ContextMenu.gameObject.activeSelf);
        Assert.True(World.Errors.Count == 0, string.Join(" | ", World.Errors));
    }
}
