/*
 * Builds the tracking part of the scene under a "Tracking" root that stays inactive until every
 * field is wired, while templates (characters, object models, the marker, menu items, overlays,
 * trajectories) sit under a "Tracking Prefabs" root that is never activated here. TrackingScene
 * supplies the placeholder hierarchies and small UI pieces that BuildTracking and its helpers
 * assemble. Order matters: Characters must exist before the skeleton consumer takes them,
 * Identification must be set before BuildCharacterMenu reads it, and BuildViewMenu looks up an
 * active LineGrid, so the floor grid must already be built. PropertyGrid must already exist, since
 * components are appended to its Components.
 */
using System.Linq;
using OBDALIO.Biomech;
using OBDALIO.Mocap;
using OBDALIO.MocapStudio.Controllers;
using OBDALIO.Unity.SDK;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static OBDALIO.Unity.SDK.ObjectDetectionConsumer;

// Tracking: the consumers of the tracked skeletons and objects with their character and model placeholders,
// the capture volume box, the persons' labels, overlays, foot contact, smoothed joints and joint angles,
// entity identification and the character menu, the View menu's toggles, and the demos (F5 touch wall,
// F6 analytics on the nearest person, F7 pose comparison, F8 trajectories; F9 cycles characters).
public static partial class MainScene
{
    /// <summary>
    /// Set by BuildTracking and read by other parts once it has run; null before that.
    /// </summary>
    public static SkeletonConsumer Skeletons { get; private set; }
    public static ObjectDetectionConsumer ObjectDetections { get; private set; }

    /// <summary>The character placeholders persons are shown with; the last one carries a FABRIK solver.</summary>
    public static AR51Character[] Characters { get; private set; }

    /// <summary>
    /// Assigned before BuildCharacterMenu runs, because that method hands it to the character menu
    /// controller.
    /// </summary>
    public static IdentificationController Identification { get; private set; }
    public static CharacterSelectContextMenuController CharacterMenu { get; private set; }
    public static ViewMenuController ViewMenu { get; private set; }

    static partial void BuildTracking()
    {
        // Built inactive and woken at once, as a loaded scene is, so that each Awake finds its fields set.
        var tracking = new GameObject("Tracking");
        tracking.SetActive(false);
        // This root is never activated here, so the templates under it stay dormant, as prefab
        // assets would.
        var prefabs = new GameObject("Tracking Prefabs");
        prefabs.SetActive(false);
        // The labels' own canvas, drawn by the main camera into the viewport's texture, as the labels project through it.
        var labels = new GameObject("Person Labels").AddComponent<RectTransform>();
        var labelsCanvas = labels.gameObject.AddComponent<Canvas>();
        labelsCanvas.renderMode = RenderMode.ScreenSpaceCamera;
        labelsCanvas.worldCamera = MainCamera;

        // The order is relied on: index 2 is the IK mannequin that the FABRIK solver below is
        // attached to.
        Characters = new[]
        {
            TrackingScene.Character("Mannequin", prefabs.transform),
            TrackingScene.Character("Robot", prefabs.transform),
            TrackingScene.Character("IK Mannequin", prefabs.transform),
        };
        // The solver is a child of the IK mannequin's root (local pose kept by the false argument)
        // and drives from that same character's Animator.
        var ik = new GameObject("FABRIK").AddComponent<FabrikComponent>();
        ik.transform.SetParent(Characters[2].transform, false);
        ik.SourceAnimator = Characters[2].Animator;

        Skeletons = MainScene.Child("Skeleton Consumer", tracking.transform).AddComponent<SkeletonConsumer>();
        Skeletons.CharacterPrefabs = Characters;
        // Shader.Find returns null when the shader is not included in the build.
        Skeletons.SkeletonMaterial = new Material(Shader.Find("OBDALIO/UnlitVertexColor")) { name = "Skeleton" };
        // The capture volume comes back inactive; it is handed to the consumer in that state.
        Skeletons.BoundsBox = BuildCaptureVolume(tracking.transform);

        ObjectDetections = MainScene.Child("Object Detection Consumer", tracking.transform).AddComponent<ObjectDetectionConsumer>();
        // Each model template is an empty child of the prefabs root, in the order of the names, so
        // index 3 below is "CameraRig".
        ObjectDetections.Prefabs = new[] { "Torch", "guitar", "Shield", "CameraRig" }.Select(n => MainScene.Child(n, prefabs.transform)).ToArray();
        // The rig's camera is disabled so the placeholder does not render a view of its own.
        var rigCamera = MainScene.Child("Camera", ObjectDetections.Prefabs[3].transform).AddComponent<Camera>();
        rigCamera.enabled = false;
        // GetMask turns the built-in layer 0 into the bit mask 1 << 0, that is 1.
        ObjectDetections.ModelLayer = LayerMask.GetMask("Default");
        // A primitive sphere comes with its own renderer and collider; moving it under the
        // inactive prefabs root keeps it out of the visible scene.
        ObjectDetections.MarkerPrefab = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        ObjectDetections.MarkerPrefab.name = "Marker";
        ObjectDetections.MarkerPrefab.transform.SetParent(prefabs.transform, false);
        // A single marker type, "orange", maps to the Ball template and is on from the start.
        ObjectDetections.MarkerItems = new[]
        {
            new MarkerItemDescriptor { Type = "orange", Prefab = MainScene.Child("Ball", prefabs.transform), Enabled = true },
        };
        // Appending keeps whatever earlier parts put into Components; assigning a fresh array
        // would drop them.
        PropertyGrid.Components = PropertyGrid.Components.Append(Skeletons).Append(ObjectDetections).ToArray();

        // The overlays and the label anchors below share one labels container, so both draw into
        // the labels' canvas.
        var overlays = MainScene.Child("Person Overlays", tracking.transform).AddComponent<PersonVisController>();
        overlays.Prefab = TrackingScene.PersonVis(prefabs.transform);
        overlays.Camera = MainCamera;
        overlays.LabelsContainer = labels;
        PropertyGrid.Components = PropertyGrid.Components.Append(overlays).ToArray();

        var personLabels = MainScene.Child("Person Label Anchors", tracking.transform).AddComponent<CharacterLabelController>();
        personLabels.Camera = MainCamera;
        personLabels.Container = labels;

        MainScene.Child("Foot Contact", tracking.transform).AddComponent<FootVisualizer>();
        // Only this visualizer asks to be shown on the property grid; nothing here appends it to
        // Components.
        MainScene.Child("Kalman Joints", tracking.transform).AddComponent<KalmanVisualizer>().ShowOnPropertyGrid = true;
        // These members are named by strings, so the compiler does not check them against the
        // component; a renamed field breaks only this wiring.
        MainScene.Child("Joint Angles", tracking.transform).AddComponent<BiomechVisualizationController>()
            .Set("PaletteTemplate", ScriptableObject.CreateInstance<BiomechStylePalette>())
            .Set("_depthTestedMaterial", new Material(Shader.Find("Unlit/Color")) { name = "Joint Angles" })
            .Set("_overlayMaterial", new Material(Shader.Find("Unlit/Color")) { name = "Joint Angles Overlay" });

        // Identification before CharacterMenu is required; BuildViewMenu may come anywhere after
        // the floor grid exists.
        Identification = BuildIdentification(prefabs.transform);
        CharacterMenu = BuildCharacterMenu();
        ViewMenu = BuildViewMenu(tracking.transform);
        BuildDemos(tracking.transform, prefabs.transform);
        // Added while the root is still inactive, so its Indexes are set before it wakes.
        tracking.AddComponent<CycleCharacters>().Indexes = new[] { 0, 1, 2 };

        // Waking the root runs Awake on everything under it; children that were deactivated on
        // their own (capture volume, toggles, demo objects) stay inactive because their own active
        // flag is still off.
        tracking.SetActive(true);
    }

    // The capture volume: a box whose faces light up under the mouse and resize it when dragged. It is seen
    // by no other pick (Ignore Raycast), so that persons inside it can still be clicked.
    static Transform BuildCaptureVolume(Transform parent)
    {
        // The box is created inactive and stays so here; only its owner may show it.
        var box = MainScene.Child("Capture Volume", parent);
        box.SetActive(false);
        // A default BoxCollider is a 1 m cube centred on the object, which is why the faces below
        // sit at ±0.5.
        box.AddComponent<BoxCollider>();
        var controller = box.AddComponent<BoundsController>();
        controller.PropertyGrid = PropertyGrid;
        controller.ViewportCamera = MainCamera;
        // A quad faces −z; turning it 90° about y points it to −x, so each face looks outward from
        // its side, e.g. Back needs no turn at −0.5 z.
        controller.LeftIndicator = TrackingScene.Face("Left", box.transform, new Vector3(-0.5f, 0, 0), new Vector3(0, 90, 0));
        controller.RightIndicator = TrackingScene.Face("Right", box.transform, new Vector3(0.5f, 0, 0), new Vector3(0, -90, 0));
        controller.TopIndicator = TrackingScene.Face("Top", box.transform, new Vector3(0, 0.5f, 0), new Vector3(90, 0, 0));
        controller.BottomIndicator = TrackingScene.Face("Bottom", box.transform, new Vector3(0, -0.5f, 0), new Vector3(-90, 0, 0));
        controller.FrontIndicator = TrackingScene.Face("Front", box.transform, new Vector3(0, 0, 0.5f), new Vector3(0, 180, 0));
        controller.BackIndicator = TrackingScene.Face("Back", box.transform, new Vector3(0, 0, -0.5f), Vector3.zero);
        foreach (var t in box.transform.DFS())
        {
            // "Ignore Raycast" is a built-in layer (index 2), so NameToLayer finds it.
            t.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        }
        return box.transform;
    }

    // The Identification menu: start or stop registering entities, rename or forget one, forget all.
    static IdentificationController BuildIdentification(Transform prefabs)
    {
        // Built inactive and switched on at the end, like the Tracking root, so the controller's
        // Awake sees its buttons.
        var menu = Panel("Identification Menu");
        menu.gameObject.SetActive(false);
        var identification = menu.gameObject.AddComponent<IdentificationController>();
        identification.IdentificationMenuItemButton = MainScene.Button("Identification", menu);
        identification.ToggleRegistrationButton = MainScene.Button("Start Registration", menu);
        identification.SetDisplayNameButton = MainScene.Button("Set Display Name", menu);
        // The two list buttons carry an EventTrigger and host their own child panel, which acts as
        // the container of their entries.
        identification.SetDisplayNameButton.gameObject.AddComponent<EventTrigger>();
        identification.SetDisplayNameContainer = Panel("Display Names", identification.SetDisplayNameButton.transform);
        identification.ForgetEntityButton = MainScene.Button("Forget Entity", menu);
        identification.ForgetEntityButton.gameObject.AddComponent<EventTrigger>();
        identification.ForgetEntityContainer = Panel("Entities", identification.ForgetEntityButton.transform);
        identification.ForgetAllEntitiesButton = MainScene.Button("Forget All Entities", menu);
        // The four action buttons are dimmed; the Identification menu item itself is not.
        Dim(identification.ToggleRegistrationButton, identification.SetDisplayNameButton, identification.ForgetEntityButton, identification.ForgetAllEntitiesButton);
        identification.EntityRegistrationIndicator = Ui<Image>("Registering", menu).gameObject;
        // The registration indicator starts hidden.
        identification.EntityRegistrationIndicator.SetActive(false);
        var item = Panel("Menu Item", prefabs);
        // The menu item template is a button inside a panel under the inactive prefabs root.
        identification.MenuItemPrefab = MainScene.Button("Menu Item", item);
        menu.gameObject.SetActive(true);
        return identification;
    }

    // The right-click menu of a character: a button per character (cloned from the last button), rename and
    // forget the person's entity.
    static CharacterSelectContextMenuController BuildCharacterMenu()
    {
        var menu = Panel("Character Menu");
        menu.gameObject.SetActive(false);
        var list = Panel("Items", menu);
        list.gameObject.AddComponent<VerticalLayoutGroup>();
        var controller = menu.gameObject.AddComponent<CharacterSelectContextMenuController>();
        controller.ContextMenu = list;
        controller.ViewportCamera = MainCamera;
        controller.Viewport = Viewport.rectTransform;
        // Reads the Identification property, so BuildIdentification must have run first or this is
        // null.
        controller.IdentificationController = Identification;
        controller.RenameEntityDisplayNameButton = MainScene.Button("Rename Entity", list);
        controller.DeleteEntityButton = MainScene.Button("Forget Entity", list);
        Dim(controller.RenameEntityDisplayNameButton, controller.DeleteEntityButton);
        // Created after the two entity buttons so that it is the list's last button; it is not
        // stored in the controller.
        MainScene.Button("Character", list);
        menu.gameObject.SetActive(true);
        return controller;
    }

    // The View menu: the capture volume, the floor grid, the skeletons' lines, the marker items and the camera gizmos.
    static ViewMenuController BuildViewMenu(Transform parent)
    {
        var menu = Panel("View Menu");
        menu.gameObject.SetActive(false);
        var view = menu.gameObject.AddComponent<ViewMenuController>();
        view.PropertyGrid = PropertyGrid;
        // This indicator gets no objects to show, so its ActivateWhenOn is an empty array.
        view.Bounds = TrackingScene.Indicator("Capture Volume", menu);
        // FindObjectOfType only finds active objects; with no active LineGrid it returns null and
        // .gameObject throws.
        view.Grid = TrackingScene.Indicator("Floor Grid", menu, Object.FindObjectOfType<LineGrid>().gameObject);
        view.Grid.IsOn = true;

        // Each toggle object starts inactive and is switched on only while its indicator is on.
        var skeleton = MainScene.Child("Show Skeletons", parent);
        skeleton.SetActive(false);
        skeleton.AddComponent<ToggleShowSkeletonGizmo>();
        TrackingScene.Indicator("Skeletons", menu, skeleton);
        var items = MainScene.Child("Show Marker Items", parent);
        items.SetActive(false);
        items.AddComponent<ToggleShowMarkerItems>();
        TrackingScene.Indicator("Marker Items", menu, items);
        var hideCameras = MainScene.Child("Hide Cameras", parent);
        hideCameras.SetActive(false);
        hideCameras.AddComponent<ToggleShowCameras>();
        var cameras = TrackingScene.Indicator("Cameras", menu);
        // The cameras' indicator works the other way round: while it is off, the "Hide Cameras"
        // object is activated; starting it on keeps the cameras shown.
        cameras.ActivateWhenOff = new[] { hideCameras };
        cameras.IsOn = true;
        menu.gameObject.SetActive(true);
        return view;
    }

    static DemoManager BuildDemos(Transform parent, Transform prefabs)
    {
        // Each demo object is built inactive under the Tracking root; the DemoManager below
        // activates it by key.
        var wall = GameObject.CreatePrimitive(PrimitiveType.Quad);
        wall.name = "Touch Wall";
        wall.transform.SetParent(parent, false);
        wall.transform.SetPositionAndRotation(new Vector3(0, 1.5f, 2f), Quaternion.Euler(-90, 0, 0));
        // The unit quad scaled 3 by 2 gives a 3 m by 2 m surface.
        wall.transform.localScale = new Vector3(3, 2, 1);
        wall.SetActive(false);
        var projector = wall.AddComponent<PlaneCircleProjector>();
        projector.material = new Material(Shader.Find("OBDALIO/PlaneCircleProjector")) { name = "Touch Wall" };
        wall.AddComponent<TouchWall>().PlaneCircleProjector = projector;

        var analytics = MainScene.Child("Analytics", parent);
        analytics.SetActive(false);
        analytics.AddComponent<ShowAnalytics>().CharacterIndex = 1;

        var compare = MainScene.Child("Pose Compare", parent);
        compare.SetActive(false);
        var poseCompare = compare.AddComponent<HumanoidPoseCompare>();
        // The reference pose is a bare humanoid under the demo object, so it only becomes active
        // with the demo.
        poseCompare.Source = TrackingScene.Humanoid("Reference Pose", compare.transform);
        poseCompare.IsUseSkeletonConsumerModel = true;

        var trajectories = MainScene.Child("Trajectories", parent);
        trajectories.SetActive(false);
        // Both trajectory components share one template kept under the prefabs root.
        var trajectory = MainScene.Child("Trajectory", prefabs);
        trajectories.AddComponent<BallTrajectory>().TrajectoryPrefab = trajectory;
        trajectories.AddComponent<IndexFingerTrajectory>().TrajectoryPrefab = trajectory;

        // The manager sits on the Tracking root itself, which stays active, so it can listen for
        // keys while the demos are off.
        var demos = parent.gameObject.AddComponent<DemoManager>();
        demos.KeyActivatedItems = new[]
        {
            new DemoManager.KeyActivated { name = "Touch Wall", Key = KeyCode.F5, gameObjects = new[] { wall } },
            new DemoManager.KeyActivated { name = "Analytics", Key = KeyCode.F6, gameObjects = new[] { analytics } },
            new DemoManager.KeyActivated { name = "Pose Compare", Key = KeyCode.F7, gameObjects = new[] { compare } },
            new DemoManager.KeyActivated { name = "Trajectories", Key = KeyCode.F8, gameObjects = new[] { trajectories } },
        };
        return demos;
    }
}

// Scene-building helpers of tracking, and the placeholder art: characters are humanoid hierarchies of
// named transforms (T-pose, facing +z, right side at +x) that the Animator maps, with no meshes.
file static class TrackingScene
{
    // Bone, parent, position in T-pose. The finger's end has no bone of its own.
    static readonly (string bone, string parent, Vector3 position)[] Skeleton =
    {
        ("Hips", null, new Vector3(0, 0.95f, 0)),
        ("Spine", "Hips", new Vector3(0, 1.05f, 0)),
        ("Chest", "Spine", new Vector3(0, 1.2f, 0)),
        ("UpperChest", "Chest", new Vector3(0, 1.35f, 0)),
        ("Neck", "UpperChest", new Vector3(0, 1.5f, 0)),
        ("Head", "Neck", new Vector3(0, 1.62f, 0)),
        ("LeftShoulder", "UpperChest", new Vector3(-0.04f, 1.45f, 0)),
        ("LeftUpperArm", "LeftShoulder", new Vector3(-0.18f, 1.45f, 0)),
        ("LeftLowerArm", "LeftUpperArm", new Vector3(-0.46f, 1.45f, 0)),
        ("LeftHand", "LeftLowerArm", new Vector3(-0.72f, 1.45f, 0)),
        ("LeftIndexProximal", "LeftHand", new Vector3(-0.8f, 1.45f, 0.02f)),
        ("LeftIndexIntermediate", "LeftIndexProximal", new Vector3(-0.84f, 1.45f, 0.02f)),
        ("LeftIndexDistal", "LeftIndexIntermediate", new Vector3(-0.87f, 1.45f, 0.02f)),
        ("LeftIndexDistal_end", "LeftIndexDistal", new Vector3(-0.89f, 1.45f, 0.02f)),
        ("RightShoulder", "UpperChest", new Vector3(0.04f, 1.45f, 0)),
        ("RightUpperArm", "RightShoulder", new Vector3(0.18f, 1.45f, 0)),
        ("RightLowerArm", "RightUpperArm", new Vector3(0.46f, 1.45f, 0)),
        ("RightHand", "RightLowerArm", new Vector3(0.72f, 1.45f, 0)),
        ("RightIndexProximal", "RightHand", new Vector3(0.8f, 1.45f, 0.02f)),
        ("RightIndexIntermediate", "RightIndexProximal", new Vector3(0.84f, 1.45f, 0.02f)),
        ("RightIndexDistal", "RightIndexIntermediate", new Vector3(0.87f, 1.45f, 0.02f)),
        ("RightIndexDistal_end", "RightIndexDistal", new Vector3(0.89f, 1.45f, 0.02f)),
        ("LeftUpperLeg", "Hips", new Vector3(-0.09f, 0.9f, 0)),
        ("LeftLowerLeg", "LeftUpperLeg", new Vector3(-0.09f, 0.5f, 0)),
        ("LeftFoot", "LeftLowerLeg", new Vector3(-0.09f, 0.08f, 0)),
        ("LeftToes", "LeftFoot", new Vector3(-0.09f, 0.02f, 0.14f)),
        ("RightUpperLeg", "Hips", new Vector3(0.09f, 0.9f, 0)),
        ("RightLowerLeg", "RightUpperLeg", new Vector3(0.09f, 0.5f, 0)),
        ("RightFoot", "RightLowerLeg", new Vector3(0.09f, 0.08f, 0)),
        ("RightToes", "RightFoot", new Vector3(0.09f, 0.02f, 0.14f)),
    };

    // A toggle of the View menu; while on, it shows the given objects.
    public static ServiceIndicator Indicator(string name, Transform parent, params GameObject[] shown)
    {
        // With no objects passed, params gives an empty array, never null, so ActivateWhenOn is
        // always an array.
        var button = MainScene.Button(name, parent);
        var indicator = button.gameObject.AddComponent<ServiceIndicator>();
        indicator.ToggleButton = button;
        indicator.ActivateWhenOn = shown;
        return indicator;
    }

    // A humanoid placeholder: an Animator over the named bones.
    public static Animator Humanoid(string name, Transform parent)
    {
        // Each bone's parent must come earlier in Skeleton, or the dictionary lookup throws
        // KeyNotFoundException; e.g. "Spine" finds "Hips", added first.
        var root = MainScene.Child(name, parent);
        var bones = new System.Collections.Generic.Dictionary<string, Transform>();
        foreach (var (bone, boneParent, position) in Skeleton)
        {
            var t = MainScene.Child(bone, boneParent == null ? root.transform : bones[boneParent]).transform;
            // The world position is set after parenting, so every offset is measured from the root
            // whatever the chain above the bone, e.g. LeftHand ends 0.72 m left of and 1.45 m
            // above the root.
            t.position = root.transform.position + position;
            bones[bone] = t;
        }
        // The Animator is added last, once the bones exist.
        return root.AddComponent<Animator>();
    }

    // A character placeholder: a humanoid with a body a click can hit and the single-joint angle prototypes.
    public static AR51Character Character(string name, Transform parent)
    {
        var animator = Humanoid(name, parent);
        // The capsule hangs on the Hips bone (0.95 m up): its centre at +0.3 gives 1.25 m and its
        // 1.2 m height spans 0.65 m to 1.85 m above the root, with radius 0.2 m.
        var body = animator.GetBoneTransform(HumanBodyBones.Hips).gameObject.AddComponent<CapsuleCollider>();
        body.center = new Vector3(0, 0.3f, 0);
        body.radius = 0.2f;
        body.height = 1.2f;
        var character = animator.gameObject.AddComponent<AR51Character>();
        character.Animator = animator;
        animator.gameObject.AddComponent<RightShoulderBiomechanicsFromAnimator>();
        // The same Animator is handed to this component directly.
        animator.gameObject.AddComponent<ShoulderBiomechanicsAutoExtract>()._animator = animator;
        return character;
    }

    // A face of the capture volume that shows while hovered or dragged.
    public static GameObject Face(string name, Transform box, Vector3 position, Vector3 euler)
    {
        var face = GameObject.CreatePrimitive(PrimitiveType.Quad);
        face.name = name;
        face.transform.SetParent(box, false);
        // The false argument keeps these as local values, so the face follows the box's scale when
        // the box is resized.
        face.transform.localPosition = position;
        face.transform.localRotation = Quaternion.Euler(euler);
        // Faces start hidden; they are only shown from outside this method.
        face.SetActive(false);
        return face;
    }

    // A person's overlays: the ground and feet markers, the hip and shoulder lines with their yaw circles
    // and labels.
    public static PersonVis PersonVis(Transform parent)
    {
        // The overlay template is built under the given parent, here the inactive prefabs root.
        var vis = MainScene.Child("Person Overlay", parent).AddComponent<PersonVis>();
        vis.Ground = MainScene.Child("Ground", vis.transform).transform;
        vis.LeftFoot = MainScene.Child("Left Foot", vis.transform).transform;
        vis.RightFoot = MainScene.Child("Right Foot", vis.transform).transform;
        vis.HipsLine = MainScene.Child("Hips Line", vis.transform).AddComponent<GizmoMesh>();
        vis.HipsCircle = MainScene.Child("Hips Circle", vis.transform).AddComponent<GizmoCircle>();
        vis.ShouldersLine = MainScene.Child("Shoulders Line", vis.transform).AddComponent<GizmoMesh>();
        vis.ShouldersCircle = MainScene.Child("Shoulders Circle", vis.transform).AddComponent<GizmoCircle>();
        vis.HipsLabel = MainScene.Child("Hips Label", vis.transform).AddComponent<ProjectedLabel>();
        // Both labels start with empty text.
        vis.HipsLabel.Text = "";
        vis.ShouldersLabel = MainScene.Child("Shoulders Label", vis.transform).AddComponent<ProjectedLabel>();
        vis.ShouldersLabel.Text = "";
        return vis;
    }
}
