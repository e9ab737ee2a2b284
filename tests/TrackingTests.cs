/*
 * Each test builds the main scene with `Build`, feeds hand-made skeleton replies through `Frame`
 * or detections straight to the consumer, steps the world, and checks bones, overlays, menus,
 * saved files and logged errors. `Reply` makes one 67-keypoint body whose arm angle, left-foot
 * lift and entity are parameters. `Detection` makes markers, each seen along two rays. The later
 * tests host the nested `Cvs` gRPC services and register them through `WithCvs`, which waits for
 * the service manager to see them come and go. xUnit makes a new instance for each test, so the
 * constructor and `Dispose` run around every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using OBDALIO.Biomech;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;
using OBDALIO.Mocap.Filters;
using OBDALIO.MocapStudio.Controllers;
using OBDALIO.Unity.SDK;
using OMS.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static World;

// Tracked persons and objects: the consumers fed as playback feeds them (OnSkeleton then SolveAll,
// OnObjectDetected) and from the services' streams, and the views and tools that rest on them, in
// the main scene. Services are served from the test on 127.0.0.1 and registered at the registration
// server's stand-in, which the manager runs on a discovery port of each test's own.
public class TrackingTests : IDisposable
{
    /// <summary>
    /// Read again on every access, so after a test rebuilds the scene it returns the new scene's
    /// consumer.
    /// </summary>
    static SkeletonConsumer Consumer => MainScene.Skeletons;

    public TrackingTests()
    {
        // xUnit constructs the class anew for each test, so this runs once before every test.
        World.UseOwnDiscoveryPort();
    }

    public void Dispose()
    {
        // xUnit calls `Dispose` after each test, pass or fail, so services started by one test do
        // not reach the next.
        World.StopServices();
    }

    static void Build()
    {
        World.Reset();
        // `TheCharacterMenuSetsTheCharacterOfAnEntityOrOfOnePerson` writes this file. Deleting it
        // before the build keeps a mapping saved by an earlier test from choosing the characters
        // here.
        File.Delete(Path.Combine(Application.persistentDataPath, "character_mappings.json"));
        MainScene.Build(new string[0]);
        World.Step(3);
    }

    // A person standing at `at`, facing +z with its right side at +x, arms held out armAngle degrees from
    // hanging down (90 is a T-pose), with both hands' keypoints (67 in all, as OBDALIO.Unity.SDK.Joints).
    static SkeletonReply Reply(string id, double time, Vector3 at, float armAngle = 90f, string entityId = "", string entityName = "", float leftFootLift = 0f)
    {
        // The keypoints are laid out as follows: indices 0–24 are the body, laid out as in
        // `Takes.Reply`. 25–45 are the left hand and 46–66 the right: each hand is a copy of its
        // wrist followed by five fingers of four points. For example, left finger 1 is 30–33, so
        // 32 and 33 are the points the index-distal checks read.
        var p = new Vector3[67];
        p[0] = new Vector3(0, 1.65f, 0.08f);
        p[1] = new Vector3(0, 1.5f, 0);
        p[8] = new Vector3(0, 0.95f, 0);
        p[15] = new Vector3(0.03f, 1.7f, 0.07f);
        p[16] = new Vector3(-0.03f, 1.7f, 0.07f);
        p[17] = new Vector3(0.07f, 1.67f, 0);
        p[18] = new Vector3(-0.07f, 1.67f, 0);
        foreach (var (side, shoulder, elbow, wrist, hand) in new[] { (1, 2, 3, 4, 46), (-1, 5, 6, 7, 25) })
        {
            var a = armAngle * Mathf.Deg2Rad;
            // The angle is measured from hanging straight down: 0 gives (0,-1,0), 90 gives
            // (side,0,0), and 40 gives about (±0.643,-0.766,0).
            var direction = new Vector3(side * Mathf.Sin(a), -Mathf.Cos(a), 0);
            p[shoulder] = new Vector3(side * 0.18f, 1.45f, 0);
            p[elbow] = p[shoulder] + 0.28f * direction;
            // Upper arm 0.28 and forearm 0.26 lie along one direction, so the arm is always
            // straight; at 90° the right wrist is at x = 0.18 + 0.28 + 0.26 = 0.72.
            p[wrist] = p[elbow] + 0.26f * direction;
            p[hand] = p[wrist];
            for (int finger = 0; finger < 5; finger++)
            {
                for (int k = 1; k <= 4; k++)
                {
                    // The four points of each finger lie 0.055, 0.08, 0.105 and 0.13 beyond the
                    // wrist along the arm. The fingers fan out in z by (2 − finger) × 0.015, from
                    // +0.03 for finger 0 to −0.03 for finger 4.
                    p[hand + 4 * finger + k] = p[wrist] + (0.03f + 0.025f * k) * direction + new Vector3(0, 0, (2 - finger) * 0.015f);
                }
            }
        }
        // Only the second entry, the left leg (keypoints 12–14 and 19–21), gets `leftFootLift`.
        // Its ankle, toes and heel rise by the full lift, its knee by half, and its hip not at
        // all.
        foreach (var (side, hip, knee, ankle, bigToe, smallToe, heel, lift) in new[] { (1, 9, 10, 11, 22, 23, 24, 0f), (-1, 12, 13, 14, 19, 20, 21, leftFootLift) })
        {
            var up = new Vector3(0, lift, 0);
            p[hip] = new Vector3(side * 0.09f, 0.9f, 0);
            p[knee] = new Vector3(side * 0.09f, 0.5f, 0) + 0.5f * up;
            p[ankle] = new Vector3(side * 0.09f, 0.08f, 0) + up;
            p[bigToe] = new Vector3(side * 0.06f, 0.02f, 0.16f) + up;
            p[smallToe] = new Vector3(side * 0.12f, 0.02f, 0.14f) + up;
            p[heel] = new Vector3(side * 0.09f, 0.02f, -0.05f) + up;
        }
        // The device id is the same in every reply, and the label test expects it in shortened
        // form.
        var reply = new SkeletonReply { Id = id, DeviceId = "camera-server-0042", EntityId = entityId, EntityDisplayName = entityName, CaptureTime = time };
        // Every keypoint is shifted by `at`, and every confidence is set to 1, so all points count
        // as fully seen.
        reply.Positions.AddRange(p.Select(v => (v + at).ToCore()));
        reply.Confidences.AddRange(p.Select(v => 1f));
        return reply;
    }

    // One frame as playback shows it.
    static void Frame(params SkeletonReply[] replies)
    {
        foreach (var reply in replies)
        {
            // All replies of the frame go in before one `SolveAll`, so persons seen in the same
            // frame are solved together.
            Consumer.OnSkeleton(new Skeleton(reply));
        }
        Consumer.SolveAll();
    }

    /// <summary>
    /// `Single` throws when there is no person of the id, or more than one, so every lookup also
    /// asserts that the person exists exactly once.
    /// </summary>
    static Person Person(string id) => Consumer.Persons.Single(p => p.Id == id);

    static Transform Bone(Person person, HumanBodyBones bone) => person.Character.Animator.GetBoneTransform(bone);

    /// <summary>
    /// Compares the full 3D distance against the tolerance, 1 mm unless a test passes another.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
        Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

    // The mouse over a world point of the viewport, which the main camera renders.
    static void MouseOnViewport(Vector3 world)
    {
        var corners = new Vector3[4];
        // Corner 0 is the viewport's bottom-left. Adding it moves the camera's pixel, which is
        // measured inside its render texture, to the place on screen where the viewport shows it.
        MainScene.Viewport.rectTransform.GetWorldCorners(corners);
        MediaHost.SetMousePosition(corners[0] + MainScene.MainCamera.WorldToScreenPoint(world));
    }

    // A right click on the person's body opens the character menu.
    static void RightClick(Person person)
    {
        // Aims 0.3 m above the hips bone, on the torso, so the click lands on the body.
        MouseOnViewport(Bone(person, HumanBodyBones.Hips).position + new Vector3(0, 0.3f, 0));
        MediaHost.SetMouseButton(1, true);
        // The button is pressed and released in separate steps, and the menu is expected to be
        // open once the release has been processed.
        World.Step();
        MediaHost.SetMouseButton(1, false);
        World.Step();
        Assert.True(MainScene.CharacterMenu.ContextMenu.gameObject.activeSelf);
    }

    /// <summary>
    /// Matches the menu button by its label text; `Single` fails when no button, or more than one,
    /// carries the name.
    /// </summary>
    static Button Item(string name) => MainScene.CharacterMenu.ContextMenu.GetComponentsInChildren<Button>().Single(b => b.GetComponentInChildren<Text>().text == name);

    // The mouse over a world point as the viewport camera's pixels, which the capture volume box reads.
    static void MouseOnCamera(Vector3 world) => MediaHost.SetMousePosition(MainScene.MainCamera.WorldToScreenPoint(world));

    static ObjectDetectionReply Detection(params (string id, string type, Vector3 position)[] markers)
    {
        // Capture time and camera ids are fixed. Each ray runs from one of two points, (−2,2,−2)
        // and (2,2,−2), to the marker: a marker at (0.5,1,0) gets a second ray of (−1.5,−1,2).
        var reply = new ObjectDetectionReply { CaptureTime = 1, Cameras = { "cam0", "cam1" } };
        foreach (var (id, type, position) in markers)
        {
            reply.Markers.Add(new TrackedMarker
            {
                Id = id,
                Type = type,
                Radius = 0.02f,
                Position = position.ToCore(),
                Rays = { (position - new Vector3(-2, 2, -2)).ToCore(), (position - new Vector3(2, 2, -2)).ToCore() },
            });
        }
        return reply;
    }

    [Fact]
    public void SkeletonsBecomePersonsWithCharactersPosedOnTheirKeypoints()
    {
        Build();
        var created = new List<Person>();
        // Subscribed before the first frame, so the creation of P1 is caught.
        Consumer.OnPersonCreated += (s, e) => created.Add(e.Person);
        var at = new Vector3(1, 0, 2);
        var reply = Reply("P1", 0, at);
        Frame(reply);

        var person = Person("P1");
        Assert.Equal(new[] { person }, created);
        // A person with no entity and no override gets the first character, and its model is named
        // after the character and the person's id.
        Assert.Equal("Mannequin P1", person.Model.name);
        Assert.Same(person, person.Character.Person);
        var p = reply.Positions.ConvertToArray();
        // Each listed bone must lie within 1 mm of its keypoint. Keypoint 32 is the left index
        // finger's third point, as laid out by `Reply`.
        foreach (var (bone, keypoint) in new[] { (HumanBodyBones.Hips, 8), (HumanBodyBones.Neck, 1), (HumanBodyBones.LeftUpperArm, 5), (HumanBodyBones.LeftLowerArm, 6),
            (HumanBodyBones.LeftHand, 7), (HumanBodyBones.RightUpperLeg, 9), (HumanBodyBones.RightLowerLeg, 10), (HumanBodyBones.RightFoot, 11), (HumanBodyBones.LeftIndexDistal, 32) })
        {
            Near(p[keypoint], Bone(person, bone).position);
        }
        // Bones with no keypoint of their own hang from their parents, turned toward the next keypoint.
        var distal = Bone(person, HumanBodyBones.LeftIndexDistal);
        Assert.True(Vector3.Angle(distal.GetChild(0).position - distal.position, p[33] - p[32]) < 0.5f);
        var neck = Bone(person, HumanBodyBones.Neck);
        // The neck's child must point from keypoint 1 toward the midpoint of the two keypoints 17
        // and 18.
        Assert.True(Vector3.Angle(neck.GetChild(0).position - neck.position, 0.5f * (p[17] + p[18]) - p[1]) < 0.5f);
        // The head is the mean of keypoints 0 and 15–18. Here that is (0, 1.678, 0.044) plus `at`,
        // which gives (1, 1.678, 2.044).
        Near((p[0] + p[15] + p[16] + p[17] + p[18]) / 5, person.HeadPosition);

        // The next skeleton of the id moves the same person.
        var next = Reply("P1", 0.1, at, armAngle: 40);
        Frame(next);
        Assert.Single(Consumer.Persons);
        Near(next.Positions[7].ToUnity(), Bone(person, HumanBodyBones.LeftHand).position);
        Takes.NoErrors();
    }

    [Fact]
    public void APoseNeedsBothArmsStraightAndHeldOutFromTheBody()
    {
        Build();
        // Each call shows one frame and reads the flag. The capture times rise from call to call,
        // so every reply is newer than the last.
        bool IsAPose(SkeletonReply reply)
        {
            Frame(reply);
            return Person("P1").IsAPose;
        }

        // Taken together, these cases require arms held out 40° to count, while 90° (held level)
        // and 5° (hanging) do not.
        Assert.True(IsAPose(Reply("P1", 0, Vector3.zero, armAngle: 40)));
        Assert.False(IsAPose(Reply("P1", 0.1, Vector3.zero, armAngle: 90)));
        Assert.False(IsAPose(Reply("P1", 0.2, Vector3.zero, armAngle: 5)));
        var bent = Reply("P1", 0.3, Vector3.zero, armAngle: 40);
        // Moves the left wrist to 0.26 in front of the elbow, bending that arm by 90°, with the
        // angle from the body unchanged.
        bent.Positions[7] = (bent.Positions[6].ToUnity() + new Vector3(0, 0, 0.26f)).ToCore();
        Assert.False(IsAPose(bent));
        var unseen = Reply("P1", 0.4, Vector3.zero, armAngle: 40);
        // Keypoint 2, the right shoulder, with confidence 0.
        unseen.Confidences[2] = 0;
        Assert.False(IsAPose(unseen));
    }

    [Fact]
    public void PersonsNoSkeletonCameForAreHiddenOrRemoved()
    {
        Build();
        var deleted = new List<string>();
        Consumer.OnPersonDeleted += (s, e) => deleted.Add(e.Person.Id);
        // While this is false, a person past the timeout is only hidden and no delete event fires.
        Consumer.DestroyInactivePersons = false;
        Frame(Reply("A", 0, Vector3.zero), Reply("B", 0, Vector3.right * 2));
        var b = Person("B");

        // Within the timeout (1 s of capture time) B stays; past it B's character is hidden, then shown again.
        Frame(Reply("A", 0.9, Vector3.zero));
        Assert.True(b.IsModelGameObjectActive);
        Frame(Reply("A", 2, Vector3.zero));
        Assert.False(b.IsModelGameObjectActive);
        Frame(Reply("B", 2.1, Vector3.right * 2));
        Assert.True(b.IsModelGameObjectActive);
        Assert.Empty(deleted);

        Consumer.DestroyInactivePersons = true;
        // B was last seen at 2.1, so at time 4 the gap is 1.9 s. B is now removed and not just
        // hidden.
        Frame(Reply("A", 4, Vector3.zero));
        Assert.Equal(new[] { "B" }, deleted);
        Assert.Equal(new[] { "A" }, Consumer.Persons.Select(p => p.Id));
        var model = b.Model;
        // Unity destroys objects at the end of the frame, so the model only compares as null after
        // a step.
        World.Step();
        Assert.True(!model);

        // Resetting removes the remaining person A, and its delete event comes after B's.
        Consumer.ResetCharacters();
        Assert.Empty(Consumer.Persons);
        Assert.Equal(new[] { "B", "A" }, deleted);
        Takes.NoErrors();
    }

    [Fact]
    public void TheCharacterIsTheOverrideElseTheEntitysElseTheFirst()
    {
        Build();
        var robot = MainScene.Characters[1];
        // Maps entity "7" to the second character, whose models are named "Robot…".
        Consumer.CharacterPrefabByEntityId = new[] { new CharacterMapping { Name = "7", CharacterPrefab = robot } };
        Frame(Reply("P1", 0, Vector3.zero));
        var person = Person("P1");
        Assert.StartsWith("Mannequin", person.Model.name);

        // Identified later, the person gets its entity's character.
        Frame(Reply("P1", 0.1, Vector3.zero, entityId: "7", entityName: "Ann"));
        var robotModel = person.Model;
        Assert.StartsWith("Robot", robotModel.name);
        // The new model is posed on the latest keypoints at once, without waiting for another
        // frame.
        Near(Reply("P1", 0, Vector3.zero).Positions[7].ToUnity(), Bone(person, HumanBodyBones.LeftHand).position);

        // An override by character name takes precedence over the entity mapping, and the next
        // frame keeps it.
        Consumer.OverrideCharacter(person, "IK Mannequin");
        Frame(Reply("P1", 0.2, Vector3.zero, entityId: "7", entityName: "Ann"));
        Assert.StartsWith("IK Mannequin", person.Model.name);
        World.Step();
        // The replaced robot model is destroyed, which shows only after a step.
        Assert.True(!robotModel);

        // Clearing the override falls back to the entity mapping, not to the first character.
        Consumer.ResetCharacter("P1");
        Assert.StartsWith("Robot", person.Model.name);
        // An unknown character name leaves the current model in place and logs an error.
        Consumer.OverrideCharacter(person, "Nobody");
        Assert.StartsWith("Robot", person.Model.name);
        Assert.Contains(World.Errors, e => e.Contains("no character named Nobody"));

        // The last mapping of a key wins; a blank key matches none.
        AR51Character found = null;
        // Two mappings share the key "7"; `TryFind` must return the later one.
        var mappings = new[] { new CharacterMapping { Name = "7", CharacterPrefab = robot }, new CharacterMapping { Name = "7", CharacterPrefab = MainScene.Characters[2] } };
        Assert.True(CharacterMappingHelper.TryFind(mappings, "7", ref found));
        Assert.Same(MainScene.Characters[2], found);
        // A blank key finds nothing, even though mappings exist.
        Assert.False(CharacterMappingHelper.TryFind(mappings, "", ref found));
    }

    [Fact]
    public void AFootTouchesDownLowAndSlowAndLiftsOnlyAboveTheReleaseHeight()
    {
        Build();
        // Shows one frame with the left foot lifted and returns contact slot 0. Every call also
        // requires contact slot 3 to be set, since the right foot never moves.
        bool LeftHeel(double time, float lift, float x = 0)
        {
            Frame(Reply("P1", time, new Vector3(x, 0, 0), leftFootLift: lift));
            Assert.True(Person("P1").Character.FootContactSticky.IsContact[3]);
            return Person("P1").Character.FootContactSticky.IsContact[0];
        }

        // The heel keypoint sits 0.02 above the lifted foot.
        Assert.True(LeftHeel(0.0, 0.03f));
        // Heel heights run 0.05, 0.08, 0.10, 0.08, 0.05, 0.11. The heel stays down at 0.08 while
        // it was in contact, lifts only at 0.10, and stays up at 0.08 until it drops to 0.05.
        Assert.True(LeftHeel(0.1, 0.06f));
        Assert.False(LeftHeel(0.2, 0.08f));
        Assert.False(LeftHeel(0.3, 0.06f));
        Assert.True(LeftHeel(0.4, 0.03f));
        Assert.False(LeftHeel(0.5, 0.09f));
        // Low but moving fast (0.1 m in 0.01 s) does not touch down; still there next frame it does.
        Assert.False(LeftHeel(0.51, 0.03f, 0.1f));
        Assert.True(LeftHeel(0.52, 0.03f, 0.1f));
    }

    [Fact]
    public void KalmanFiltersFollowMotionAndWeighMeasurementsByConfidence()
    {
        // Both filters run on default parameters. One follows x = 1 + 2t and the other x = 3t²,
        // for t from 0 to 1 in steps of 0.01, so both should end near x = 3.
        var velocity = new KalmanConstantVelocity(new KalmanConstantVelocityParameters());
        var acceleration = new KalmanConstantAcceleration(new KalmanConstantAccelerationParameters());
        for (int i = 0; i <= 100; i++)
        {
            var t = i * 0.01;
            velocity.Update((float)(1 + 2 * t), 0, 0, t, 1);
            acceleration.Update((float)(3 * t * t), 0, 0, t, 1);
        }
        Assert.InRange(velocity.Position.X, 2.995f, 3.005f);
        Assert.InRange(acceleration.Position.X, 2.99f, 3.01f);

        // Under the minimum confidence a measurement is not used: the filter goes on along its motion.
        velocity.Update(10, 10, 10, 1.01, 0.05f);
        // The measurement of 10 is ignored. The filter predicts 3 + 2 × 0.01 = 3.02 from its
        // velocity of 2 and keeps y at 0.
        Assert.InRange(velocity.Position.X, 3.015f, 3.025f);
        Assert.InRange(velocity.Position.Y, -0.001f, 0.001f);

        // Alternating noise of ±1 cm comes out smaller.
        var still = new KalmanConstantVelocity(new KalmanConstantVelocityParameters());
        var largest = 0f;
        for (int i = 0; i < 200; i++)
        {
            still.Update(i % 2 == 0 ? 0.01f : -0.01f, 0, 0, i * 0.01, 1);
            // The peak is only kept after step 100, once the filter has settled. Until then it is
            // reset to 0 on every step.
            largest = i > 100 ? Math.Max(largest, Math.Abs(still.Position.X)) : 0;
        }
        Assert.True(largest < 0.006f, largest.ToString());

        // A gap longer than MaxTimeStep, or time going back, starts anew at the measurement.
        velocity.Update(-5, 1, 2, 3, 1);
        Assert.Equal(-5, velocity.Position.X);
        // Time 2 lies before the previous 3, so the filter restarts exactly at 7.
        velocity.Update(7, 1, 2, 2, 1);
        Assert.Equal(7, velocity.Position.X);
    }

    [Fact]
    public void DetectionsBecomeMarkersAndObjects()
    {
        Build();
        var consumer = MainScene.ObjectDetections;
        var received = 0;
        consumer.OnObjectDetectionReceived += (s, e) => received++;
        // Two markers, and a rig object that lists only marker "1" as its own.
        var reply = Detection(("1", "orange", new Vector3(0.5f, 1, 0)), ("2", "red", new Vector3(-0.5f, 1, 0)));
        reply.Items.Add(new TrackedObject
        {
            Id = "rig",
            Name = "CameraRig",
            Position = new Vector3(1, 1.5f, 0).ToCore(),
            Rotation = new OBDALIO.Core.Quaternion { Y = 0.70710677f, W = 0.70710677f },
            MarkerIds = { "1" },
        });
        consumer.OnObjectDetected(reply);

        Assert.Equal(1, received);
        Assert.Equal(new[] { "cam0", "cam1" }, consumer.CameraIds);
        var marker = consumer.TrackedMarkers.Single(m => m.Id == "1");
        // An "orange" marker is expected to become a `Label` instance, coloured orange (1, 0.5,
        // 0).
        Assert.Equal(ObjectDetectionConsumer.InstanceType.Label, marker.Type);
        Near(new Vector3(0.5f, 1, 0), marker.transform.position);
        // The marker's scale is its diameter: twice the 0.02 radius, or 0.04.
        Near(0.04f * Vector3.one, marker.transform.localScale);
        Assert.Equal(new Color(1f, 0.5f, 0f), marker.Renderer.material.color);
        Assert.Equal(2, marker.Rays.Length);
        // The second ray runs from (2,2,−2) to (0.5,1,0), which gives (−1.5,−1,2).
        Near(new Vector3(-1.5f, -1, 2), marker.Rays.Value[1]);
        // A "red" marker gets no marker item.
        Assert.Null(consumer.TrackedMarkers.Single(m => m.Id == "2").MarkerItem);
        var rig = consumer.TrackedObjects.Single();
        Assert.Equal("CameraRig", rig.name);
        Assert.NotNull(rig.GetComponentInChildren<Camera>(true));
        Near(new Vector3(1, 1.5f, 0), rig.transform.position);
        // The rotation (0, 0.7071, 0, 0.7071) is 90° about y, which turns the rig's forward from
        // +z to +x.
        Near(Vector3.right, rig.transform.forward);

        // Marker items show while ShowMarkerItems is set and their kind is enabled.
        Assert.False(marker.MarkerItem.activeSelf);
        // Setting the flag takes effect at once, with no step needed.
        consumer.ShowMarkerItems = true;
        Assert.True(marker.MarkerItem.activeSelf);
        marker.MarkerItemDescriptor.Enabled = false;
        consumer.OnObjectDetected(Detection(("1", "orange", new Vector3(0.6f, 1, 0)), ("2", "red", new Vector3(-0.5f, 1, 0))));
        // With its kind disabled, the item is hidden but still follows the marker, here to x =
        // 0.6.
        Assert.False(marker.MarkerItem.activeSelf);
        Near(new Vector3(0.6f, 1, 0), marker.MarkerItem.transform.position);

        // Ids a detection no longer has go; an object of no known model is an empty one of its name.
        var gone = Detection(("1", "orange", new Vector3(0.6f, 1, 0)));
        gone.Items.Add(new TrackedObject { Id = "x", Name = "Unknown", Position = Vector3.one.ToCore() });
        consumer.OnObjectDetected(gone);
        Assert.Equal(new[] { "1" }, consumer.TrackedMarkers.Select(m => m.Id));
        Assert.Equal("Unknown", consumer.TrackedObjects.Single().name);
        World.Step();
        Assert.True(!rig);

        // Resetting clears markers, objects and the camera id list alike.
        consumer.ResetModels();
        Assert.Empty(consumer.TrackedMarkers);
        Assert.Empty(consumer.TrackedObjects);
        Assert.Empty(consumer.CameraIds);
        World.Step();
        Assert.True(!marker);
        Takes.NoErrors();
    }

    [Fact]
    public void TrajectoriesFollowBallsAndFingertips()
    {
        Build();
        // With F8 pressed, one trajectory is expected for each index fingertip and one for the
        // ball, three in all.
        global::Cvs.Press(KeyCode.F8);
        MainScene.ObjectDetections.ShowMarkerItems = true;
        MainScene.ObjectDetections.OnObjectDetected(Detection(("1", "orange", new Vector3(0.5f, 1, 1))));
        Frame(Reply("P1", 0, Vector3.zero));
        World.Step(2);

        var trajectories = Object.FindObjectOfType<BallTrajectory>().transform.Cast<Transform>().Select(t => t.position).ToArray();
        Assert.Equal(3, trajectories.Length);
        var person = Person("P1");
        foreach (var tip in new[] { Bone(person, HumanBodyBones.LeftIndexDistal).GetChild(0), Bone(person, HumanBodyBones.RightIndexDistal).GetChild(0), MainScene.ObjectDetections.TrackedMarkers.Single().MarkerItem.transform })
        {
            // Each trajectory point must lie within 0.1 mm of the thing it follows.
            Assert.Contains(trajectories, t => (t - tip.position).magnitude < 1e-4f);
        }
        Takes.NoErrors();
    }

    [Fact]
    public void TheTouchWallProjectsBallsAndFingertips()
    {
        Build();
        // With F5 pressed, the projector is expected to target both index fingertips and the ball,
        // three spheres in all.
        global::Cvs.Press(KeyCode.F5);
        MainScene.ObjectDetections.ShowMarkerItems = true;
        MainScene.ObjectDetections.OnObjectDetected(Detection(("1", "orange", new Vector3(0.5f, 1.5f, 1.9f))));
        Frame(Reply("P1", 0, Vector3.zero));
        World.Step(2);

        var projector = Object.FindObjectOfType<PlaneCircleProjector>();
        // Unset targets are filtered out before counting.
        var spheres = projector.targets.Where(t => t).ToArray();
        Assert.Equal(3, spheres.Length);
        var ball = spheres.Single(s => (s.transform.position - new Vector3(0.5f, 1.5f, 1.9f)).magnitude < 1e-4f);
        // The world radius is the sphere's radius times its world scale, which must come to 0.1
        // whatever the two values are.
        Assert.Equal(0.1f, ball.radius * ball.transform.lossyScale.x, 4);
        Takes.NoErrors();
    }

    [Fact]
    public void TheCharacterMenuSetsTheCharacterOfAnEntityOrOfOnePerson()
    {
        Build();
        // P2 stands 1.5 m to the side, so the right click on P1 does not also land on P2.
        Frame(Reply("P1", 0, Vector3.zero, entityId: "7", entityName: "Ann"), Reply("P2", 0, new Vector3(-1.5f, 0, 0)));
        World.Step();
        var menu = MainScene.CharacterMenu;

        RightClick(Person("P1"));
        // The entity's id and name are shown joined as "7-Ann".
        Assert.Equal("Rename Entity: 7-Ann", menu.RenameEntityDisplayNameButton.GetComponentInChildren<Text>().text);
        // No identification service is registered, so the entity can't be renamed or forgotten here.
        Assert.False(menu.RenameEntityDisplayNameButton.interactable);
        Item("Robot").onClick.Invoke();
        Assert.StartsWith("Robot", Person("P1").Model.name);
        // Choosing a character for a person with an entity saves the mapping for that entity to
        // the persistent mappings file, and also sets it on the consumer.
        var saved = File.ReadAllText(Path.Combine(Application.persistentDataPath, "character_mappings.json"));
        Assert.Contains("\"7\"", saved);
        Assert.Contains("\"Robot\"", saved);
        Assert.Contains(Consumer.CharacterPrefabByEntityId, m => m.Name == "7" && m.CharacterPrefab == MainScene.Characters[1]);

        // A person of no entity gets the character for itself only.
        menu.Hide();
        RightClick(Person("P2"));
        // A person without an entity shows "Not Detected" in place of an entity to delete.
        Assert.Equal("Not Detected", menu.DeleteEntityButton.GetComponentInChildren<Text>().text);
        Item("IK Mannequin").onClick.Invoke();
        Assert.StartsWith("IK Mannequin", Person("P2").Model.name);
        // A choice made for a single person is not written to the mappings file.
        Assert.DoesNotContain("IK Mannequin", File.ReadAllText(Path.Combine(Application.persistentDataPath, "character_mappings.json")));
        Takes.NoErrors();
    }

    // A lost person (negative entity id) gets the character for itself only.
    [Fact]
    public void ALostPersonsCharacterIsNotSavedForEveryLostPerson()
    {
        Build();
        // An entity id of "-1" marks a lost person.
        Frame(Reply("P1", 0, Vector3.zero, entityId: "-1"));
        World.Step();
        RightClick(Person("P1"));
        Assert.Equal("Not Detected", MainScene.CharacterMenu.DeleteEntityButton.GetComponentInChildren<Text>().text);
        Item("IK Mannequin").onClick.Invoke();
        Assert.StartsWith("IK Mannequin", Person("P1").Model.name);

        // After a restart, another lost person keeps the first character.
        World.Reset();
        MainScene.Build(new string[0]);
        World.Step(3);
        Frame(Reply("P2", 0, Vector3.zero, entityId: "-1"));
        Assert.StartsWith("Mannequin", Person("P2").Model.name);
        Takes.NoErrors();
    }

    [Fact]
    public void LabelsShowEachPersonsIdsAndCharacterAboveItsHead()
    {
        Build();
        // Entity "7" maps to the robot character, so the label must name "Robot".
        Consumer.CharacterPrefabByEntityId = new[] { new CharacterMapping { Name = "7", CharacterPrefab = MainScene.Characters[1] } };
        // Arms at 40° make the person an A-pose, which the label must report.
        Frame(Reply("P1", 0, new Vector3(1, 0, 0), armAngle: 40, entityId: "7", entityName: "Ann"));
        World.Step(2);

        var labels = Object.FindObjectOfType<CharacterLabelController>();
        var label = labels.GetComponentsInChildren<ProjectedLabel>().Single();
        Assert.Equal("P1", label.name);
        // The label sits 0.2 m above the person's head position.
        Near(Person("P1").HeadPosition + 0.2f * Vector3.up, label.transform.position);
        Assert.Contains("A-Pose", label.Text);
        Assert.Contains(">7: Ann - Robot<", label.Text);
        // The device id "camera-server-0042" is expected shortened to its first four and last four
        // characters.
        Assert.Contains(">came...0042<", label.Text);
        // The label's text must also appear on one of the text elements in the label container.
        Assert.Contains(labels.Container.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.text == label.Text);

        Consumer.ResetCharacters();
        World.Step(2);
        Assert.Empty(labels.GetComponentsInChildren<ProjectedLabel>());
        Takes.NoErrors();
    }

    // The labels are drawn by the main camera where it draws the points they are over.
    [Fact]
    public void LabelsSitOverTheirPersonsAsTheViewportShowsThem()
    {
        Build();
        Consumer.ShowVisualization = true;
        // The two persons stand on opposite sides, 3.4 m apart, so both labels and both overlays
        // are in view.
        Frame(Reply("P1", 0, new Vector3(1.6f, 0, 0)), Reply("P2", 0, new Vector3(-1.8f, 0, 0)));
        World.Step(2);

        // The pixel of the main camera's image, which the viewport shows, where a world point is drawn.
        var camera = MainScene.MainCamera;
        // The cast to `Vector2` drops the depth, so only screen x and y are compared.
        Vector3 Pixel(Vector3 world) => (Vector2)camera.WorldToScreenPoint(world);
        void Over(Vector3 world, ProjectedLabel label)
        {
            // The label's text element is a private field, so it is read through reflection.
            var shown = (TMPro.TextMeshProUGUI)typeof(ProjectedLabel).GetField("_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(label);
            var canvas = shown.GetComponentInParent<Canvas>();
            // The canvas must render in screen-space-camera mode through the main camera, so its
            // points project the way the scene does.
            Assert.Equal((RenderMode.ScreenSpaceCamera, camera), (canvas.renderMode, canvas.worldCamera));
            // The shown text must sit within half a pixel of where the world point is drawn.
            Near(Pixel(world), Pixel(shown.transform.position), 0.5f);
        }
        var labels = Object.FindObjectOfType<CharacterLabelController>().GetComponentsInChildren<ProjectedLabel>();
        var overlays = Object.FindObjectOfType<PersonVisController>().GetComponentsInChildren<PersonVis>();
        Assert.Equal((2, 2), (labels.Length, overlays.Length));
        foreach (var label in labels)
        {
            Over(Person(label.name).HeadPosition + 0.2f * Vector3.up, label);
        }
        foreach (var vis in overlays)
        {
            // Each overlay label must sit over the first point of its line.
            Over(vis.HipsLine.Lines[0], vis.HipsLabel);
            Over(vis.ShouldersLine.Lines[0], vis.ShouldersLabel);
        }
        Takes.NoErrors();
    }

    [Fact]
    public void OverlaysMarkEachPersonsGroundHipsAndShoulders()
    {
        Build();
        Frame(Reply("P1", 0, new Vector3(1, 0, 0)));
        World.Step(2);
        var overlays = Object.FindObjectOfType<PersonVisController>();
        var vis = overlays.GetComponentsInChildren<PersonVis>(true).Single();
        // The overlay already exists at this point, but stays inactive until visualization is
        // switched on.
        Assert.False(vis.gameObject.activeSelf);

        Consumer.ShowVisualization = true;
        World.Step(2);
        Assert.True(vis.gameObject.activeSelf);
        var person = Person("P1");
        var ankles = 0.5f * (Bone(person, HumanBodyBones.LeftFoot).position + Bone(person, HumanBodyBones.RightFoot).position);
        // The ground mark is the midpoint of the two foot bones, dropped to y = 0.
        Near(new Vector3(ankles.x, 0, ankles.z), vis.Ground.position);
        // The hips circle is centred between the two upper-leg bones.
        Near(0.5f * (Bone(person, HumanBodyBones.LeftUpperLeg).position + Bone(person, HumanBodyBones.RightUpperLeg).position), vis.HipsCircle.transform.position);
        Assert.EndsWith("°", vis.HipsLabel.Text);

        overlays.StickyFeet = true;
        World.Step();
        // With sticky feet on, the left foot mark follows raw keypoint 21, the left heel in
        // `Reply`.
        Near(person.RawPositions[21], vis.LeftFoot.position);

        Consumer.ResetCharacters();
        World.Step();
        // Passing `true` also finds inactive overlays, so an empty result means removed, not
        // hidden.
        Assert.Empty(overlays.GetComponentsInChildren<PersonVis>(true));
        Takes.NoErrors();
    }

    // The yaw of the hips and shoulders over the feet.
    [Fact]
    public void OverlaysReadTheHipsAndShouldersYawOverTheFeet()
    {
        Build();
        Consumer.ShowVisualization = true;
        var turned = Reply("P2", 0, Vector3.zero);
        // Turns both hips (9, 12) by 20° and both shoulders (2, 5) by 35° about the vertical axis.
        // The person stands at the origin and the feet are unchanged.
        foreach (var (keypoint, yaw) in new[] { (9, 20f), (12, 20f), (2, 35f), (5, 35f) })
        {
            turned.Positions[keypoint] = (Quaternion.Euler(0, yaw, 0) * turned.Positions[keypoint].ToUnity()).ToCore();
        }
        Frame(Reply("P1", 0, new Vector3(1.5f, 0, 0)), turned);
        World.Step(2);

        string Yaw(string id)
        {
            // The overlay belonging to a person is found through that person's animator.
            var vis = Object.FindObjectOfType<PersonVisController>().GetComponentsInChildren<PersonVis>().Single(v => v.Animator == Person(id).Character.Animator);
            return vis.HipsLabel.Text + " / " + vis.ShouldersLabel.Text;
        }
        Assert.Equal("0° / 0°", Yaw("P1"));
        Assert.Equal("20° / 35°", Yaw("P2"));
        Takes.NoErrors();
    }

    // The overlays' options are set on the property grid.
    [Fact]
    public void TheOverlaysOptionsAreSetOnThePropertyGrid()
    {
        Build();
        World.Step();
        var overlays = Object.FindObjectOfType<PersonVisController>();
        // The grid's rows are keyed by an (object, property name) tuple; the cast makes the key a
        // `Tuple<object, string>`.
        var sticky = MainScene.PropertyGrid.PropertyUIByItemPropertyName[Tuple.Create((object)overlays, "StickyFeet")].InputField.GetComponent<Toggle>();
        Assert.False(overlays.StickyFeet);

        // Sends a pointer click to the toggle as the event system would, so the grid's binding
        // writes the property.
        UnityEngine.EventSystems.ExecuteEvents.Execute(sticky.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
        Assert.True(overlays.StickyFeet);
        Takes.NoErrors();
    }

    [Fact]
    public void FootPlanesShowTheContactsInYellow()
    {
        Build();
        var feet = Object.FindObjectOfType<FootVisualizer>();
        feet.ShowFootPlane = true;
        // Lifting the left foot by 0.3 m keeps it out of contact while the right foot stays down.
        Frame(Reply("P1", 0, Vector3.zero, leftFootLift: 0.3f));
        World.Step();

        var root = feet.transform.Find("P1");
        Color Heel(int foot) => root.GetChild(foot).Find("Heel").GetComponent<Renderer>().material.color;
        Assert.Equal(feet.LeftFootColor, Heel(0));
        Assert.Equal(feet.ContactFootColor, Heel(1));
        var p = Person("P1").RawPositions;
        // Plane 0 must lie within 6 cm of the point halfway from heel keypoint 21 toward the
        // midpoint of toe keypoints 19 and 20.
        Assert.True((root.GetChild(0).position - (p[21] + 0.5f * (0.5f * (p[19] + p[20]) - p[21]))).magnitude < 0.06f);

        // Put down, the foot touches once it has stopped.
        Frame(Reply("P1", 0.1, Vector3.zero));
        Frame(Reply("P1", 0.2, Vector3.zero));
        World.Step();
        Assert.Equal(feet.ContactFootColor, Heel(0));
        Takes.NoErrors();
    }

    // A foot plane lies flat along the foot, its heel part as wide as the foot and half as long.
    [Fact]
    public void FootPlanesLieAlongTheFoot()
    {
        Build();
        var feet = Object.FindObjectOfType<FootVisualizer>();
        feet.ShowFootPlane = true;
        Frame(Reply("P1", 0, Vector3.zero));
        World.Step();

        // The person faces +z, so the foot lies along z and its width is measured along x.
        var heel = feet.transform.Find("P1").GetChild(1).Find("Heel");
        // The mesh's vertices are moved into world space first, so the plane's scale and rotation
        // are included in the measures.
        var corners = heel.GetComponent<MeshFilter>().sharedMesh.vertices.Select(heel.TransformPoint).ToArray();
        Assert.Equal(feet.FootWidth, corners.Max(c => c.x) - corners.Min(c => c.x), 3);
        Assert.Equal(feet.FootLength / 2, corners.Max(c => c.z) - corners.Min(c => c.z), 3);
        Assert.Equal(0f, corners.Max(c => c.y) - corners.Min(c => c.y), 3);
    }

    [Fact]
    public void KalmanMarkersSmoothEachJointOfEachPerson()
    {
        Build();
        var kalman = Object.FindObjectOfType<KalmanVisualizer>();
        kalman.ShowKalmanMarkers = true;
        // Five frames 0.01 s apart at the same spot, each followed by a step, so the filters
        // settle on the pose.
        for (int i = 0; i < 5; i++)
        {
            Frame(Reply("P1", i * 0.01, Vector3.zero));
            World.Step();
        }

        var markers = kalman.transform.Find("P1");
        // One marker for each of the 25 body keypoints; hand keypoints get none.
        Assert.Equal(25, markers.childCount);
        Assert.Equal("LWrist_P1", markers.GetChild(7).name);
        // The person stands still, so the smoothed wrist must match the raw keypoint within 1 mm.
        Near(Person("P1").RawPositions[7], markers.GetChild(7).position);

        Consumer.ResetCharacters();
        World.Step(2);
        Assert.Equal(0, kalman.transform.childCount);
        Takes.NoErrors();
    }

    [Fact]
    public void FabrikSolvesTheIkCharacterOntoThePersonsJoints()
    {
        Build();
        Frame(Reply("P1", 0, Vector3.zero));
        var person = Person("P1");
        // The IK character is chosen before the next frame, which then moves the person 0.5 m
        // along x and lowers the arms to 40°.
        Consumer.OverrideCharacter(person, "IK Mannequin");
        Frame(Reply("P1", 0.1, new Vector3(0.5f, 0, 0), armAngle: 40));
        World.Step(2);

        var ik = person.Model.GetComponentInChildren<FabrikComponent>();
        Near(person.RawPositions[7], ik.LWrist.position);
        Near(person.RawPositions[11], ik.RAnkle.position);
        // The solver is a private field, read through reflection; its result only has to lie
        // within 2 cm of the wrist.
        var solver = (FabrikFullBodyIK)typeof(FabrikComponent).GetField("_solver", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ik);
        Near(person.RawPositions[7], solver.Result[BodyPart.LeftWrist], 0.02f);
        Takes.NoErrors();
    }

    [Fact]
    public void PoseCompareScoresThePersonAgainstTheReferencePose()
    {
        Build();
        Frame(Reply("P1", 0, Vector3.zero));
        // With F7 pressed, the pose comparer's target is expected to be the tracked person's
        // animator.
        global::Cvs.Press(KeyCode.F7);
        World.Step();
        var compare = Object.FindObjectOfType<HumanoidPoseCompare>();
        var person = Person("P1");
        Assert.Same(person.Character.Animator, compare.Target);

        // The same source, target and bones are scored before and after the arms drop from 90° to
        // 20°. The lower arms must score at least 0.1 lower, with the first score above 0.9.
        var tPose = HumanoidPoseCompare.Compare(compare.Source, compare.Target, compare.BonesToCompare, out _);
        Frame(Reply("P1", 0.1, Vector3.zero, armAngle: 20));
        var armsDown = HumanoidPoseCompare.Compare(compare.Source, compare.Target, compare.BonesToCompare, out _);
        Assert.True(tPose > 0.9f, tPose.ToString());
        Assert.True(armsDown < tPose - 0.1f, armsDown.ToString());
        Takes.NoErrors();
    }

    [Fact]
    public void AnalyticsAndCyclingSwapTheNearestPersonsCharacter()
    {
        Build();
        // One person 0.2 m from the origin and one 3 m away; only the first is expected to change.
        Frame(Reply("Near", 0, new Vector3(0.2f, 0, 0)), Reply("Far", 0, new Vector3(3, 0, 0)));

        // The first F6 puts the robot on the near person and switches both views on; the second
        // undoes all three.
        global::Cvs.Press(KeyCode.F6);
        Assert.StartsWith("Robot", Person("Near").Model.name);
        Assert.StartsWith("Mannequin", Person("Far").Model.name);
        Assert.True(Consumer.ShowVisualization && Consumer.ShowSkeleton);
        global::Cvs.Press(KeyCode.F6);
        Assert.StartsWith("Mannequin", Person("Near").Model.name);
        Assert.False(Consumer.ShowVisualization || Consumer.ShowSkeleton);

        // Each F9 moves the near person on to the next character: robot, then IK mannequin.
        global::Cvs.Press(KeyCode.F9);
        Assert.StartsWith("Robot", Person("Near").Model.name);
        global::Cvs.Press(KeyCode.F9);
        Assert.StartsWith("IK Mannequin", Person("Near").Model.name);
        Takes.NoErrors();
    }

    [Fact]
    public void JointAnglesAreDrawnForEachPerson()
    {
        Build();
        Frame(Reply("P1", 0, Vector3.zero, armAngle: 40));
        World.Step(2);

        var angles = Object.FindObjectOfType<BiomechVisualizationController>();
        var node = angles.transform.Find("P1");
        // A node is named after each person and drives that person's animator.
        Assert.Same(Person("P1").Character.Animator, node.GetComponent<BiomechVisualizer>().animator);
        Assert.NotNull(node.GetComponentInChildren<RuntimeDrawManager>());
        // The angles controller's settings are listed on the property grid.
        Assert.Contains((object)angles, MainScene.PropertyGrid.Items);

        Consumer.ResetCharacters();
        World.Step(2);
        Assert.Null(angles.transform.Find("P1"));
        Takes.NoErrors();
    }

    // Each person's character carries the single-joint angle prototypes, and a person tracked with its
    // arms out 40 degrees gives their angles on it.
    [Fact]
    public void TrackedPersonsCharacterGivesThePrototypesAngles()
    {
        Build();
        Frame(Reply("P1", 0, Vector3.zero, armAngle: 40));
        World.Step(2);

        // Arms at 40° must give 40° of shoulder abduction, to one decimal place, on both readouts
        // of the prototype.
        var shoulder = Person("P1").Model.GetComponent<RightShoulderBiomechanicsFromAnimator>();
        Assert.True(shoulder.IsGeometryValid);
        Assert.Equal(40f, shoulder.AbductionDeg, 1);
        Assert.Equal(40f, shoulder.Abduction0To360Deg, 1);
        var extract = Person("P1").Model.GetComponent<ShoulderBiomechanicsAutoExtract>();
        Assert.True(extract.IsBoneAssigned);
        // The right and left shoulders report the same 40° with opposite signs, and the straight
        // legs give no hip flexion.
        Assert.Equal(-40f, extract.RightShoulderAngles.AbductionAdduction, 1);
        Assert.Equal(40f, extract.LeftShoulderAngles.AbductionAdduction, 1);
        Assert.Equal(0f, extract.RightHipAngles.FlexionExtension, 1);
        Takes.NoErrors();
    }

    [Fact]
    public void CaptureVolumeFacesResizeTheBoundsUndoably()
    {
        Build();
        Consumer.ShowBounds = true;
        World.Step(2);
        var box = Consumer.BoundsBox;
        Assert.True(box.gameObject.activeSelf);
        // The box is scaled to the full size of the active bounds.
        Near(Consumer.ActiveBounds.size, box.localScale);

        // Drag the back face (z = -2) half a metre toward the camera.
        var controller = box.GetComponent<BoundsController>();
        // Hovering over the back face at z = −2 shows its indicator before the drag starts.
        MouseOnCamera(new Vector3(0.5f, 1, -2));
        World.Step();
        Assert.True(controller.BackIndicator.activeSelf);
        // Press, move and release each get their own step, so the controller sees the drag in that
        // order.
        MediaHost.SetMouseButton(0, true);
        World.Step();
        MouseOnCamera(new Vector3(0.5f, 1, -2.5f));
        World.Step();
        MediaHost.SetMouseButton(0, false);
        World.Step(2);

        // Before the drag the bounds spanned z from −2 to 2. With the back face at −2.5 they span
        // 4.5, with their centre at −0.25.
        Near(new Vector3(4, 2, 4.5f), Consumer.ActiveBounds.size);
        Near(new Vector3(0, 1, -0.25f), Consumer.ActiveBounds.center);
        Near(new Vector3(4, 2, 4.5f), box.localScale);
        // A single undo restores the depth of 4.
        OBDALIO.MocapUI.UndoManager.Undo();
        Near(new Vector3(4, 2, 4), Consumer.ActiveBounds.size);
        Takes.NoErrors();
    }

    [Fact]
    public void TheViewMenuShowsSkeletonsMarkerItemsBoundsAndGrid()
    {
        Build();
        Frame(Reply("P1", 0, Vector3.zero));
        MainScene.ObjectDetections.OnObjectDetected(Detection(("1", "orange", Vector3.one)));
        World.Step();
        // The indicators are keyed by object name; `ToDictionary` throws if two share a name.
        var indicators = MainScene.ViewMenu.GetComponentsInChildren<ServiceIndicator>().ToDictionary(i => i.name);
        void Click(string name)
        {
            indicators[name].ToggleButton.onClick.Invoke();
            World.Step();
        }

        // The skeleton gizmo is the consumer's child named after the person.
        var gizmo = Consumer.transform.Find("P1");
        Assert.False(gizmo.gameObject.activeSelf);
        Click("Skeletons");
        Assert.True(Consumer.ShowSkeleton);
        Assert.True(gizmo.gameObject.activeSelf);
        // The mesh holds two vertices for each joint line.
        Assert.Equal(2 * (Joints.JointLines.Count()), gizmo.GetComponent<MeshFilter>().sharedMesh.vertexCount);
        Click("Skeletons");
        Assert.False(gizmo.gameObject.activeSelf);

        var ball = MainScene.ObjectDetections.TrackedMarkers.Single().MarkerItem;
        Click("Marker Items");
        Assert.True(ball.activeSelf);
        Click("Marker Items");
        Assert.False(ball.activeSelf);

        Click("Capture Volume");
        Assert.True(Consumer.ShowBounds && Consumer.BoundsBox.gameObject.activeSelf);
        Click("Capture Volume");
        Assert.False(Consumer.ShowBounds || Consumer.BoundsBox.gameObject.activeSelf);

        var grid = Object.FindObjectOfType<LineGrid>().gameObject;
        // The floor grid starts shown, so one click hides it.
        Click("Floor Grid");
        Assert.False(grid.activeSelf);
        Takes.NoErrors();
    }

    // The camera gizmos of a camera vision server's stand-in.
    [Fact]
    public void TheViewMenuHidesAndShowsTheCameraGizmos()
    {
        var folder = Directory.CreateTempSubdirectory("cvs").FullName;
        global::Cvs.Start();
        using (global::Cvs.Run(folder, global::Cvs.Server(global::Cvs.Camera(folder, "cam0", -6))))
        {
            // Waits until the single camera of the started server is listed.
            StepUntil(() => MainScene.Cameras.CameraViewByCameraId.Count == 1);
            var frustum = MainScene.Cameras.CameraViewByCameraId["cam0"].Gizmo.GetComponentInChildren<Renderer>();
            var cameras = MainScene.ViewMenu.GetComponentsInChildren<ServiceIndicator>().Single(i => i.name == "Cameras");
            Assert.True(cameras.IsOn && frustum.enabled);
            // Clicking the indicator hides the frustum at once, and a second click shows it again.
            cameras.ToggleButton.onClick.Invoke();
            Assert.False(frustum.enabled);
            cameras.ToggleButton.onClick.Invoke();
            Assert.True(frustum.enabled);
            Takes.NoErrors();
            // Services are stopped while the server still runs, before it is disposed and its
            // folder deleted.
            World.StopServices();
        }
        Directory.Delete(folder, true);
    }

    // A camera vision server's skeleton and object detection services: the streams send a person and a marker
    // every 20 ms; the entity registry and detection state are kept here.
    class Cvs : SkeletonService.SkeletonServiceBase
    {
        public EntityDetectionState State = EntityDetectionState.Idle;
        /// <summary>
        /// Entity "3" is registered and "−1" is lost. All access from the service handlers goes
        /// through `lock`.
        /// </summary>
        public readonly List<EntityMessage> Entities = new List<EntityMessage>
        {
            new EntityMessage { Id = "3", DisplayName = "Ann" },
            new EntityMessage { Id = "-1", DisplayName = "Lost" },
        };

        public readonly Server Server;
        readonly string _person;

        public Cvs(string person = "Streamed")
        {
            _person = person;
            // Port 0 lets the system pick a free port, which `Descriptor` reads back as the bound
            // port once the server has started.
            Server = new Server
            {
                Services = { SkeletonService.BindService(this), ObjectDetectionService.BindService(new Markers()) },
                Ports = { new ServerPort("127.0.0.1", 0, ServerCredentials.Insecure) },
            };
            Server.Start();
        }

        /// <summary>
        /// A new descriptor on every read; its port is only known after `Start`.
        /// </summary>
        public ComponentDescriptor Descriptor => new ComponentDescriptor
        {
            Id = "cvs", Name = "CVS", Type = ComponentType.Dvs, Ip = "127.0.0.1", Port = Server.Ports.First().BoundPort,
            Services = { "SkeletonService", "6DofService" },
        };

        /// <summary>
        /// Sends the person every 20 ms, with capture times 0, 0.02, 0.04 and so on, until the call
        /// is cancelled; each reply carries entity "3" named "Ann".
        /// </summary>
        public override async Task Register(OBDALIO.Core.Empty request, IServerStreamWriter<SkeletonReply> stream, ServerCallContext context)
        {
            for (int i = 0; !context.CancellationToken.IsCancellationRequested; i++)
            {
                await stream.WriteAsync(Reply(_person, i * 0.02, Vector3.zero, entityId: "3", entityName: "Ann"));
                await Task.Delay(20);
            }
        }

        class Markers : ObjectDetectionService.ObjectDetectionServiceBase
        {
            public override async Task Register(OBDALIO.Core.Empty request, IServerStreamWriter<ObjectDetectionReply> stream, ServerCallContext context)
            {
                while (!context.CancellationToken.IsCancellationRequested)
                {
                    // The same "red" marker, at (0,1,0), every 20 ms until the call is cancelled.
                    await stream.WriteAsync(Detection(("m", "red", Vector3.up)));
                    await Task.Delay(20);
                }
            }
        }

        public override Task<EntityDetectionStateMessage> GetEntityDetectionState(OBDALIO.Core.Empty request, ServerCallContext context) =>
            Task.FromResult(new EntityDetectionStateMessage { State = State });

        public override Task<OBDALIO.Core.Empty> SetEntityDetectionState(EntityDetectionStateMessage request, ServerCallContext context)
        {
            State = request.State;
            return Task.FromResult(new OBDALIO.Core.Empty());
        }

        public override Task<EntityListMessage> GetEntityRegistryList(OBDALIO.Core.Empty request, ServerCallContext context)
        {
            // Returns clones, so the reply shares no messages with the list that update and delete
            // change.
            lock (Entities) return Task.FromResult(new EntityListMessage { Entities = { Entities.Select(e => e.Clone()) } });
        }

        public override Task<OBDALIO.Core.Empty> UpdateEntityRegistry(EntityMessage request, ServerCallContext context)
        {
            // `Single` throws for an id not in the list, which fails the call.
            lock (Entities) Entities.Single(e => e.Id == request.Id).DisplayName = request.DisplayName;
            return Task.FromResult(new OBDALIO.Core.Empty());
        }

        public override Task<OBDALIO.Core.Empty> DeleteEntityRegistry(EntityMessage request, ServerCallContext context)
        {
            // Deleting an id that is not there changes nothing.
            lock (Entities) Entities.RemoveAll(e => e.Id == request.Id);
            return Task.FromResult(new OBDALIO.Core.Empty());
        }
    }

    // Runs the scene with the camera vision server registered.
    static void WithCvs(Action<Cvs, RegistrationClient> test)
    {
        Build();
        // Turning this on starts the service manager's connection; the test waits until it reports
        // connected.
        MainScene.ServiceManager.RunOMS = true;
        StepUntil(() => ServiceManager.IsConnected);
        var cvs = new Cvs();
        var registrar = new RegistrationClient(ServiceManager.Server.RegistrationServiceEndpoint);
        try
        {
            // Registration is not awaited. The wait below judges it by the service appearing on
            // the manager.
            _ = registrar.Register(cvs.Descriptor);
            StepUntil(() => ServiceManager.Server.FindService("SkeletonService") != null);
            test(cvs, registrar);
        }
        finally
        {
            // Runs even when the test body fails. The registrar is shut down and the service must
            // disappear before the server is killed, and the kill is stepped to completion.
            registrar.Shutdown();
            StepUntil(() => ServiceManager.Server.FindService("SkeletonService") == null);
            var killed = cvs.Server.KillAsync();
            StepUntil(() => killed.IsCompleted);
        }
    }

    [Fact]
    public void TheRegisteredServicesStreamsFeedTheConsumers()
    {
        // The second server is created outside `WithCvs`, so it is killed separately once that
        // returns.
        var echo = new Cvs("Echo");
        WithCvs((cvs, registrar) =>
        {
            // This device's own services serve again what it shows, so they are not read.
            var own = echo.Descriptor;
            // An id built from this device's identifier marks the components as this device's own,
            // so their stream must not be read.
            own.Id = SystemInfo.deviceUniqueIdentifier + "PicoCVS";
            _ = registrar.Register(own);
            StepUntil(() => ServiceManager.FindComponentsByService("SkeletonService").Length == 2);
            StepUntil(() => Consumer.Persons.Any() && MainScene.ObjectDetections.TrackedMarkers.Any());
            var person = Person("Streamed");
            Assert.Equal("3", person.LastSkeleton.skeletonReply.EntityId);
            // Waiting past capture time 0.1 means several streamed replies have been applied, not
            // just the first.
            StepUntil(() => person.LastSkeleton.CaptureTimestamp > 0.1);
            Near(person.RawPositions[8], Bone(person, HumanBodyBones.Hips).position);
            Near(Vector3.up, MainScene.ObjectDetections.TrackedMarkers.Single().transform.position);
            // Only the first server's person exists; the "Echo" person was never read.
            Assert.Equal(new[] { "Streamed" }, Consumer.Persons.Select(p => p.Id));
        });
        echo.Server.KillAsync().Wait();
        Takes.NoErrors();
    }

    [Fact]
    public void IdentificationRegistersRenamesAndForgetsEntitiesOnTheSkeletonService()
    {
        WithCvs((cvs, registrar) =>
        {
            var identification = MainScene.Identification;
            var box = MainScene.MessageBoxView;
            StepUntil(() => identification.IsIdentificationServiceAvailable);

            // Opening the menu lists the registered entities, not the lost ones (negative ids).
            identification.IdentificationMenuItemButton.onClick.Invoke();
            StepUntil(() => identification.ForgetEntityContainer.childCount > 0);
            // Only entity "3" is listed; the lost entity "−1" is left out.
            Assert.Equal(new[] { "3: Ann" }, identification.SetDisplayNameContainer.GetComponentsInChildren<Text>().Select(t => t.text));
            Assert.Equal("Start Registration", identification.ToggleRegistrationButton.GetComponentInChildren<Text>().text);

            // Start registration, confirmed: the service detects and the indicator shows it.
            identification.ToggleRegistrationButton.onClick.Invoke();
            StepUntil(() => box.gameObject.activeInHierarchy);
            box.OkButton.onClick.Invoke();
            StepUntil(() => identification.EntityRegistrationIndicator.activeSelf);
            Assert.Equal(EntityDetectionState.Detect, cvs.State);

            // Renaming goes through the message box's input field, and is complete once the
            // server's entity shows the new name.
            identification.SetDisplayNameContainer.GetComponentInChildren<Button>().onClick.Invoke();
            StepUntil(() => box.gameObject.activeInHierarchy);
            box.InputField.text = "Anna";
            box.OkButton.onClick.Invoke();
            StepUntil(() => cvs.Entities[0].DisplayName == "Anna");

            // Forgetting also asks for confirmation, and is complete once entity "3" is gone from
            // the server.
            identification.ForgetEntityContainer.GetComponentInChildren<Button>().onClick.Invoke();
            StepUntil(() => box.gameObject.activeInHierarchy);
            box.OkButton.onClick.Invoke();
            StepUntil(() => cvs.Entities.All(e => e.Id != "3"));
        });
        Takes.NoErrors();
    }

    [Fact]
    public void WithNoSkeletonServiceIdentificationIsOffAndSaysWhy()
    {
        Build();
        var identification = MainScene.Identification;
        identification.IdentificationMenuItemButton.onClick.Invoke();
        World.Step(2);
        // With no skeleton service, the registration button cannot be used and the rename trigger
        // is disabled.
        Assert.False(identification.ToggleRegistrationButton.interactable);
        Assert.False(identification.SetDisplayNameButton.GetComponent<UnityEngine.EventSystems.EventTrigger>().enabled);

        // Called directly, past the disabled button; after the confirmation, an error saying the
        // server is not connected is expected.
        identification.ToggleRegistration(EntityDetectionState.Detect).Wait();
        MainScene.MessageBoxView.OkButton.onClick.Invoke();
        World.Step(2);
        Assert.Contains(World.Errors, e => e.Contains("Failed to create a client, server is not connected."));
    }
}
