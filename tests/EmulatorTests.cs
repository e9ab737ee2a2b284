/*
 * Tests the services status bar and the in-process camera vision server emulator in the main
 * scene. Each test uses a discovery port of its own and stops the emulator and services on
 * dispose. PlayAndRunEmulator builds the scene with a written walk take, waits for playback, and
 * starts the emulator by double-clicking the CVS indicator and confirming. The tests then read the
 * emulator's gRPC skeleton stream, or use identification and registration through the
 * identification menu, stepping the world until each expected state appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;
using OBDALIO.Unity.SDK;
using OMS.Core;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Takes;
using static World;

// The services bar, the in-process camera vision server emulator serving a played take and entity
// identification through it, in the main scene, with the registration server run locally on a
// discovery port of each test's own.
public class EmulatorTests : IDisposable
{
    public EmulatorTests()
    {
        // Each test instance gets its own discovery port, so servers run by one test are not found
        // by another.
        World.UseOwnDiscoveryPort();
    }

    // The emulator and the registration server are stopped, so that none is left for the next test's world.
    public void Dispose()
    {
        // The emulator is stopped before the registration services.
        World.StopEmulator();
        World.StopServices();
    }

    static void Confirm(string caption)
    {
        var box = MainScene.MessageBoxView;
        // The box's caption is checked before its OK is pressed, so the wrong box fails the test.
        Assert.Equal(caption, box.CaptionText.text);
        box.OkButton.onClick.Invoke();
    }

    // Plays a take of a walker identified as entity E1 "Ann", then runs the emulator from the services bar.
    static void PlayAndRunEmulator()
    {
        World.Reset();
        MainScene.Build(new[] { Write(Walk(61, entityId: "E1", entityName: "Ann")) });
        StepUntil(() => MainScene.Player._isPlaying);
        // A double-click on the CVS indicator asks, through the message box, whether to run the
        // local CVS.
        World.DoubleClick(MainScene.ServicesBar.CvsIndicator);
        Confirm("Run Local CVS");
        StepUntil(() => ServiceManager.IsCvsConnected);
    }

    // ---- service status bar ----

    [Fact]
    public void TheBarSearchesUntilALocalRegistrationServerIsRun()
    {
        World.Reset();
        MainScene.Build(new string[0]);
        World.Step(2);
        var bar = MainScene.ServicesBar;
        // The true argument finds the address text even when it is inactive.
        var address = bar.RegistrationServiceAddressButton.GetComponentInChildren<TextMeshProUGUI>(true);
        Assert.False(bar.OmsIndicator.IsOn);
        Assert.StartsWith("Searching", address.text);

        World.DoubleClick(bar.OmsIndicator);
        Confirm("Run Local OMS");
        StepUntil(() => bar.OmsIndicator.IsOn);
        World.Step();
        // Once the local registration server runs, its address shows underlined, while the main
        // server is still being searched for.
        Assert.Equal("<u>127.0.0.1</u>", address.text);
        Assert.True(bar.OmsIndicator.transform.Find("On").gameObject.activeSelf);
        Assert.StartsWith("Searching", bar.MainServerAddressLabel.text);
        NoErrors();
    }

    // ---- in-process CVS emulator ----

    [Fact]
    public void TheEmulatorRegistersAndStreamsThePlayedTakeToAClient()
    {
        PlayAndRunEmulator();
        var bar = MainScene.ServicesBar;
        World.Step();
        Assert.True(bar.CvsIndicator.IsOn);
        Assert.Equal("127.0.0.1", bar.MainServerAddressLabel.text);
        Assert.Contains(MainScene.PropertyGrid.Items, i => i is EmulatorSettings);

        // Exactly one main server component is expected, and it must offer SkeletonService.
        var component = ServiceManager.GetMainServerComponents().Single();
        Assert.Contains("SkeletonService", component.Services);
        var channel = new Channel(component.GetEndpoint(), ChannelCredentials.Insecure);
        try
        {
            // The stream read gives up after twenty seconds.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            using var call = new SkeletonService.SkeletonServiceClient(channel).Register(new Empty(), cancellationToken: cts.Token);
            var replies = new List<SkeletonReply>();
            var reading = Task.Run(async () =>
            {
                // Stops after five replies, or earlier if the stream ends; each MoveNext waits for
                // the emulator's next reply.
                while (replies.Count < 5 && await call.ResponseStream.MoveNext(cts.Token))
                {
                    // The reply list is added to from the reading task while the test thread reads
                    // it afterwards.
                    lock (replies) replies.Add(call.ResponseStream.Current);
                }
            });
            // The world keeps stepping while the task reads, so the played take goes on advancing.
            StepUntil(() => reading.IsCompleted);
            Assert.True(reading.IsCompletedSuccessfully, reading.Exception?.ToString());
            Assert.All(replies, r => Assert.Equal("1", r.Id));
            Assert.Equal(25, replies[0].Positions.Count);
            // More than one distinct capture time shows that the replies follow playback rather
            // than repeating one frame.
            Assert.True(replies.Select(r => r.CaptureTime).Distinct().Count() > 1);
        NoErrors();
        }
        finally
        {
            // The channel is shut down even when an assertion fails.
            channel.ShutdownAsync().Wait();
        }
    }

    // ---- entity identification ----

    [Fact]
    public void IdentificationThroughTheEmulatorRenamesTheTakesEntity()
    {
        PlayAndRunEmulator();
        var identification = MainScene.Identification;
        var box = MainScene.MessageBoxView;
        StepUntil(() => identification.IsIdentificationServiceAvailable);

        identification.IdentificationMenuItemButton.onClick.Invoke();
        StepUntil(() => identification.SetDisplayNameContainer.childCount > 0);
        // The identification list shows the take's one entity as "id: name".
        Assert.Equal(new[] { "E1: Ann" }, identification.SetDisplayNameContainer.GetComponentsInChildren<Text>().Select(t => t.text));

        identification.SetDisplayNameContainer.GetComponentInChildren<Button>().onClick.Invoke();
        StepUntil(() => box.gameObject.activeInHierarchy);
        box.InputField.text = "Anna";
        box.OkButton.onClick.Invoke();
        // The played take's skeletons carry the new name, so the person shows it from the next frame.
        var skeletons = MainScene.Player.CurrentAnimation.Skeletons;
        // The rename reaches every skeleton of the played take and then the person shown in the
        // scene.
        StepUntil(() => skeletons.All(s => s.skeletonReply.EntityDisplayName == "Anna"));
        StepUntil(() => MainScene.Skeletons.Persons.Single().LastSkeleton.skeletonReply.EntityDisplayName == "Anna");
        NoErrors();
    }

    [Fact]
    public void RegistrationStartsAndStopsOnTheEmulator()
    {
        PlayAndRunEmulator();
        var identification = MainScene.Identification;
        var toggle = identification.ToggleRegistrationButton.GetComponentInChildren<Text>();
        StepUntil(() => identification.IsIdentificationServiceAvailable);

        // Runs twice: first starting registration, then stopping it, each confirmed in the box.
        foreach (var (action, registering) in new[] { ("Start", true), ("Stop", false) })
        {
            identification.IdentificationMenuItemButton.onClick.Invoke();
            StepUntil(() => toggle.text == action + " Registration");
            identification.ToggleRegistrationButton.onClick.Invoke();
            StepUntil(() => MainScene.MessageBoxView.gameObject.activeInHierarchy);
            Confirm(action + " Entity Registration");
            // Waits for the registration indicator to match the action just confirmed.
            StepUntil(() => identification.EntityRegistrationIndicator.activeSelf == registering);
        }
        NoErrors();
    }
}
