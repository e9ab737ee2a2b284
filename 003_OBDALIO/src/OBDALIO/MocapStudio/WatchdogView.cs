/*
 * Drives a Unity UI panel for one remote watchdog reached over gRPC. Initialize opens a channel to
 * the endpoint, fills the name and address labels, tints the four action buttons with the
 * controller's colors and wires their clicks. Each click handler sends one command, logs the
 * reply's success flag and message, then calls UpdateStatusAsync to fetch and show the new state.
 * ApplyStatus maps the reported process and system states onto the status label, the status image
 * color, and which buttons are shown and clickable. Initialize must run before any status or click
 * call, because the client and controller stay null until then.
 */
using System.Threading.Tasks;
using OBDALIO.GRPC.Watchdog;
using OBDALIO.Unity.SDK;
using Grpc.Core;
using UnityEngine;
using UnityEngine.UI;
using WatchdogService = OBDALIO.GRPC.Watchdog.WatchdogService;

namespace OBDALIO.MocapStudio
{
    public class WatchdogView : MonoBehaviour
    {
        [Header("Identity UI")]
        public Text NameText;
        public Text IPText;
    
        [Header("Status UI")]
        public Text StatusText;
        public Image StatusImage;
    
        [Header("Action Buttons")]
        public Button KillButton;
        public Button ReviveButton;
        public Button RunButton;
        public Button StopButton;
    
        private string _endpoint;
        /// <summary>
        /// Source of every color used here; ApplyButtonColors and ApplyStatus both read it, so it
        /// must be set before either runs.
        /// </summary>
        private WatchdogController _controller;

        /// <summary>
        /// Created in Initialize; every remote call in this class goes through this client.
        /// </summary>
        private WatchdogService.WatchdogServiceClient _client;
    
        public void Initialize(string name,string endpoint, WatchdogController controller)
        {
            _endpoint = endpoint;
            _controller = controller;
            // ChannelCredentials.Insecure makes the channel use plaintext gRPC without TLS; the
            // endpoint string is used directly as the channel target.
            var channel = new Channel(endpoint, ChannelCredentials.Insecure);
            _client = new WatchdogService.WatchdogServiceClient(channel);
            NameText.text = name;
            IPText.text = endpoint;
            ApplyButtonColors();
            HookEvents();
        }
        
        private void ApplyButtonColors()
        {
            // These null checks cover only the coloring; HookEvents and ApplyStatus use the same
            // four buttons without checks, so all four must be assigned.
            if (ReviveButton != null) ReviveButton.GetComponent<Image>().color = _controller.ReviveColor;
            if (KillButton   != null) KillButton  .GetComponent<Image>().color = _controller.KillColor;
            if (RunButton    != null) RunButton   .GetComponent<Image>().color = _controller.RunColor;
            if (StopButton   != null) StopButton  .GetComponent<Image>().color = _controller.StopColor;
        }
        
        
        /// <summary>
        /// Any failure, such as an unreachable endpoint, is caught and logged here, and the panel
        /// keeps showing its previous state.
        /// </summary>
        public async Task UpdateStatusAsync()
        {
            try
            {
                var reply = await _client.GetStatusAsync(new GetStatusRequest());
                ApplyStatus(reply);
                this.Log($"[{_endpoint}] Status: {reply.SystemState} / {reply.ProcessState}");
            }
            catch (System.Exception ex)
            {
                this.LogError($"[{_endpoint}] Failed to get status: {ex.Message}");
            }
        }

        private void ApplyStatus(GetStatusResponse response)
        {
            // When UnityThread reports that an invoke is required, the method hands itself the
            // same response through UnityThread.Invoke and returns, so the UI changes below run
            // only on the path where it is not required.
            if (UnityThread.InvokeRequired)
            {
                UnityThread.Invoke(() => ApplyStatus(response));
                return;
            }
            
            // Every flag starts false, so a button that no branch sets ends up hidden and not
            // clickable.
            bool showRun = false, runInteractable = false;
            bool showStop = false, stopInteractable = false;
            bool showRevive = false, reviveInteractable = false;
            bool showKill = false, killInteractable = false;
            
            // A dead process takes priority over the system state: Dead with Running still shows
            // "Dead" and offers only Revive.
            if (response.ProcessState == ProcessState.Dead)
            {
                StatusText.text = "Dead";
                StatusImage.color = _controller.KillColor;
                // only Revive
                showRevive = true; reviveInteractable = true;
            }
            else
            {
                // Whenever the process is alive, Kill is shown and clickable, whatever the system
                // state.
                showKill = true; killInteractable = true;
                switch (response.SystemState)
                {
                    // Off and Error share the idle view, which offers Run.
                    case SystemState.Off:
                    case SystemState.Error:
                        StatusText.text = "Idle";
                        StatusImage.color = _controller.ReviveColor;
                        showRun = true;  runInteractable  = true;
                        break;
                    case SystemState.Running:
                        StatusText.text = "Running";
                        StatusImage.color = _controller.RunColor;
                        showStop = true; stopInteractable = true;
                        break;
                    // Stop is shown but not clickable while the system starts up, and Run stays
                    // hidden.
                    case SystemState.StartingUp:
                        StatusText.text = "Warming up…";
                        StatusImage.color = _controller.RunColor;
                        showStop = true; stopInteractable = false;
                        break;
                    case SystemState.ShuttingDown:
                        StatusText.text = "Shutting down…";
                        StatusImage.color = _controller.StopColor;
                        // While shutting down, Run is shown but not clickable.
                        showRun = true;  runInteractable  = false;
                        break;
                    // Any other state leaves only Kill visible.
                    default:
                        StatusText.text = "Unexpected state";
                        StatusImage.color = _controller.StopColor;
                        break;
                }
            }
            
            // now update each button exactly once
            RunButton  .SetGameObjectActive(showRun);
            // Interactable is assigned only when it differs from the flag, so an unchanged button
            // is not written again.
            if (RunButton.interactable   != runInteractable)   RunButton.interactable   = runInteractable;
            StopButton  .SetGameObjectActive(showStop);
            if (StopButton.interactable  != stopInteractable)  StopButton.interactable  = stopInteractable;
            ReviveButton.SetGameObjectActive(showRevive);
            if (ReviveButton.interactable!= reviveInteractable)ReviveButton.interactable= reviveInteractable;
            KillButton  .SetGameObjectActive(showKill);
            if (KillButton.interactable  != killInteractable)  KillButton.interactable  = killInteractable;
        }

        private void HookEvents()
        {
            // AddListener appends rather than replaces, so a second Initialize call would register
            // each handler twice and send each command twice per click.
            KillButton.onClick.AddListener(OnKillClicked);
            ReviveButton.onClick.AddListener(OnReviveClicked);
            RunButton.onClick.AddListener(OnRunClicked);
            StopButton.onClick.AddListener(OnStopClicked);
        }

        /// <summary>
        /// As an async void handler, the method has no caller that can observe an exception, so the
        /// whole body sits in try/catch. Force is always true for this request.
        /// </summary>
        public async void OnKillClicked()
        {
            try
            {
                var result = await _client.KillProcessAsync(new KillProcessRequest 
                    { Force = true });
                this.Log($"[{_endpoint}] Kill: {result.Success} - {result.Message}");
                // The refresh runs only after the command reply arrives; if the refresh fails,
                // UpdateStatusAsync logs it itself and the kill is still logged above.
                await UpdateStatusAsync();
            }
            catch (System.Exception ex)
            {
                this.LogError($"[{_endpoint}] Kill failed: {ex.Message}");
            }
        }

        public async void OnReviveClicked()
        {
            try
            {
                var result = await _client.ReviveProcessAsync(new ReviveProcessRequest());
                this.Log($"[{_endpoint}] Revive: {result.Success} - {result.Message}");
                await UpdateStatusAsync();
            }
            catch (System.Exception ex)
            {
                this.LogError($"[{_endpoint}] Revive failed: {ex.Message}");
            }
        }
    
        public async void OnRunClicked()
        {
            try
            {
                var result = await _client.StartSystemAsync(new StartSystemRequest());
                this.Log($"[{_endpoint}] Run: {result.Success} - {result.Message}");
                await UpdateStatusAsync();
            }
            catch (System.Exception ex)
            {
                this.LogError($"[{_endpoint}] Run failed: {ex.Message}");
            }
        }

        public async void OnStopClicked()
        {
            try
            {
                var result = await _client.StopSystemAsync(new StopSystemRequest());
                this.Log($"[{_endpoint}] Stop: {result.Success} - {result.Message}");
                await UpdateStatusAsync();
            }
            catch (System.Exception ex)
            {
                this.LogError($"[{_endpoint}] Stop failed: {ex.Message}");
            }
        }

        /// <summary>
        /// HookEvents does not attach this handler, so it runs only when something else calls it;
        /// it follows the same send, log and refresh pattern as the others.
        /// </summary>
        public async void OnRestartClicked()
        {
            try
            {
                var result = await _client.RestartSystemAsync(new RestartSystemRequest());
                this.Log($"[{_endpoint}] Restart: {result.Success} - {result.Message}");
                await UpdateStatusAsync();
            }
            catch (System.Exception ex)
            {
                this.LogError($"[{_endpoint}] Restart failed: {ex.Message}");
            }
        }
    }
}
