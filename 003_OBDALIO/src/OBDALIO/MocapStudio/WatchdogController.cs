using OBDALIO.GRPC.OMS;
using OBDALIO.Unity.SDK;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace OBDALIO.MocapStudio
{
	/// <summary>
	/// Controls the initialization and polling of WatchdogView instances
	/// based on active observer clients.
	/// </summary>
	public class WatchdogController : MonoBehaviour
	{
		[Header("UI References")]
		public RectTransform ContentRoot;
		public WatchdogView WatchdogViewPrefab;

		[Header("Action Button Colors")]
		public Color ReviveColor = new Color(0.18f, 0.49f, 0.196f);
		public Color KillColor = new Color(0.776f, 0.157f, 0.157f);
		public Color RunColor = new Color(0.082f, 0.396f, 0.753f);
		public Color StopColor = new Color(0.937f, 0.423f, 0.000f);

		[Header("Polling Settings")]
		public float PollInterval = 5.0f;
		[Header("All Buttons")]
		public Button KillButton;
		public Button ReviveButton;
		public Button RunButton;
		public Button StopButton;

		// Track per-view UI and polling state by endpoint
		private readonly List<ComponentDescriptor> _clientComponents = new List<ComponentDescriptor>();
		private readonly Dictionary<string, WatchdogView> _viewByEndpoint = new Dictionary<string, WatchdogView>();
		private readonly HashSet<string> _deletionCandidates = new HashSet<string>();

		/// <summary>
		/// These keys hold 1 once the user ticks "Don't show again"; the dialog is then skipped
		/// from that point on, including in later sessions.
		/// </summary>
		private const string PrefsKey_ConfirmKillAll = "OBDALIO.MocapStudio.Confirm.KillAll.v1";
		private const string PrefsKey_ConfirmReviveAll = "OBDALIO.MocapStudio.Confirm.ReviveAll.v1";
		private const string PrefsKey_ConfirmStartAll = "OBDALIO.MocapStudio.Confirm.StartAll.v1";
		private const string PrefsKey_ConfirmStopAll = "OBDALIO.MocapStudio.Confirm.StopAll.v1";

		private void Start()
		{
			// The first poll runs only after PollInterval has passed, so the list starts empty.
			StartCoroutine(PollClientsLoop());
			HookEvents();
			ApplyButtonColors();
		}

		private void HookEvents()
		{
			KillButton.onClick.AddListener(OnKillAllClicked);
			ReviveButton.onClick.AddListener(OnReviveAllClicked);
			RunButton.onClick.AddListener(OnStartAllClicked);
			StopButton.onClick.AddListener(OnStopAllClicked);
		}
		
		private void ConfirmOnce(string prefsKey, string title, string message, string okText, Sprite icon, System.Action<WatchdogView> perEndpointAction)
		{
			void executeAll()
			{
				// Acts on every view currently listed, so endpoints that were removed in the last
				// poll are not included.
				foreach (var view in _viewByEndpoint.Values)
				{
					perEndpointAction(view);
				}
			}

			// A stored 1 means the user muted the dialog, so the action runs at once without
			// asking.
			if (PlayerPrefs.GetInt(prefsKey, 0) == 1)
			{
				executeAll();
				return;
			}

			MessageBox.Show(title, message,
			args =>
			{
				// The choice is saved only when the user confirms; cancelling never mutes the
				// dialog.
				if (args.IsTriggerChecked)
				{
					PlayerPrefs.SetInt(prefsKey, 1);
					PlayerPrefs.Save();
				}
				executeAll();
			},
			null,
			"",
			false,
			okText /* OK button */,
			"<b>Cancel</b>" /* Cancel button */,
			"" /* Apply button */,
			null,
			"Don't show again.",
			icon);
		}

		private void OnKillAllClicked()
		{
			ConfirmOnce(
				PrefsKey_ConfirmKillAll,
				"Confirm Kill All Servers",
				"This will forcibly terminate all mocap servers (main and secondaries).\n\nClients will be disconnected immediately.\nDo you want to proceed?",
				"<b>Kill All</b>",
				MessageBox.Icons.Warning,
				(view) => view.OnKillClicked()
			);
		}

		private void OnReviveAllClicked()
		{
			ConfirmOnce(
				PrefsKey_ConfirmReviveAll,
				"Confirm Revive All Servers",
				"This will attempt to remotely restart all mocap servers.\n\nUse this after a crash or kill operation.\nProceed?",
				"<b>Revive All</b>",
				MessageBox.Icons.Info,
				(view) => view.OnReviveClicked()
			);
		}

		private void OnStartAllClicked()
		{
			ConfirmOnce(
				PrefsKey_ConfirmStartAll,
				"Start All Mocap Servers",
				"Start the main mocap server and all secondary servers.\n\nThis will make the system available for new sessions.",
				"<b>Start All</b>",
				MessageBox.Icons.Info,
				(view) => view.OnRunClicked()
			);
		}

		private void OnStopAllClicked()
		{
			ConfirmOnce(
				PrefsKey_ConfirmStopAll,
				"Stop All Mocap Servers",
				"This will stop the main mocap server and all secondary servers gracefully.\n\nActive sessions will be interrupted.",
				"<b>Stop All</b>",
				MessageBox.Icons.Warning,
				(view) => view.OnStopClicked()
			);
		}

		private void ApplyButtonColors()
		{
			if (ReviveButton != null)
			{
				ReviveButton.GetComponent<Image>().color = ReviveColor;
			}

			if (KillButton != null)
			{
				KillButton.GetComponent<Image>().color = KillColor;
			}

			if (RunButton != null)
			{
				RunButton.GetComponent<Image>().color = RunColor;
			}

			if (StopButton != null)
			{
				StopButton.GetComponent<Image>().color = StopColor;
			}
		}

		private IEnumerator PollClientsLoop()
		{
			while (true)
			{
				yield return new WaitForSeconds(PollInterval);

				// Ask the server for current components
				var comps = GetClientComponents();

				// Sync UI and get updated statuses
				UpdateClients(comps);
			}
		}

		protected virtual List<ComponentDescriptor> GetClientComponents()
		{
			_clientComponents.Clear();
			// Only observer clients get a row in the list; other connected component types are
			// skipped.
			foreach (var comp in ServiceManager.Server.ConnectedComponents)
			{
				if (comp.Type == ComponentType.ObserverClient)
				{
					_clientComponents.Add(comp);
				}
			}
			// The same list instance is returned each time and is cleared on the next call, so
			// callers should not keep it.
			return _clientComponents;
		}

		private void UpdateClients(IEnumerable<ComponentDescriptor> clientComponents)
		{
			// Reuse the deletion set; don't allocate per cycle
			_deletionCandidates.Clear();
			// Every known endpoint starts as a deletion candidate and is removed from that set
			// when the poll reports it again.
			foreach (string key in _viewByEndpoint.Keys)
			{
				_deletionCandidates.Add(key);
			}

			foreach (var component in clientComponents)
			{
				string name = component.Name;
				string endpoint = component.GetEndpoint();
				WatchdogView view;

				// Rows are keyed by endpoint, so a component that changes its name keeps its old
				// label. Two components with the same endpoint share one row.
				if (_viewByEndpoint.TryGetValue(endpoint, out var existing))
				{
					_deletionCandidates.Remove(endpoint);
					view = existing;
				}
				else
				{
					view = Instantiate(WatchdogViewPrefab, ContentRoot);
					view.Initialize(name, endpoint, this);
					_viewByEndpoint[endpoint] = view;
				}
				// Every listed endpoint, whether new or existing, has its status refreshed on each
				// poll.
				view.UpdateStatusAsync();
			}

			foreach (var endpointKey in _deletionCandidates)
			{
				// Endpoints missing from this poll lose their row and drop out of the bulk
				// actions.
				if (_viewByEndpoint.TryGetValue(endpointKey, out var viewToDelete))
				{
					Destroy(viewToDelete.gameObject);
					_viewByEndpoint.Remove(endpointKey);
				}
			}
		}
	}

	public static class Extension
	{
		/// <summary>
		/// Keeps a string from beeing too long when used as a display value.
		/// </summary>
		/// <param name="value">The display value.</param>
		/// <param name="startLength">Number of characters to allow at the front of the string.</param>
		/// <param name="endLength">Number of characters to allow at the end of the string.</param>
		/// <returns>If the display value is shorter than or equal to startLength + endLength, the
		/// unmodified value is returned. Otherwise, the value is trimmed in the middle and a "..." is inserted
		/// between the front and back of the value.</returns>
		public static string TrimMiddle(this string value, int startLength = 4, int endLength = 4)
		{
			// The 3 covers the "..." that gets inserted. With the defaults (4, 4), strings of up
			// to 11 characters are returned unchanged and a 20-character string becomes 4 + 3 + 4
			// = 11 characters.
			int maxLength = startLength + endLength + 3; // 3 = "..."
			if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
			{
				return value;
			}
			return value.Substring(0, startLength) + "..." + value.Substring(value.Length - endLength);
		}

		public static string ToHex(this Color c)
		{
			return ColorUtility.ToHtmlStringRGB(c);
		}
		public static void SetAllTexts(this UnityEngine.EventSystems.UIBehaviour ui, string text)
		{
			SetAllTexts(ui.GetComponent<RectTransform>(), text);
		}
		public static void SetAllTexts(this RectTransform rect, string text)
		{
			foreach (var textElement in rect.GetComponentsInChildren<Text>(true))
			{
				textElement.text = text;
			}
		}
		public static bool Raycast(this RectTransform viewport, Camera camera, out RaycastHit hitTest)
		{
			if (!camera || !viewport)
			{
				hitTest = new RaycastHit();
				return false;
			}

			// Extract the rectangle's four vertices (tow diametrically opposite ones should be enough).
			Vector3[] corners = new Vector3[4];
			viewport.GetWorldCorners(corners);
			// Uses corner 0 (bottom left) and corner 2 (top right) to build the rect's minimum and
			// size.
			Rect rect = new Rect(corners[0], corners[2] - corners[0]);

			// Offset the mouse position to be relative to the viewport and align the origins.
			Vector2 mousePos = (Vector2)Input.mousePosition - rect.min;

			// Mouse coordinates relative to the viewport are used as screen coordinates, which
			// assumes the camera renders into that viewport's area.
			return Physics.Raycast(camera.ScreenPointToRay(mousePos), out hitTest);
		}
		public static bool Raycast(this RectTransform viewport, Camera camera, out RaycastHit hitTest, LayerMask layerMask)
		{
			if (!camera || !viewport)
			{
				hitTest = new RaycastHit();
				return false;
			}

			// Extract the rectangle's four vertices (two diametrically opposite ones should be enough).
			Vector3[] corners = new Vector3[4];
			viewport.GetWorldCorners(corners);
			Rect rect = new Rect(corners[0], corners[2] - corners[0]);

			// Offset the mouse position to be relative to the viewport and align the origins.
			Vector2 mousePos = (Vector2)Input.mousePosition - rect.min;

			// Unlike the overload above, this one limits the ray to 10000 units and to the given
			// layers.
			return Physics.Raycast(camera.ScreenPointToRay(mousePos), out hitTest, 10000f, layerMask.value);
		}
	}
}
