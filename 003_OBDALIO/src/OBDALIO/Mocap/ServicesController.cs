/*
 * Drives a status panel for two services, OMS and CVS, and lets the user start or stop local
 * instances of them. Start wires click handlers on the two indicators and the address button, and
 * Update then polls ServiceManager every frame to refresh the indicators and address labels. A
 * double-click on an indicator opens a confirmation box, and its Ok callback either flips
 * ServiceManager.Instance.RunOMS or creates or shuts down a local PicoCVS. While a local CVS runs,
 * its emulator settings are put at the front of the property grid, and the earlier grid items are
 * put back when it stops.
 */
using OBDALIO.GRPC.OMS;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using System.Diagnostics;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OBDALIO.Mocap
{
    /// <summary>
    /// Ensures an EmulatorSettings sits on the same object, so the GetComponent call in Start finds
    /// one.
    /// </summary>
    [RequireComponent(typeof(EmulatorSettings))]
    public class ServicesController : MonoBehaviour
    {
        private PicoCVS _cvs;
        private EmulatorSettings _emulatorSettings;
        private TextMeshProUGUI _omsAddressText;

        public Color SearchingColor = Color.gray;
        public Color NormalColor = Color.blue;
        public Color HighlightColor = Color.blue;
        public Color WarningColor = Color.yellow;

        /// <summary>
        /// Grid items saved just before a local CVS starts and put back when it stops; null until
        /// the first start.
        /// </summary>
        private object[] _propertyGridItems;

        public ServiceIndicator OmsIndicator;
        public ServiceIndicator CvsIndicator;

        public Button RegistrationServiceAddressButton;
        public Text MainServerAddressLabel;

        public PropertyGrid.PropertyGrid PropertyGrid;

        private void OnDestroy()
        {
            // A null _cvs counts as not running; shutdown is started but not awaited.
            if (_cvs?.IsRunning ?? false)
                _cvs?.ShutdownAsync();
        }

        private void Start()
        {
            // If the field check fails or no ServiceManager exists, the component disables itself,
            // so Update never runs against missing references.
            if (!this.AreAllFieldsAssigned() || ServiceManager.Instance == null)
            {
                enabled = false;
                this.LogError("Could not start.");
                return;
            }

            _emulatorSettings = GetComponent<EmulatorSettings>();

            OmsIndicator.EnsureComponent<EventTrigger>().AddTriggerEntry(EventTriggerType.PointerClick, OnOmsIndicatorPointerClick);
            CvsIndicator.EnsureComponent<EventTrigger>().AddTriggerEntry(EventTriggerType.PointerClick, OnCVSIndicatorPointerClick);

            // Passing true also finds the text on an inactive child.
            _omsAddressText = RegistrationServiceAddressButton.GetComponentInChildren<TextMeshProUGUI>(true);
            RegistrationServiceAddressButton.onClick.AddListener(OnRegistrationServiceAddressButton_Click);
        }

        private void OnRegistrationServiceAddressButton_Click()
        {

            // The endpoint is read through Server, so nothing happens while disconnected.
            if (!ServiceManager.IsConnected)
                return;
            var omsAddress = ServiceManager.Server.RegistrationServiceEndpoint.Address.ToString();
            // Shell execution hands the http address to the system's default handler.
            Process.Start(new ProcessStartInfo { FileName = $"http://{omsAddress}", UseShellExecute = true });
        }

        private void AskUser(string title, string question, System.Action<MessageBoxEventArgs> onOk)
        {
            // Only Ok has a callback, so Cancel simply closes the box.
            MessageBox.Show(
                 title,
                 question,
                 onOk,
                 null,
                 "",
                 false,
                 "<b>O</b>k",
                 "<b>C</b>ancel",
                 "",
                 null,
                 "",
                 MessageBox.Icons.Info
             );
        }

        private void TogglePicoOMS()
        {
            // Start is offered only when nothing is connected and RunOMS is off, and stop only
            // when connected with RunOMS on; the mixed cases, such as a connected OMS with RunOMS
            // off, do nothing.
            if (ServiceManager.Server?.IsConnected != true && !ServiceManager.Instance.RunOMS)
            {
                AskUser("Run Local OMS", "Are you sure you want to run a new OMS instance?", (e) =>
             {
                 ServiceManager.Instance.RunOMS = true;
             });
            }
            else if (ServiceManager.Server?.IsConnected == true && ServiceManager.Instance.RunOMS)
                AskUser("Stop Local OMS", "Are you sure you want to stop the OMS instance?", (e) =>
                {
                    ServiceManager.Instance.RunOMS = false;
                });

        }

        private void TogglePicoCVS()
        {
            if (_cvs?.IsRunning != true)
            {

                {
                    AskUser("Run Local CVS", "Are you sure you want to run a new CVS instance?", (e) =>
                 {
                     // Starting a CVS also asks for a local OMS when none is connected or already
                     // requested.
                     if (ServiceManager.Server?.IsConnected != true && !ServiceManager.Instance.RunOMS)
                     {
                         ServiceManager.Instance.RunOMS = true;
                     }

                     var items = new System.Collections.Generic.List<object>();
                     // Snapshot before prepending: a grid holding [A, B] becomes [settings, A, B],
                     // and stopping restores [A, B].
                     _propertyGridItems = PropertyGrid.Items.ToArray();
                     items.Add(_emulatorSettings);
                     items.AddRange(_propertyGridItems);
                     PropertyGrid.Items = items.ToArray();

                     // Each start builds a new PicoCVS around the same settings object the grid
                     // edits.
                     _cvs = new PicoCVS(_emulatorSettings);
                     _cvs.Start();
                 });
                }
            }
            else
                AskUser("Stop Local CVS", "Are you sure you want to stop the CVS instance?", (e) =>
                {
                    // Clearing _cvs makes the next double-click offer start again.
                    PropertyGrid.Items = _propertyGridItems;
                    _cvs?.ShutdownAsync();
                    _cvs = null;
                });

        }

        public void OnOmsIndicatorPointerClick(BaseEventData e)
        {
            // Only a clickCount of exactly 2 toggles; single and triple clicks are ignored.
            if (e is PointerEventData pointerData && pointerData?.clickCount == 2)
                TogglePicoOMS();
        }

        public void OnCVSIndicatorPointerClick(BaseEventData e)
        {
            if (e is PointerEventData pointerData && pointerData?.clickCount == 2)
                TogglePicoCVS();
        }

        /// <summary>
        /// Adds zero to three dots by whole seconds, e.g. Time.time 5.7 gives 5 % 4 = 1, so
        /// "Searching.".
        /// </summary>
        private string GetSearchingText() => "Searching" + new string('.', (int)Time.time % 4);

        private void Update()
        {
            // Polled every frame, so the indicators follow connection changes without events.
            OmsIndicator.IsOn = ServiceManager.IsConnected;
            CvsIndicator.IsOn = ServiceManager.IsCvsConnected;

            if (ServiceManager.IsConnected)
            {
                var omsAddress = ServiceManager.Server.RegistrationServiceEndpoint.Address.ToString();
                _omsAddressText.text = $"<u>{omsAddress}</u>";
                _omsAddressText.color = EventSystem.current.gameObject == RegistrationServiceAddressButton.gameObject ? HighlightColor : NormalColor;
            }
            else
            {
                _omsAddressText.text = GetSearchingText();
                _omsAddressText.color = SearchingColor;
            }

            // Several main servers show a warning with their count, such as "3 detected!"; exactly
            // one shows its Ip; none shows the searching text.
            var components = ServiceManager.GetMainServerComponents();
            var n = components.Count();
            if (n > 1)
            {
                MainServerAddressLabel.color = WarningColor;
                MainServerAddressLabel.text = $"{n} detected!";
            }
            else if (n == 1)
            {
                MainServerAddressLabel.color = NormalColor;
                MainServerAddressLabel.text = components.FirstOrDefault().Ip;
            }
            else
            {
                MainServerAddressLabel.color = SearchingColor;
                MainServerAddressLabel.text = GetSearchingText();
            }
        }
    }
}
