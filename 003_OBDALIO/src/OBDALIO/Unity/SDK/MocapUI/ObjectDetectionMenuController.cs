/*
 * Drives a menu for tracked objects held by an object detection service reached over gRPC. Opening
 * the menu asks the service for its objects and rebuilds the Edit and Delete submenus with one
 * button per object. Add and Edit hand a TrackedObjectDefinition and a mode to the registration
 * toolbar; when the toolbar raises OnEndEdit, the result goes to the service as an undoable
 * action. Delete and Clear ask for confirmation first and then run the same kind of action.
 * OnEnable creates the nested client and wires the listeners, OnDisable cancels its pending calls
 * and unwires them, and Start appends FBX models from persistent storage to the consumer's
 * prefabs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;
using OBDALIO.MocapStudio;
using OBDALIO.MocapUI;
using Battlehub.RTSaveLoad2.Interface;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Extension = OBDALIO.MocapStudio.Extension;

namespace OBDALIO.Unity.SDK.MocapUI
{
    public class ObjectDetectionMenuController : MonoBehaviour
    {
        /// <summary>
        /// Created in OnEnable, then disposed and set to null in OnDisable. Disposing cancels its
        /// token, which every request made through this instance shares.
        /// </summary>
        private ObjectDetectionClient _client;

        [Header("General")] public Button MenuItemPrefab;
        public Button ObjectDetectionMenuItem;

        public ObjectDetectionRegistrationToolbarController ToolbarController;

        /// <summary>
        /// Read from the Edit and Delete items in OnEnable. OnMenu_Opened turns them on and off
        /// together with those items' interactable flag.
        /// </summary>
        private EventTrigger _editEventTrigger;
        private EventTrigger _deleteEventTrigger;

        [Header("Add")] public Button AddTrackedObjectMenuItem;

        [Header("Edit")] public Button EditTrackedObjectMenuItem;
        public RectTransform EditTrackedObjectContainer;


        [Header("Delete")] public Button DeleteTrackedObjectMenuItem;
        public RectTransform DeleteTrackedObjectContainer;

        [Header("Clear")] public Button ClearAllTrackedObjectsMenuItem;

        /// <summary>
        /// Every item starts disabled. Add and Clear become usable only while the service is online
        /// and no add or edit is in progress on the toolbar. Edit and Delete become usable only
        /// when the service returns at least one object. On an empty result the old child buttons
        /// are not destroyed, but both parent items stay non-interactable.
        /// </summary>
        private async Task OnMenu_Opened()
        {
            var isServiceOnline = _client.IsServiceOnline;
            var isToolbarEnabled = ToolbarController.enabled;

            AddTrackedObjectMenuItem.interactable = isServiceOnline && !isToolbarEnabled;
            ClearAllTrackedObjectsMenuItem.interactable = isServiceOnline && !isToolbarEnabled;

            EditTrackedObjectMenuItem.interactable = false;
            DeleteTrackedObjectMenuItem.interactable = false;

            _editEventTrigger.enabled = false;
            _deleteEventTrigger.enabled = false;

            if (isServiceOnline && !isToolbarEnabled)
            {
                var trackedObjects = await _client.GetTrackedObjects();
                if (trackedObjects.Any())
                {
                    EditTrackedObjectMenuItem.interactable = true;
                    DeleteTrackedObjectMenuItem.interactable = true;

                    _editEventTrigger.enabled = true;
                    _deleteEventTrigger.enabled = true;

                    // Both containers are emptied before the rebuild, so opening the menu again
                    // does not stack duplicate buttons.
                    EditTrackedObjectContainer.DestroyChildren();
                    DeleteTrackedObjectContainer.DestroyChildren();

                    foreach (var trackedObject in trackedObjects)
                    {
                        var editMenuItem =
                            Instantiate(MenuItemPrefab, EditTrackedObjectContainer.transform);
                        editMenuItem.name = $"Edit {trackedObject.Name}";
                        editMenuItem.SetAllTexts(trackedObject.Name);
                        // Each pass of the foreach has its own trackedObject variable, so each
                        // button's lambda acts on its own definition.
                        editMenuItem.onClick.AddListener(async () => await OnEditTrackedObject_Click(trackedObject));

                        var deleteMenuItem = Instantiate(MenuItemPrefab, DeleteTrackedObjectContainer.transform);
                        deleteMenuItem.name = $"Delete {trackedObject.Name}";
                        deleteMenuItem.SetAllTexts(trackedObject.Name);
                        deleteMenuItem.onClick.AddListener(() => OnDeleteTrackedObject_Click(trackedObject));
                    }
                }
            }
        }

        private void OnAddTrackedObject_Click()
        {
            // This uses Unity's bool conversion on the instance, which is false when it is missing
            // or destroyed.
            if (!Singleton<ObjectDetectionConsumer>.Instance)
            {
                this.LogError("Object detection consumer could not be found.");
                return;
            }

            var prefabs = Singleton<ObjectDetectionConsumer>.Instance.Prefabs;
            if (prefabs.Length == 0)
            {
                this.LogError("Object detection consumer models array is empty.");
                return;                
            }

            var trackedMarkers = Singleton<ObjectDetectionConsumer>.Instance.TrackedMarkers;
            // Only markers whose position has a magnitude under 1 count. For example, (0.5, 0.5,
            // 0) has a magnitude of about 0.71 and counts, while (1, 0, 0) does not. These markers
            // serve only as a precondition and are not passed on.
            var notMovingMarkers = trackedMarkers.Where(m => m.Position.magnitude < 1).ToArray();
            if (notMovingMarkers.Length == 0)
            {
                this.LogError("Not sufficient markers detected.");
                return;
            }

            // The placeholder uses the first prefab's name as its model. The definition actually
            // submitted is the one returned by ToolbarController.GetValue in OnToolbar_EndEdit.
            var trackedObject = new TrackedObjectDefinition()
            {
                Enabled = true,
                Name = "Untitled",
                ModelName = prefabs[0].name
            };

            ToolbarController.TrackedObjectDefinition = trackedObject;
            ToolbarController.Mode = ObjectDetectionRegistrationToolbarController.Modes.Add;

            // The toolbar is enabled last, after its definition and mode are set.
            ToolbarController.enabled = true;
        }

        /// <summary>
        /// The definition passed here is the one returned by the service. OnToolbar_EndEdit later
        /// clones it as the value that undo restores.
        /// </summary>
        private async Task OnEditTrackedObject_Click(TrackedObjectDefinition trackedObject)
        {
            ToolbarController.TrackedObjectDefinition = trackedObject;
            ToolbarController.Mode = ObjectDetectionRegistrationToolbarController.Modes.Edit;

            ToolbarController.enabled = true;

            NotificationController.Show("Edit Tracked Object", "Edit Tracked Object", NotificationIcon.Info);

            await Task.Delay(10);
        }

        private void OnDeleteTrackedObject_Click(TrackedObjectDefinition trackedObject)
        {
            MessageBox.Show($"Delete {trackedObject.Name}",
                $"Are you sure you want to delete {trackedObject.Name}?",
                e =>
                {
                    // The action removes the object and the undo adds back the same definition
                    // that was captured when the menu was built.
                    UndoManager.Execute($"Delete {trackedObject.Name}", 
                        async () => await _client?.Remove(trackedObject), 
                        async () => await _client?.Add(trackedObject));
                }, null, "", false, "Delete", "<b>C</b>ancel", "", null, "", MessageBox.Icons.Warning);
        }

        private void OnClearTrackedObjects_Click()
        {
            MessageBox.Show("Clear Tracked Objects", $"Are you sure you want to delete all tracked objects?",
                async e =>
                {
                    // The current list is taken before clearing so the undo can re-add it with
                    // AddRange. When the service is offline, GetTrackedObjects returns an empty
                    // array.
                    var trackedObjects = await _client?.GetTrackedObjects();
                    UndoManager.Execute("Clear Tracked Objects", async () => await _client?.Clear(), async () => await _client?.AddRange(trackedObjects));
                }, null, "", false, "Delete", "<b>C</b>ancel", "", null, "", MessageBox.Icons.Warning);
        }
        
        /// <summary>
        /// Loaded models are deactivated and parented under this object, then appended after the
        /// prefabs already present. Because existing prefabs stay first, prefabs[0] in
        /// OnAddTrackedObject_Click does not change. Null entries are skipped in the loop and are
        /// not appended to the array.
        /// </summary>
        private void LoadPersistentFbxPrefabs()
        {
            this.Log("Loading FBX models from persistent storage...");

            var loadedFbxModels = PersistentModelStore.LoadAllFbxModels();
            this.Log($"Found {loadedFbxModels.Length} persistent FBX model(s).");

            // Add them to the scene as disabled GameObjects
            for (var i = 0; i < loadedFbxModels.Length; i++)
            {
                var obj = loadedFbxModels[i];

                if (obj == null)
                {
                    this.LogWarning("Encountered null GameObject during FBX loading. Skipping.");
                    continue;
                }

                // Ensure it's disabled and parented correctly
                obj.SetGameObjectActive(false);
                // Passing false keeps the model's local position, rotation and scale relative to
                // its new parent.
                obj.transform.SetParent(transform, false);

                this.Log($"Imported and deactivated FBX object: '{obj.name}'.");
            }

            // Append to ObjectDetectionConsumer's Prefabs array
            var allPrefabsList = new System.Collections.Generic.List<GameObject>(ObjectDetectionConsumer.Instance.Prefabs);
            allPrefabsList.AddRange(loadedFbxModels.Where(m => m != null));
            ObjectDetectionConsumer.Instance.Prefabs = allPrefabsList.ToArray();

            this.Log("Persistent FBX models successfully added to ObjectDetectionConsumer.Prefabs.");
        }

        private void OnToolbar_CancelEdit()
        {
            ToolbarController.enabled = false;
            NotificationController.Show("Add/Edit Tracked Object", "Cancelled by the user.", NotificationIcon.Warning);
        }

        private void OnToolbar_EndEdit()
        {
            // Both values are cloned, so later changes to the toolbar's objects do not alter what
            // the do and undo delegates send. In Add mode the undo removes newValue, and Remove
            // sends only the name. In Edit mode the undo sends the pre-edit clone back through
            // Update.
            var oldValue = ToolbarController.TrackedObjectDefinition.Clone();
            var newValue = ToolbarController.GetValue().Clone();

            switch (ToolbarController.Mode)
            {
                case ObjectDetectionRegistrationToolbarController.Modes.Add:
                    UndoManager.Execute("Add Tracked Object", async () => await _client.Add(newValue), async () => await _client.Remove(newValue));
                    break;

                case ObjectDetectionRegistrationToolbarController.Modes.Edit:
                    UndoManager.Execute("Edit Tracked Object", async () => await _client.Update(newValue), async () => await _client.Update(oldValue));
                    break;

                default:
                    this.LogError($"Undefined mode: {ToolbarController.Mode}");
                    break;
            }

            // The toolbar is closed whatever the mode, including after the undefined-mode error.
            ToolbarController.enabled = false;
        }

        private void OnEnable()
        {
            // If this check fails, nothing is wired and _client stays null.
            if (!this.AreAllFieldsAssigned())
                return;

            ToolbarController.enabled = false;
            ToolbarController.OnDisable();

            _editEventTrigger = EditTrackedObjectMenuItem.GetComponent<EventTrigger>();
            _deleteEventTrigger = DeleteTrackedObjectMenuItem.GetComponent<EventTrigger>();

            _client = new ObjectDetectionClient();

            // The async lambda awaits OnMenu_Opened inside the listener, which returns void.
            ObjectDetectionMenuItem.onClick.AddListener(async () => await OnMenu_Opened());
            AddTrackedObjectMenuItem.onClick.AddListener(OnAddTrackedObject_Click);
            ClearAllTrackedObjectsMenuItem.onClick.AddListener(OnClearTrackedObjects_Click);

            ToolbarController.OnEndEdit.AddListener(OnToolbar_EndEdit);
            ToolbarController.OnCancelEdit.AddListener(OnToolbar_CancelEdit);
        }

        private void OnDisable()
        {
            // The client is released before the field check, so its calls are cancelled even when
            // the fields are incomplete.
            _client?.Dispose();
            _client = null;

            if (!this.AreAllFieldsAssigned())
                return;

            ToolbarController.enabled = false;
            ToolbarController.OnDisable();

            // RemoveAllListeners clears every listener on these buttons, not only the ones added
            // in OnEnable. The toolbar events are removed one by one instead.
            ObjectDetectionMenuItem.onClick.RemoveAllListeners();

            AddTrackedObjectMenuItem.onClick.RemoveAllListeners();
            ClearAllTrackedObjectsMenuItem.onClick.RemoveAllListeners();

            ToolbarController.OnEndEdit.RemoveListener(OnToolbar_EndEdit);
            ToolbarController.OnCancelEdit.RemoveListener(OnToolbar_CancelEdit);
        }

        private void Start()
        {
            if (!this.AreAllFieldsAssigned())
                return;

            // Start runs after OnEnable, so the consumer's prefabs already include these models
            // when the menu is first used.
            LoadPersistentFbxPrefabs();
        }

        private class ObjectDetectionClient
        {
            /// <summary>
            /// One token source serves every request from this instance. Because OnEnable creates a
            /// fresh client, re-enabling starts with a token that is not cancelled.
            /// </summary>
            private CancellationTokenSource _cts;

            public ObjectDetectionClient()
            {
                _cts = new CancellationTokenSource();
            }

            /// <summary>
            /// The finalizer only cancels the token through Dispose.
            /// </summary>
            ~ObjectDetectionClient()
            {
                Dispose();
            }

            public void Dispose()
            {
                _cts?.Cancel();
            }

            /// <summary>
            /// True whenever the service lookup finds a component. Each request repeats the lookup,
            /// so a service that goes offline after the menu opens is caught at call time.
            /// </summary>
            public bool IsServiceOnline => TryGetComponent(out _);

            private bool TryGetComponent(out ComponentDescriptor service)
            {
                return (service = ServiceManager.FindComponentByService("6DofService")) !=
                       null;
            }

            /// <summary>
            /// A new gRPC client is created from the component found on each call. It is null when
            /// the service is absent.
            /// </summary>
            private bool TryGetClient(out ObjectDetectionService.ObjectDetectionServiceClient client)
            {
                TryGetComponent(out var service);
                client = service != null
                    ? service.CreateClient<ObjectDetectionService.ObjectDetectionServiceClient>()
                    : null;
                return client != null;
            }

            public async Task<TrackedObjectDefinition[]> GetTrackedObjects()
            {
                // The empty array is returned both when the service is offline and when the call
                // fails, so callers cannot tell these from having no objects.
                var trackedObjects = Array.Empty<TrackedObjectDefinition>();

                if (!TryGetClient(out var client))
                {
                    this.LogError("6DofService is not online.");
                    return trackedObjects;
                }

                var call = client.GetObjectsAsync(new OBDALIO.Core.Empty(), cancellationToken: _cts.Token);
                var reply = await call;

                // The status is read only after the awaited reply. A non-OK status leaves the
                // result as the empty array.
                if (call.GetStatus().StatusCode == global::Grpc.Core.StatusCode.OK)
                    trackedObjects = reply.Objects.ToArray();
                else
                    this.LogError($"Could not get tracked object from object detection service. Status: {call.GetStatus().Detail}");

                return trackedObjects;
            }

            public async Task AddRange(System.Collections.Generic.IEnumerable<TrackedObjectDefinition> objects)
            {
                if (!TryGetClient(out var client))
                {
                    this.LogError("6DofService is not online.");
                    return;
                }

                var request = new AddObjectRequest();
                // The request copies the objects. The enumerable is iterated again later for the
                // names and the count.
                request.Objects.AddRange(objects);

                var call = client.AddObjectAsync(request, cancellationToken: _cts.Token);
                await call;

                if (call.GetStatus().StatusCode == global::Grpc.Core.StatusCode.OK)
                {
                    // For two objects "A" and "B" the message reads "A, B were successfully
                    // added.", and for just "A" it reads "A was successfully added."
                    var names = string.Join(", ", objects.Select(o => o.Name));
                    var msg = objects.Count() > 1 ? "were" : "was";
                    var x = $"{names} {msg} successfully added.";

                    this.Log(x);
                    NotificationController.Show("Tracked Objects Added", x, NotificationIcon.Info);
                }
                else
                    this.LogError($"Could add tracked object from object detection service. Status: {call.GetStatus().Detail}");
            }

            public async Task Add(TrackedObjectDefinition trackedObject)
            {
                // A single definition is wrapped in an array, so Add shares AddRange's request and
                // notification and gets the singular "was".
                await AddRange(new[] { trackedObject });
            }

            public async Task Update(TrackedObjectDefinition trackedObject)
            {
                if (!TryGetClient(out var client))
                {
                    this.LogError("6DofService is not online.");
                    return;
                }

                // The whole definition is sent. Which stored object it replaces is decided by the
                // service.
                var call = client.UpdateObjectAsync(new UpdateObjectRequest() { Object = trackedObject },
                    cancellationToken: _cts.Token);
                await call;

                if (call.GetStatus().StatusCode == global::Grpc.Core.StatusCode.OK)
                {
                    var msg = $"{trackedObject.Name} was successfully updated.";

                    this.Log(msg);
                    NotificationController.Show("Tracked Object Updated", msg, NotificationIcon.Info);
                }
                else
                    this.LogError($"Could update tracked object from object detection service. Status: {call.GetStatus().Detail}");
            }

            public async Task Remove(TrackedObjectDefinition trackedObject)
            {
                if (!TryGetClient(out var client))
                {
                    this.LogError("6DofService is not online.");
                    return;
                }

                // Only the name is sent, so removal is by name. This is why undoing an Add can
                // pass the clone that was added.
                var call = client.RemoveObjectAsync(new RemoveObjectRequest() { Name = trackedObject.Name },
                    cancellationToken: _cts.Token);
                await call;

                if (call.GetStatus().StatusCode == global::Grpc.Core.StatusCode.OK)
                {
                    var msg = $"{trackedObject.Name} was successfully deleted.";

                    this.Log(msg);
                    NotificationController.Show("Tracked Object Deleted", msg, NotificationIcon.Info);
                }
                else
                    this.LogError($"Could delete tracked object from object detection service. Status: {call.GetStatus().Detail}");
            }

            public async Task Clear()
            {
                if (!TryGetClient(out var client))
                {
                    this.LogError("6DofService is not online.");
                    return;
                }

                // One request clears everything. The snapshot used to undo this is taken by the
                // caller, not here.
                var call = client.ClearObjectsAsync(new ClearObjectsRequest(),
                    cancellationToken: _cts.Token);
                await call;

                if (call.GetStatus().StatusCode == global::Grpc.Core.StatusCode.OK)
                {
                    var msg = "All tracked objects were successfully deleted.";

                    this.Log(msg);
                    NotificationController.Show("Tracked Objects Cleared", msg, NotificationIcon.Info);
                }
                else
                    this.LogError($"Could clear all tracked objects from object detection service. Status: {call.GetStatus().Detail}");
            }
        }
    }
}
