using System;
using System.Collections.Generic;
using System.Linq;
using OBDALIO.GRPC.OMS;
using OBDALIO.Grpc.Utilities;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using OMS.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static StandInServer;
using static World;

// The servers' watchdog panel, run in the main scene against watchdog stand-ins that register at the
// registration server's stand-in on 127.0.0.1 as observer clients.
public class WatchdogTests : IDisposable
{
    readonly List<StandInServer> _watchdogs = new List<StandInServer>();

    public WatchdogTests()
    {
        OmsSettings.DiscoveryPort = FreeUdpPort();
        foreach (var key in new[] { "KillAll", "ReviveAll", "StartAll", "StopAll" })
        {
            PlayerPrefs.DeleteKey($"OBDALIO.MocapStudio.Confirm.{key}.v1");
        }
    }

    public void Dispose()
    {
        World.StopServices();
        _watchdogs.ForEach(w => w.Dispose());
    }

    // The main scene, its registration server, and watchdogs ("name", options...) registered there, each with its row.
    void Start(params string[][] watchdogs)
    {
        World.Reset();
        // Awaits continue in frames, as in the program, not on the test runner's threads.
        PlayerLoopHost.InstallSynchronizationContext();
        MainScene.Build(new string[0]);
        World.Step(2);
        MainScene.ServiceManager.RunOMS = true;
        StepUntil(() => ServiceManager.IsConnected);
        foreach (var options in watchdogs)
        {
            // The first entry is the name and the rest are passed on, so {"Main", "--state",
            // "Running"} becomes --name Main --state Running.
            _watchdogs.Add(new StandInServer("WatchdogServer", new[] { "--name", options[0] }.Concat(options.Skip(1)).ToArray()));
        }
        // An empty status text means a row has no status yet, so both the row count and every
        // status are awaited.
        StepUntil(() => Rows().Length == watchdogs.Length && Rows().All(r => r.StatusText.text != ""));
    }

    static WatchdogView[] Rows() => MainScene.Watchdog.ContentRoot.GetComponentsInChildren<WatchdogView>();

    static WatchdogView Row(string name) => Rows().Single(r => r.NameText.text == name);

    // The status and the buttons shown, as "Status: Button, Button" (a disabled button in brackets).
    static string Shown(WatchdogView row) =>
        row.StatusText.text + ": " + string.Join(", ", new[] { row.RunButton, row.StopButton, row.ReviveButton, row.KillButton }
            .Where(b => b.gameObject.activeSelf).Select(b => b.interactable ? b.name : $"({b.name})"));

    static void Click(Button button)
    {
        // Invoking onClick bypasses the interactable flag, so this assertion checks only that the
        // button is shown.
        Assert.True(button.gameObject.activeInHierarchy, button.name + " is not shown");
        button.onClick.Invoke();
    }

    // ---- server watchdog panel ----

    [Fact]
    public void EachServerHasARowWhoseButtonsFollowItsStateAndTheAllButtonsAskFirst()
    {
        Start(new[] { "Main", "--state", "Running", "--shutdown-seconds", "0.3" }, new[] { "Second", "--state", "Dead", "--startup-seconds", "0.3" });
        var main = Row("Main");
        var second = Row("Second");
        Assert.Equal("Running: Stop, Kill", Shown(main));
        Assert.Equal("Dead: Revive", Shown(second));

        Click(second.ReviveButton);
        StepUntil(() => Shown(second) == "Idle: Run, Kill");
        Click(second.RunButton);
        StepUntil(() => Shown(second) == "Warming up…: (Stop), Kill");
        StepUntil(() => Shown(second) == "Running: Stop, Kill");
        Click(main.StopButton);
        StepUntil(() => Shown(main) == "Shutting down…: (Run), Kill");
        StepUntil(() => Shown(main) == "Idle: Run, Kill");

        // The all-buttons ask first, so the message box must be open before its OK is clicked.
        Click(MainScene.Watchdog.KillButton);
        Assert.True(MainScene.MessageBoxView.gameObject.activeSelf);
        Click(MainScene.MessageBoxView.OkButton);
        StepUntil(() => Shown(main) == "Dead: Revive" && Shown(second) == "Dead: Revive");
        Assert.True(World.Errors.Count == 0, string.Join(" | ", World.Errors));
    }

    // ---- rules ----

    [Fact]
    public void AConfirmationMutedOnOkIsSkippedButCancellingNeverMutesIt()
    {
        Start(new[] { "Main", "--state", "Running" });
        var box = MainScene.MessageBoxView;

        Click(MainScene.Watchdog.StopButton);
        // With the toggle on, Cancel must not mute anything, so the next Stop still opens the box.
        box.TriggerToggle.isOn = true;
        Click(box.CancelButton);
        Click(MainScene.Watchdog.StopButton);
        Assert.True(box.gameObject.activeSelf);
        box.TriggerToggle.isOn = true;
        Click(box.OkButton);
        StepUntil(() => Row("Main").StatusText.text == "Idle");

        // Only the Stop confirmation was muted, so Run still asks.
        Click(MainScene.Watchdog.RunButton);
        Assert.True(box.gameObject.activeSelf);
        Click(box.OkButton);
        StepUntil(() => Row("Main").StatusText.text == "Running");

        // Muted on OK earlier, this Stop runs with no box shown.
        Click(MainScene.Watchdog.StopButton);
        Assert.False(box.gameObject.activeSelf);
        StepUntil(() => Row("Main").StatusText.text == "Idle");
    }

    [Fact]
    public void AServerThatLeavesLosesItsRowAndOneThatDoesNotAnswerKeepsItsLastStatus()
    {
        Start(new[] { "Main" }, new[] { "Second" });
        var registrar = new RegistrationClient(ServiceManager.Server.RegistrationServiceEndpoint);
        try
        {
            // An observer is registered at a free port with nothing listening, so its status
            // requests fail.
            _ = registrar.Register(new ComponentDescriptor { Id = "Silent", Name = "Silent", Type = ComponentType.ObserverClient, Ip = "127.0.0.1", Port = NetworkUtils.GetFreeTcpPort() });
            _watchdogs[1].Dispose();
            StepUntil(() => Rows().Select(r => r.NameText.text).OrderBy(n => n).SequenceEqual(new[] { "Main", "Silent" }));
            StepUntil(() => World.Errors.Any(e => e.Contains("Failed to get status")));
            // Silent never answered, so its status stays empty, while Main keeps "Idle".
            Assert.Equal("", Row("Silent").StatusText.text);
            Assert.Equal("Idle", Row("Main").StatusText.text);
        }
        finally
        {
            registrar.Shutdown();
        }
    }
}
