/*
 * Shows one recorded animation as a list row: its name with a minutes:seconds duration, an inline
 * rename that swaps the label for an input field, and a play/stop button whose clicks are only
 * forwarded through OnTogglePlaybackClicked. The IsPlayback setter updates the row's visuals and
 * turns playback off for every other AnimationView under the same parent, so only one row shows as
 * playing after a row is switched on. Animation must be set before Start.
 */
namespace OBDALIO.MocapUI.Views
{
    using OBDALIO.Unity.SDK;
    using OBDALIO.Unity.SDK.Recorder;
    using System;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    public sealed class AnimationView : MonoBehaviour
    {
        public OBDALIO.Unity.SDK.Recorder.Animation Animation { get; set; }

        private bool _isPlayback;
        public event EventHandler OnTogglePlaybackClicked;

        public InputField NameField;
        public Text NameText;
        public Button RenameButton;
        public Button ExportButton;
        public Button DeleteButton;

        public Button TogglePlaybackButton;

        public Sprite PlaySprite;
        public Sprite StopSprite;

        public Color PlayColor;
        public Color StopColor;

        public bool IsPlayback
        {
            get { return _isPlayback; }
            set
            {
                // The equality check also ends the chain when other rows are switched off.
                if (_isPlayback == value)
                {
                    return;
                }

                _isPlayback = value;

                this.TogglePlaybackButton.GetComponent<Image>().sprite = _isPlayback ? StopSprite : PlaySprite;
                this.GetComponent<Image>().color = _isPlayback ? PlayColor : StopColor;

                if (_isPlayback)
                {
                    // GetComponentsInChildren on the parent includes this row, so it is excluded.
                    foreach (AnimationView animationView in gameObject.transform.parent.GetComponentsInChildren<AnimationView>().Except(new[] { this }))
                    {
                        animationView.IsPlayback = false;
                    }
                }
            }
        }

        private void OnAnimationNameChanged(object sender, EventArgs e)
        {
            this.NameText.text = Animation.Name;
        }

        public void RefreshNameUI()
        {
            // The cast binds before the division, so whole seconds are split: a duration of 125.7
            // gives 125, shown as 2 minutes and 5 seconds.
            this.NameText.text = $"{Animation.Name} - [{(int)Animation.Duration / 60: 00}:{(int)Animation.Duration % 60: 00}]";
        }

        void Start()
        {
            // When a reference is missing nothing is wired, so the row stays inert.
            if (!this.AreFieldsAssigned(nameof(Animation), nameof(NameField), nameof(NameText), nameof(RenameButton), nameof(ExportButton), nameof(DeleteButton), nameof(TogglePlaybackButton)))
            {
                return;
            }

            this.Animation.NameChanged += OnAnimationNameChanged;

            RefreshNameUI();

            NameField.gameObject.SetActive(false);
            NameText.gameObject.SetActive(true);

            // Double-clicking the name and pressing the rename button both open the editor.
            NameText.EnsureComponent<PointerClickHandler>().OnLeftMouseDoubleClick += (s, e) =>
            {
                StartRenameAnimation();
            };

            RenameButton.onClick.AddListener(StartRenameAnimation);
            NameField.onEndEdit.AddListener(StopRenameAnimation);

            TogglePlaybackButton.onClick.AddListener(() =>
            {
                this.OnTogglePlaybackClicked?.Invoke(this, EventArgs.Empty);
            });
        }

        public void StartRenameAnimation()
        {
            string animationName = this.Animation.Name;
            NameField.text = animationName;
            NameField.selectionAnchorPosition = 0;
            NameField.selectionFocusPosition = animationName.Length;     // all text should be selected

            NameField.gameObject.SetActive(true);
            NameText.gameObject.SetActive(false);
            NameField.Select();
        }

        /// <summary>
        /// Called by onEndEdit, on submit or when the field loses focus. The typed text is stored
        /// as the name unchanged, and then the label is rebuilt with the duration.
        /// </summary>
        public void StopRenameAnimation(string newName)
        {

            this.NameText.text = Animation.Name = newName;
            NameField.gameObject.SetActive(false);
            NameText.gameObject.SetActive(true);
            this.RefreshNameUI();
        }

        private void OnDestroy()
        {
            // Animation can be null when it was never assigned; removing a handler that Start
            // never added does nothing.
            if (this.Animation != null)
            {
                this.Animation.NameChanged -= OnAnimationNameChanged;
            }
        }
    }
}
