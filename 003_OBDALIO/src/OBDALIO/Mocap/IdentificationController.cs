/*
 * Runs a Unity menu that manages the entity registry of a remote skeleton service over gRPC.
 * Opening the menu turns the buttons on or off depending on whether the service can be reached. It
 * reads the detection state to label the toggle button and rebuilds two lists of per-entity
 * buttons, one for renaming and one for forgetting. While the component is enabled, a coroutine
 * polls the detection state and shows an indicator during registration. Each action looks up the
 * service, builds a fresh client and, after a MessageBox confirmation for rename, forget and
 * toggle, calls the service with the shared cancellation token that OnEnable replaces and
 * OnDisable cancels.
 */
using OBDALIO.Core;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OBDALIO.Mocap
{
    public class IdentificationController : MonoBehaviour
    {
        /// <summary>
        /// A cancellation source used for stop all coroutines and async tasks when the app is turned off.
        /// </summary>
        CancellationTokenSource _cts;
        public Button IdentificationMenuItemButton;
        public Button ToggleRegistrationButton;
        public Button SetDisplayNameButton;
        public RectTransform SetDisplayNameContainer;
        public Button ForgetEntityButton;
        public RectTransform ForgetEntityContainer;
        public Button ForgetAllEntitiesButton;
        public GameObject EntityRegistrationIndicator;
        public Button MenuItemPrefab;

        /// <summary>
        /// Try to retrieve the identification service endpoint from the ORS.
        /// </summary>
        public bool IsIdentificationServiceAvailable => GetSkeletonServiceComponent() != null;

        private void Start()
        {
            // Listeners are wired only when AreAllFieldsAssigned returns true; otherwise the menu
            // buttons stay inert, though OnEnable's polling coroutine still runs.
            if (!this.AreAllFieldsAssigned())
            {
                return;
            }
            IdentificationMenuItemButton.onClick.AddListener(OnIdentificationMenuItem_Open);
            ToggleRegistrationButton.onClick.AddListener(OnToggleRegistrationButton_Click);
            // SetDisplayNameButton and ForgetEntityButton get no click listener here; the
            // menu-open handler only toggles them and their EventTrigger components.
            ForgetAllEntitiesButton.onClick.AddListener(ForgetAllEntities);
        }

        /// <summary>
        /// Rebuilds the menu from the server every time it opens, so the lists and labels reflect
        /// the registry as it stands at that moment.
        /// </summary>
        private async void OnIdentificationMenuItem_Open()
        {
            var skeletonClient = GetClient();
            var isServiceAvailable = skeletonClient != null;
            // The chained assignment gives all four buttons the same interactable value in one
            // statement.
            ToggleRegistrationButton.interactable = SetDisplayNameButton.interactable = ForgetEntityButton.interactable = ForgetAllEntitiesButton.interactable = isServiceAvailable;
            // Either button may lack an EventTrigger, so the Unity truthiness check skips missing
            // components.
            foreach (var trigger in new[] { SetDisplayNameButton.GetComponent<EventTrigger>(), ForgetEntityButton.GetComponent<EventTrigger>() })
                if (trigger)
                    trigger.enabled = isServiceAvailable;

            // initial values
            var entityDetectionState = await GetDetectionState();
            var toggleRegistrationText = ToggleRegistrationButton.GetComponentInChildren<Text>(true);
            // GetDetectionState returns Idle when no client exists, so with the service
            // unreachable the label reads "Start Registration"; any other state leaves the label
            // text unchanged.
            switch (entityDetectionState)
            {
                case EntityDetectionState.Detect:
                    toggleRegistrationText.text = "Stop Registration"; break;
                case EntityDetectionState.Idle:
                    toggleRegistrationText.text = "Start Registration"; break;
            };
            if (isServiceAvailable)
            {
                // Old entity buttons are cleared first, so reopening the menu does not add a
                // second copy of each one.
                SetDisplayNameContainer.DestroyChildren();
                ForgetEntityContainer.DestroyChildren();
                var entities = await skeletonClient.GetEntityRegistryListAsync(new Empty(), cancellationToken: _cts.Token);
                foreach (var entity in entities.Entities)
                {
                    // Filter out non-textable IDs (lost and new entities)
                    if (int.TryParse(entity.Id, out var entityIntId) && entityIntId < 0)
                    {
                        // For example, Id "-3" is skipped, "7" is kept, and a non-numeric Id such
                        // as "abc" is also kept because TryParse fails.
                        continue;
                    }
                    // Set Display Name Buttons
                    var button1 = Instantiate(MenuItemPrefab, SetDisplayNameContainer);
                    button1.GetComponentInChildren<Text>().text = $"{entity.Id}: {entity.DisplayName}";
                    // Each foreach iteration has its own entity variable, so every button's lambda
                    // acts on the entity it was built for.
                    button1.onClick.AddListener(() => { SetEntityDisplayName(entity); });

                    // Forget Entity Buttons
                    var button2 = Instantiate(MenuItemPrefab, ForgetEntityContainer);
                    button2.GetComponentInChildren<Text>().text = $"{entity.Id}: {entity.DisplayName}";
                    button2.onClick.AddListener(() => { ForgetEntity(entity); });
                }
                // The count includes entities skipped by the filter, so a registry holding only
                // negative IDs still enables both buttons with empty lists.
                SetDisplayNameButton.interactable = entities.Entities.Count > 0;
                ForgetEntityButton.interactable = entities.Entities.Count > 0;
            }
        }

        /// <summary>
        /// Any earlier source is cancelled before it is replaced, so calls started in a previous
        /// enable period stop rather than run on.
        /// </summary>
        private void OnEnable()
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            StartCoroutine(DetectionStatePollingLoop());
        }

        private void OnDisable()
        {
            // Cancelling the token aborts pending gRPC calls. The source is left cancelled until
            // the next OnEnable, so calls made while disabled get an already-cancelled token.
            _cts?.Cancel();
            StopAllCoroutines();
        }

        private IEnumerator DetectionStatePollingLoop()
        {
            // The loop ends once OnDisable or OnEnable cancels the token, even if the coroutine
            // were not stopped directly.
            while (!_cts.IsCancellationRequested)
            {
                var wait = GetDetectionState();
                // The coroutine waits on the task instead of blocking, so polling never stalls the
                // main thread.
                yield return wait.WaitUntilCompleted();
                // A faulted request counts as inactive, and short-circuiting skips Result, which
                // would throw on a faulted task.
                var isRegistrationActive = !wait.IsFaulted && wait.Result == EntityDetectionState.Detect;
                // SetActive is called only when the value changes, avoiding redundant activation
                // calls every poll.
                if (EntityRegistrationIndicator.activeSelf != isRegistrationActive)
                {
                    EntityRegistrationIndicator.SetActive(isRegistrationActive);
                }
                // This 0.1 s pause plus the request time sets the interval, so polling runs at
                // most about ten times a second.
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Get the Skeleton Service component information from ORS.
        /// </summary>
        private ComponentDescriptor GetSkeletonServiceComponent()
        {
            // The null-conditional returns null when no server is known, which every caller treats
            // as the service being unavailable.
            return ServiceManager.Server?.FindService("SkeletonService");
        }

        /// <summary>
        /// Create a gRPC client.
        /// This is not a static member; we create a new one for every call, because the device can be rebooted during the connection session.
        /// </summary>
        private SkeletonService.SkeletonServiceClient GetClient()
        {
            var service = GetSkeletonServiceComponent();
            if (service == null)
            {
                return null;
            }

            // The client is made on every call, so it uses whatever address and port the server
            // reports right now; clients of one endpoint share its channel.
            return service.CreateClient<SkeletonService.SkeletonServiceClient>();
        }

        /// <summary>
        /// Reports Idle when no client can be made, so callers cannot tell "service missing" from
        /// "service idle".
        /// </summary>
        private async Task<EntityDetectionState> GetDetectionState()
        {
            var client = GetClient();
            if (client == null)
            {
                return EntityDetectionState.Idle;
            }
            // The call uses the shared token, so it is aborted when the component is disabled.
            var currentState = await client.GetEntityDetectionStateAsync(new Empty(), cancellationToken: _cts.Token);
            return currentState.State;
        }

        private void SetEntityDisplayName(EntityMessage entity)
        {
            SetEntityDisplayName(entity.Id, entity.DisplayName);
        }

        public void SetEntityDisplayName(string entityId, string entityDisplayName)
        {
            // The handler is built per call and captures the entity id and previous name for the
            // request and the log line.
            MessageBox.Show("Set Entity Display Name", $"Please type in the desired display name for EntityId: {entityId}:", args => SetEntityDisplayNameHandler(entityId, args, entityDisplayName), null, entityDisplayName, true, "Rename", "Cancel", "", null, "", MessageBox.Icons.Info);

            // The local function's parameters share the outer method's names and shadow them; it
            // builds its own client when the dialog answers rather than reusing one from before
            // the dialog opened.
            async void SetEntityDisplayNameHandler(string entityId, MessageBoxEventArgs args, string entityDisplayName)
            {
                var client = GetClient();
                if (client == null)
                {
                    this.LogError("Failed to rename the entity, server is not connected.");
                    return;
                }
                // The new name comes straight from the dialog's input field; the registry update
                // sends the id with this name.
                var newEntityDisplayName = args.InputFieldValue; //  MessageBoxEventArgs e => inputFieldValue
                await client.UpdateEntityRegistryAsync(new EntityMessage { Id = entityId, DisplayName = newEntityDisplayName }, cancellationToken: _cts.Token);
                this.Log($"Entity id: {entityId} was renamed from {entityDisplayName} to {newEntityDisplayName}");
            }
        }

        private void ForgetEntity(EntityMessage entity)
        {
            ForgetEntity(entity.Id, entity.DisplayName);
        }

        public void ForgetEntity(string entityId, string entityDisplayName)
        {
            // The dialog arguments are ignored; the handler only needs the id and name captured
            // here.
            MessageBox.Show("Forget Entity", $"Are you sure you want to delete the entity?\nEntity ID: {entityId}\nDisplay Name: {entityDisplayName}\n\nThis action is irreversible and cannot be undone.", args => ForgetEntityHandler(entityId, entityDisplayName), null, "", false, "Forget", "Cancel", "", null, "", MessageBox.Icons.Warning);

            async void ForgetEntityHandler(string entityId, string entityDisplayName)
            {
                var client = GetClient();
                if (client == null)
                {
                    this.LogError("Failed to forget the entity, server is not connected.");
                    return;
                }
                // Only the Id is sent; the display name is used just for the log message.
                await client.DeleteEntityRegistryAsync(new EntityMessage { Id = entityId }, cancellationToken: _cts.Token);
                this.Log($"Entity id: {entityId} Display Name: {entityDisplayName} was deleted.");
            }
        }

        private void ForgetAllEntities()
        {
            // Clears the whole registry with one ClearEntityRegistry call after confirmation; no
            // per-entity requests are made.
            MessageBox.Show("Forget All Entities", $"Are you sure you want to delete all entities?\n\nThis action is irreversible and cannot be undone.", async args =>
            {
                var client = GetClient();
                if (client == null)
                {
                    this.LogError("Failed to forget all entities, server is not connected.");
                    return;
                }
                await client.ClearEntityRegistryAsync(new Empty(), cancellationToken: _cts.Token);
                this.Log($"All Entities were deleted.");
            }, null, "", false, "Forget All", "Cancel", "", null, "", MessageBox.Icons.Warning);
        }

        public async Task StartRegistration()
        {
            await ToggleRegistration(EntityDetectionState.Detect);
        }

        public async Task StopRegistration()
        {
            await ToggleRegistration(EntityDetectionState.Idle);
        }

        /// <summary>
        /// Reads the state before asking for confirmation, then after the set call reads it again
        /// to check that the server actually switched.
        /// </summary>
        public async Task ToggleRegistration(EntityDetectionState desiredState)
        {
            var action = desiredState == EntityDetectionState.Detect ? "Start" : "Stop";
            var title = $"{action} Entity Registration";
            // For example, asking for Detect while the server already reports Detect shows "Unable
            // to Start new registration session" and stops without a dialog.
            var currentState = await GetDetectionState();
            if (currentState == desiredState)
            {
                var errorMessageAlreadyInSpecificState = $"Unable to {action} new registration session.\nEntity registration state: {currentState}. ";
                MessageBox.ShowError(title, errorMessageAlreadyInSpecificState);
                this.LogError(errorMessageAlreadyInSpecificState);
                return;
            }
            MessageBox.Show(title, $"Are you sure you want to {action} entity registration process?", async args =>
            {
                var client = GetClient();
                if (client == null)
                {
                    var errorMessageNullClient = "Failed to create a client, server is not connected.";
                    MessageBox.ShowError(title, errorMessageNullClient);
                    this.LogError(errorMessageNullClient);
                    return;
                }
                await client.SetEntityDetectionStateAsync(new EntityDetectionStateMessage { State = desiredState }, cancellationToken: _cts.Token);
                // The reassigned currentState is the variable captured from the enclosing method;
                // a mismatch after the set call is reported as an unresponsive server.
                currentState = await GetDetectionState();
                if (currentState == desiredState)
                {
                    this.Log($"Entity registration {action}, Mode: {currentState.ToString()}");
                }
                else
                {
                    var errorMessageNotResponsive = $"Failed to {action} registration, server is not responsive.";
                    MessageBox.ShowError(title, errorMessageNotResponsive);
                    this.LogError(errorMessageNotResponsive);
                }
            }, null, "", false, action, "Cancel", "", null, "", MessageBox.Icons.Warning);
        }

        /// <summary>
        /// Chooses the opposite of the current state, so one button both starts and stops
        /// registration; each branch still goes through ToggleRegistration's check and
        /// confirmation.
        /// </summary>
        public async void OnToggleRegistrationButton_Click()
        {
            var state = await GetDetectionState();
            switch (state)
            {
                case EntityDetectionState.Detect:
                    await StopRegistration();
                    break;
                case EntityDetectionState.Idle:
                    await StartRegistration();
                    break;
                // Any state other than Detect or Idle is only logged, and no request is sent.
                default:
                    this.LogError($"Could not toggle registration. Service is in unknown state: {state}.");
                    break;
            }
        }
    }
}
