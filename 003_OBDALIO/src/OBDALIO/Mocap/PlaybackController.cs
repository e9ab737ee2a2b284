/*
 * Connects a Unity playback UI (transport buttons, keyboard shortcuts, a speed dropdown and a
 * timeline view) to the scene's playback manager through an async provider interface. The default
 * provider reads and calls the manager singleton synchronously and wraps the results in completed
 * tasks, so with it every await in the controller finishes at once. The provider works in seconds
 * and the timeline works in frames, and the controller converts between them with FrameRate. Start
 * checks the inspector references, subscribes to timeline and clip-loaded events, then runs
 * InitButtons, InitShortcuts and UpdateUI. Each Update copies playback state into the toggles and
 * timeline and evaluates the shortcuts.
 */
using OBDALIO.Mocap.Menus;
using OBDALIO.Mocap.View;
using OBDALIO.Unity.SDK;
using OBDALIO.Unity.SDK.Playback;
using OBDALIO.Unity.SDK.Recorder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace OBDALIO.Mocap
{
    public class PlaybackManagerProvider : IPlaybackProvider
    {
        /// <summary>
        /// Each member reads or calls the manager singleton synchronously and returns
        /// Task.FromResult, so the task is already complete when it is returned.
        /// </summary>
        public Task<bool> IsPlaying => Task.FromResult(PlaybackManager.Instance._isPlaying);

        public Task<bool> IsPaused => Task.FromResult(PlaybackManager.Instance._isPaused);

        public double MinTime => PlaybackManager.Instance.MinTime;

        public double MaxTime => PlaybackManager.Instance.MaxTime;

        /// <summary>
        /// The range setters write straight through to the singleton, with no conversion.
        /// </summary>
        public double MinRange { get => PlaybackManager.Instance.MinRange; set => PlaybackManager.Instance.MinRange = value; }
        public double MaxRange { get => PlaybackManager.Instance.MaxRange; set => PlaybackManager.Instance.MaxRange = value; }
        public Task<double> GetSpeed() => Task.FromResult(PlaybackManager.Instance.speed);

        /// <summary>
        /// The assignment runs before the task is built, and its value becomes the result of a
        /// Task&lt;double&gt; returned as a plain Task.
        /// </summary>
        public Task SetSpeed(double speed) => Task.FromResult(PlaybackManager.Instance.speed = speed);

        /// <summary>
        /// The singleton's method runs synchronously here, and its return value only becomes the
        /// ignored task result.
        /// </summary>
        public Task NextFrame() => Task.FromResult(PlaybackManager.Instance.NextFrame());

        public Task Pause() => Task.FromResult(PlaybackManager.Instance.Pause());

        public Task Resume() => Task.FromResult(PlaybackManager.Instance.Resume());

        public Task PreviousFrame() => Task.FromResult(PlaybackManager.Instance.PrevFrame());

        public Task Seek(double time) => Task.FromResult(PlaybackManager.Instance.Seek(time));

        public Task Stop() => Task.FromResult(PlaybackManager.Instance.Stop());

        public Task<double> GetCurrentTime() => Task.FromResult(PlaybackManager.Instance._timeSeconds);
    }

    public class PlaybackController : Singleton<PlaybackController>
    {
        #region Public

        public TimeLineView TimeLineView;
        #endregion

        #region Private
        /// <summary>
        /// Shortcuts and buttons are gathered so UpdateUI can enable or disable all of them
        /// together from the playing flag.
        /// </summary>
        private List<Shortcut> _shortcuts = new List<Shortcut>();
        private List<Button> _buttons = new List<Button>();
        /// <summary>
        /// These indicators are created in InitButtons, and the toggle handlers and Update use
        /// them, so InitButtons has to run first.
        /// </summary>
        private ServiceIndicator _playForwardToggle;
        private ServiceIndicator _playBackwardToggle;
        #endregion

        #region UI References

        /// <summary>
        /// The default provider adapts the SDK singleton. Being a public field, it can be replaced
        /// with another IPlaybackProvider.
        /// </summary>
        public IPlaybackProvider PlaybackManager = new PlaybackManagerProvider();
        public Button PlayForwardButton;
        public Button PlayBackwardButton;
        public Button NextFrameButton;
        public Button PrevFrameButton;
        public Button GoToStartButton;
        public Button GoToEndButton;
        public RectTransform PlaybackIndicator;
        public Text PlaybackNameIndicator;
        public Dropdown PlaybackSpeedDropdown;
        /// <summary>
        /// Frames per second for converting between provider seconds and timeline frames, e.g. 2.5
        /// s × 120 = frame 300.
        /// </summary>
        public float FrameRate = 120f;

        #endregion

        #region Handlers

        /// <summary>
        /// A timeline frame change becomes a provider seek in seconds, e.g. frame 240 / 120 = 2 s.
        /// Nothing happens unless the provider reports playing.
        /// </summary>
        private async void OnCurrentTimeChanged(object sender, System.EventArgs e)
        {
            if (await PlaybackManager.IsPlaying)
            {
                await PlaybackManager.Seek(TimeLineView.CurrentFrame / FrameRate);
            }
        }

        /// <summary>
        /// The visible timeline range is pushed to the provider in seconds, using the same division
        /// as the seek.
        /// </summary>
        private async void OnTimeLineView_OnViewChanged(object sender, EventArgs e)
        {
            if (await PlaybackManager.IsPlaying)
            {
                PlaybackManager.MinRange = TimeLineView.TimeRange.MinRange / FrameRate;
                PlaybackManager.MaxRange = TimeLineView.TimeRange.MaxRange / FrameRate;
            }
        }

        private async void OnTogglePlayForward()
        {
            // The forward toggle's new state is the provider's paused flag. When paused, it turns
            // on and playback resumes forward. Otherwise, even during backward play, it turns off
            // and playback pauses.
            _playForwardToggle.IsOn = await PlaybackManager.IsPaused;
            _playBackwardToggle.IsOn = false;

            if (_playForwardToggle.IsOn)
            {
                PlayForward();
            }
            else
            {
                Pause();
            }
        }

        private void OnTogglePlayBackward()
        {
            // Unlike the forward handler, this flips the toggle's own state and does not read the
            // provider.
            _playBackwardToggle.IsOn = !_playBackwardToggle.IsOn;
            _playForwardToggle.IsOn = false;

            if (_playBackwardToggle.IsOn)
            {
                PlayBackward();
            }
            else
            {
                Pause();
            }
        }
        #endregion

        #region Methods

        public void PlayBackward()
        {
            Play(-1f);
        }

        public void PlayForward()
        {
            Play(1);
        }

        /// <summary>
        /// Characters are reset only when playback is not paused. The argument sets only the
        /// direction: the result is speed × |current|, so a current speed of 2 with Play(-1)
        /// becomes -2. A current speed of 0 is first replaced with 1, so the magnitude never
        /// becomes 0. Resume is called only when playback was paused.
        /// </summary>
        public async void Play(float speed)
        {
            bool isPaused = await PlaybackManager.IsPaused;
            if (SkeletonConsumer.Instance && !isPaused)
            {
                SkeletonConsumer.Instance.ResetCharacters();
            }
            double currentSpeed;
            currentSpeed = await PlaybackManager.GetSpeed();
            if (currentSpeed == 0)
            {
                currentSpeed = 1;
                await PlaybackManager.SetSpeed(currentSpeed);
            }

            await PlaybackManager.SetSpeed(speed * Math.Abs(currentSpeed));

            if (isPaused)
            {
                await PlaybackManager.Resume();
            }
        }

        public void Play(OBDALIO.Unity.SDK.Recorder.Animation anim)
        {
            // The clip is loaded into the SDK manager directly, then played forward at the current
            // speed magnitude.
            Singleton<OBDALIO.Unity.SDK.Playback.PlaybackManager>.Instance.Play(anim, true);
            Play(1);
        }

        public async void Stop()
        {
            // The toggles are cleared after the stop completes, so Update's next read stays
            // consistent with them.
            await PlaybackManager.Stop();

            _playForwardToggle.IsOn = false;
            _playBackwardToggle.IsOn = false;

            if (SkeletonConsumer.Instance)
            {
                SkeletonConsumer.Instance.ResetCharacters();
            }
        }

        /// <summary>
        /// The value goes to the timeline view rather than the provider. GoToStart and GoToEnd pass
        /// frames here, not seconds.
        /// </summary>
        public void Seek(double time)
        {
            TimeLineView.OnCurrentTimeValueChanged(time);
        }

        public async void Pause()
        {
            await PlaybackManager.Pause();
        }

        public async void NextFrame()
        {
            await PlaybackManager.NextFrame();
        }

        public async void PrevFrame()
        {
            await PlaybackManager.PreviousFrame();
        }

        public void GoToStart()
        {
            // MinTime in seconds times FrameRate gives the first frame, e.g. 0 s → frame 0.
            Seek(PlaybackManager.MinTime * FrameRate);
        }

        public void GoToEnd()
        {
            Seek(PlaybackManager.MaxTime * FrameRate);
        }

        /// <summary>
        /// When backward is on, the backward handler turns it off and pauses. Otherwise the forward
        /// handler toggles forward play.
        /// </summary>
        public void TogglePlay()
        {
            if (_playBackwardToggle.IsOn)
            {
                OnTogglePlayBackward();
            }
            else
            {
                OnTogglePlayForward();
            }
        }
        #endregion

        #region Calls

        /// <summary>
        /// Two shortcuts share Space and differ only by IsCtrl: plain Space toggles forward play
        /// and Ctrl+Space toggles backward play. Only the arrow-key frame steps set a
        /// RepeatInterval of 0.016. Up jumps to the end and Down jumps to the start.
        /// </summary>
        void InitShortcuts()
        {
            _shortcuts.Add(new Shortcut
            {
                Key = KeyCode.Space,
                Command = OnTogglePlayForward
            });

            _shortcuts.Add(new Shortcut
            {
                Key = KeyCode.Space,
                Command = OnTogglePlayBackward,
                IsCtrl = true
            });

            _shortcuts.Add(new Shortcut
            {
                Key = KeyCode.LeftArrow,
                Command = PrevFrame,
                RepeatInterval = 0.016f
            });

            _shortcuts.Add(new Shortcut
            {
                Key = KeyCode.RightArrow,
                Command = NextFrame,
                RepeatInterval = 0.016f
            });

            _shortcuts.Add(new Shortcut
            {
                Key = KeyCode.UpArrow,
                Command = GoToEnd
            });

            _shortcuts.Add(new Shortcut
            {
                Key = KeyCode.DownArrow,
                Command = GoToStart
            });
        }

        /// <summary>
        /// EnsureComponent gives each play button a ServiceIndicator that shows its toggle state.
        /// The timeline is seeded only when the provider reports playing, and its bounds and
        /// current position are converted to frames.
        /// </summary>
        async void InitButtons()
        {
            //Initializing Service indicators
            _playForwardToggle = PlayForwardButton.EnsureComponent<ServiceIndicator>();
            _playBackwardToggle = PlayBackwardButton.EnsureComponent<ServiceIndicator>();

            PlayForwardButton.onClick.AddListener(OnTogglePlayForward);
            PlayBackwardButton.onClick.AddListener(OnTogglePlayBackward);
            PrevFrameButton.onClick.AddListener(PrevFrame);
            NextFrameButton.onClick.AddListener(NextFrame);
            GoToStartButton.onClick.AddListener(GoToStart);
            GoToEndButton.onClick.AddListener(GoToEnd);

            _buttons.AddRange(new[]
            {
                PlayForwardButton,
                PlayBackwardButton,
                PrevFrameButton,
                NextFrameButton,
                GoToStartButton,
                GoToEndButton
            });

            if (await PlaybackManager.IsPlaying)
            {
                double currentTime;
                // The chained assignment sets the full time span and the visible range to the same
                // frame values, so the view starts showing the whole clip.
                TimeLineView.TimeRange.MinTime = TimeLineView.TimeRange.MinRange =
                    PlaybackManager.MinTime * FrameRate;
                TimeLineView.TimeRange.MaxTime = TimeLineView.TimeRange.MaxRange =
                    PlaybackManager.MaxTime * FrameRate;

                TimeLineView.FrameRate = FrameRate;

                currentTime = await PlaybackManager.GetCurrentTime();
                TimeLineView.CurrentFrame = currentTime * FrameRate;
            }
        }
        #endregion

        #region MonoBehavior callbacks

        /// <summary>
        /// In Unity's editor-time Reset callback, the timeline reference is filled with the first
        /// TimeLineView found in the scene.
        /// </summary>
        void Reset()
        {
            TimeLineView = FindObjectOfType<TimeLineView>();
        }

        void Start()
        {
            // If any listed field is unassigned, Start returns early and nothing is subscribed,
            // wired or initialized.
            if (!this.AreFieldsAssigned(new[]
            {
                "PlaybackManager",
                "TimeLineView",
                "PlayForwardButton",
                "PlayBackwardButton",
                "NextFrameButton",
                "PrevFrameButton",
                "GoToStartButton",
                "GoToEndButton",
                "PlaybackIndicator",
                "PlaybackNameIndicator",
                "PlaybackSpeedDropdown"
            }))
            {
                return;
            }


            TimeLineView.OnCurrentTimeChanged += OnCurrentTimeChanged;
            TimeLineView.OnViewChanged += OnTimeLineView_OnViewChanged;
            // On each clip load, both the visible range and the full time span are reset to the
            // clip's bounds in frames.
            Singleton<OBDALIO.Unity.SDK.Playback.PlaybackManager>.Instance.OnClipLoaded += (s, e) =>
            {
                TimeLineView.TimeRange.MinRange = TimeLineView.TimeRange.MinTime = PlaybackManager.MinTime * FrameRate;
                TimeLineView.TimeRange.MaxRange = TimeLineView.TimeRange.MaxTime = PlaybackManager.MaxTime * FrameRate;
            };

            // InitShortcuts runs before UpdateUI so the new shortcuts receive the initial enabled
            // state. The buttons are added to the list before InitButtons' first await, so they
            // are present too.
            InitButtons();
            InitShortcuts();
            UpdateUI();

            PlaybackSpeedDropdown.onValueChanged.AddListener(async (i) =>
            {
                // The option text is parsed after removing "x", e.g. "1.5x" → 1.5, using invariant
                // culture so "." is the decimal separator in any locale. The parsed value replaces
                // the speed outright, so a positive option also resets the direction to forward.
                if (float.TryParse(PlaybackSpeedDropdown.options[i].text.Replace("x", ""), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float speed))
                {
                    await PlaybackManager.SetSpeed(speed);
                    Debug.Log($"{this.GetType().Name} setting playback speed to: {speed}");
                }
                else
                {
                    Debug.LogError($"{this.GetType().Name} failed in setting playback speed to option index: {i}");
                }
            });
        }

        /// <summary>
        /// The indicator, all buttons and all shortcuts follow the single playing flag read here.
        /// </summary>
        async void UpdateUI()
        {
            var isPlaying = await PlaybackManager.IsPlaying;

            PlaybackIndicator.gameObject.SetActive(isPlaying);

            foreach (var b in _buttons)
            {
                b.interactable = isPlaying;
            }

            foreach (var s in _shortcuts)
            {
                s.Enabled = isPlaying;
            }
        }

        /// <summary>
        /// While playing and not paused, the sign of the speed chooses which toggle is on, and
        /// pausing clears both. Only MinTime and MaxTime are refreshed here; the visible range
        /// keeps whatever the user or the clip-load handler set.
        /// </summary>
        async void Update()
        {
            var isPlaying = await PlaybackManager.IsPlaying;
            if (isPlaying)
            {
                if (!await PlaybackManager.IsPaused)
                {
                    var speed = await PlaybackManager.GetSpeed();
                    _playForwardToggle.IsOn = speed > 0;
                    _playBackwardToggle.IsOn = !_playForwardToggle.IsOn;
                }
                else
                {
                    _playForwardToggle.IsOn = false;
                    _playBackwardToggle.IsOn = false;
                }

                TimeLineView.TimeRange.MinTime = PlaybackManager.MinTime * FrameRate;
                TimeLineView.TimeRange.MaxTime = PlaybackManager.MaxTime * FrameRate;

                TimeLineView.FrameRate = FrameRate;

                var currentTime = await PlaybackManager.GetCurrentTime();
                TimeLineView.CurrentFrame = currentTime * FrameRate;


                // The file name comes from the SDK singleton directly, not through the provider.
                PlaybackNameIndicator.text = Singleton<OBDALIO.Unity.SDK.Playback.PlaybackManager>.Instance.FileName;
            }

            // UpdateUI runs only when the indicator's active state differs from the playing flag,
            // so it is not repeated every frame.
            if (PlaybackIndicator.gameObject.activeInHierarchy != isPlaying)
            {
                UpdateUI();
            }

            // Every shortcut is evaluated every frame, whatever the playing state.
            _shortcuts.ForEach(s =>
            {
                s.Evaluate();
            });
        }
        #endregion

        /// <summary>
        /// Supplies the per-source adjustments for keyframes: a time shift and an optional origin
        /// transform for positions.
        /// </summary>
        [Serializable]
        public class KeyframeSource : IKeyframeSource
        {
            public string Prefix { get; set; }
            public double TimeOffset;
            public Transform Origin;

            void Swap(ref Vector3 a, ref Vector3 b)
            {
                var v = a;
                a = b;
                b = v;
            }

            /// <summary>
            /// The offset is added, e.g. time 1.0 with TimeOffset 0.5 gives 1.5.
            /// </summary>
            public double Offset(double time)
            {
                return time + TimeOffset;
            }

            /// <summary>
            /// Without an Origin, the same array is returned unchanged. Otherwise a new array of
            /// points mapped through the origin's local-to-world matrix is returned.
            /// </summary>
            public Vector3[] Transform(Vector3[] positions)
            {
                if (!Origin)
                {
                    return positions;
                }

                var pos = positions
                    .Select(Origin.localToWorldMatrix.MultiplyPoint)
                    .ToArray();

                var scale = Origin.lossyScale;

                // A negative product of the three scale factors means an odd number of mirrored
                // axes, e.g. (-1, 1, 1) gives -1. The second clause always holds whenever the
                // first does.
                var isMirrored = (scale.x * scale.y * scale.z < 0) && (scale.x < 0 || scale.y < 0 || scale.z < 0);

                // The fixed index pairs are swapped only for 25-point arrays under a mirroring
                // scale. Arrays of any other length keep their order.
                if (pos.Length == 25)
                {
                    if (isMirrored)
                    {
                        Action<int, int> swap = (r, l) =>
                        {
                            Swap(ref pos[r], ref pos[l]);
                        };

                        swap(2, 5);
                        swap(3, 6);
                        swap(4, 7);
                        swap(9, 12);
                        swap(10, 13);
                        swap(11, 14);
                        swap(15, 16);
                        swap(17, 18);
                        swap(22, 19);
                        swap(23, 20);
                        swap(24, 21);
                    }
                }
                return pos;
            }

            /// <summary>
            /// A single point is mapped to world space with no mirror swapping, because swapping
            /// needs the whole set of points.
            /// </summary>
            public Vector3 Transform(Vector3 position)
            {
                if (!Origin)
                {
                    return position;
                }

                return Origin.localToWorldMatrix.MultiplyPoint(position);
            }
        }
    }
}
