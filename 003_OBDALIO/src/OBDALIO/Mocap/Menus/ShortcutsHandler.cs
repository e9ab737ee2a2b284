/*
 * Maps keyboard chords to actions and polls them every frame. On Start, ShortcutsHandler finds a
 * FileMenuView and registers three Ctrl chords bound to its methods. Update then calls Evaluate on
 * each registered Shortcut. A Shortcut compares its modifier pattern exactly with the current
 * modifier state. It fires once per key press, or, when RepeatInterval is positive, repeatedly
 * while the key is held after an initial delay. Nothing fires while an input field is being
 * edited.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OBDALIO.Mocap.Menus
{
    public class Shortcut
    {
        /// <summary>
        /// Time of the last firing, or 0 while the chord is not held. Right after the first firing
        /// it holds a future time, which produces the initial hold delay.
        /// </summary>
        private float _lastInvokation;

        public bool Enabled = true;

        public bool IsAlt;
        public bool IsCtrl;
        public bool IsShift;
        public float RepeatInterval;
        /// <summary>
        /// Number of repeat intervals to wait after the first firing before auto-repeat starts.
        /// </summary>
        public int RepeatThreshold = 20;

        public KeyCode Key;
        public Action Command;

        public void Evaluate()
        {
            if (Command == null || !Enabled) return;

            if (OBDALIO.MocapStudio.InputEx.IsEditingInputField())
                return;

            // Modifiers must match exactly, so a Ctrl-only shortcut does not fire while Shift is
            // also held.
            bool configMet = IsShift == OBDALIO.MocapStudio.InputEx.GetShiftKeys() &&
                             IsAlt == OBDALIO.MocapStudio.InputEx.GetAltKeys() &&
                             IsCtrl == OBDALIO.MocapStudio.InputEx.GetControlKeys();

            // With RepeatInterval 0 only the press frame counts. With a positive interval every
            // held frame counts, and the timing below throttles the firing.
            bool keyCondition = (RepeatInterval == 0 && Input.GetKeyDown(Key))
                                || (RepeatInterval > 0 && Input.GetKey(Key));

            if (configMet && keyCondition)
            {
                if (RepeatInterval == 0)
                {
                    Command.Invoke();
                }
                else
                {
                    var time = Time.time - _lastInvokation;
                    if (_lastInvokation == 0)
                    {
                        Command.Invoke();
                        // Moves the timestamp into the future so the second firing waits
                        // RepeatThreshold intervals in total. Example: interval 0.05, threshold
                        // 20, first firing at t=10 gives 10.95, so the next firing needs t > 11.0,
                        // one second later.
                        _lastInvokation = Time.time + (RepeatThreshold - 1) * RepeatInterval;
                    }
                    else if (time > RepeatInterval)
                    {
                        Command.Invoke();
                        _lastInvokation = Time.time;
                    }
                }
            }
            else
            {
                // Releasing the key or changing modifiers resets the timer, so the next press
                // fires immediately.
                _lastInvokation = 0;
            }
        }
    }

    public class ShortcutsHandler : MonoBehaviour
    {
        FileMenuView _fileMenuController;

        void Start()
        {
            _fileMenuController = FindObjectOfType<FileMenuView>();
            // Without a FileMenuView no shortcuts are registered, and Update iterates an empty
            // list.
            if (_fileMenuController == null)
            {
                Debug.LogError($"{nameof(ShortcutsHandler)} found no {nameof(FileMenuView)} in the scene.");
                return;
            }

            _shortcuts.Add(new Shortcut()
            {
                IsCtrl = true,
                Key = KeyCode.O,
                Command = _fileMenuController.ImportFile
            });

            _shortcuts.Add(new Shortcut()
            {
                IsCtrl = true,
                Key = KeyCode.S,
                Command = _fileMenuController.ExpostFile
            });
          
            _shortcuts.Add(new Shortcut()
            {
                IsCtrl = true,
                Key = KeyCode.Q,
                Command = _fileMenuController.Exit
            });
        }

        /// <summary>
        /// Repeat timing relies on this once-per-frame polling.
        /// </summary>
        void Update()
        {
            foreach (var shortcut in _shortcuts)
                shortcut.Evaluate();
        }

        List<Shortcut> _shortcuts = new List<Shortcut>();
    }
}
