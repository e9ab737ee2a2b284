using System;
using System.Threading;
using System.Threading.Tasks;
using OBDALIO;
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;
using OBDALIO.Unity.SDK;
using Grpc.Core;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The auto tune of one camera feed service: its name, what it reports and how far it is. Init
/// follows the service's progress stream until the view is destroyed.
/// </summary>
public class CameraAutoTuneProgressView : MonoBehaviour
{
    private CancellationTokenSource _cts;

    public Text NameText;
    public Text MessageText;
    public ProgressBarView ProgressBar;

    public event EventHandler OnModeChanged;

    public AutoTuneMode Mode { get; private set; }

    /// <summary>
    /// The service's client; null until Init.
    /// </summary>
    public CameraFeedService.CameraFeedServiceClient Client { get; private set; }

    public void Init(ComponentDescriptor component)
    {
        if (!this.AreFieldsAssigned(nameof(NameText), nameof(MessageText), nameof(ProgressBar)))
        {
            return;
        }

        _cts?.Cancel();
        _cts = new CancellationTokenSource();
        Client = component.CreateClient<CameraFeedService.CameraFeedServiceClient>();
        NameText.text = $"{component.Name} ({component.GetEndpoint()})";
        _ = FollowProgressAsync(Client, _cts.Token);
    }

    private async Task FollowProgressAsync(CameraFeedService.CameraFeedServiceClient client, CancellationToken cancellationToken)
    {
        try
        {
            using var call = client.GetAutoTuneProgress(new Empty(), cancellationToken: cancellationToken);
            while (await call.ResponseStream.MoveNext(cancellationToken))
            {
                var progress = call.ResponseStream.Current;
                await UnityThread.Invoke(() => Show(progress));
            }
        }
        catch (RpcException e) when (!cancellationToken.IsCancellationRequested)
        {
            this.LogWarning($"Lost the auto tune progress of {NameText.text}: {e.Status.Detail}");
        }
        catch (Exception e) when (e is RpcException || e is OperationCanceledException)
        {
        }
    }

    private void Show(AutoTuneProgress progress)
    {
        // The view may be gone by the time a message arrives.
        if (!this)
        {
            return;
        }

        MessageText.text = progress.Message;
        ProgressBar.Progress = (float)progress.Progress;
        if (Mode != progress.Mode)
        {
            Mode = progress.Mode;
            OnModeChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    private void OnDestroy()
    {
        _cts?.Cancel();
    }
}
