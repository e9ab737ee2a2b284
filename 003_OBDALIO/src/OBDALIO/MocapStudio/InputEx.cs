using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OBDALIO.MocapStudio
{
    /// <summary>
    /// Keyboard and mouse queries that combine the left and right modifier keys, plus a double
    /// click on mouse release.
    /// </summary>
    public static class InputEx
    {
        /// <summary>
        /// Two releases of the same button at most this many seconds apart make a double click.
        /// </summary>
        private const float DoubleClickSeconds = 0.3f;

        private static readonly float[] _lastUpTime = { float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity };
        private static readonly int[] _doubleUpFrame = { -1, -1, -1 };
        private static readonly bool[] _isDoubleUp = new bool[3];

        public static bool GetShiftKeys()
        {
            return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        }

        public static bool GetControlKeys()
        {
            return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
        }

        public static bool GetAltKeys()
        {
            return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
        }

        public static bool GetAltKeysUp()
        {
            return Input.GetKeyUp(KeyCode.LeftAlt) || Input.GetKeyUp(KeyCode.RightAlt);
        }

        public static bool GetModifierKeys()
        {
            return GetShiftKeys() || GetControlKeys() || GetAltKeys();
        }

        public static bool GetEscape()
        {
            return Input.GetKeyDown(KeyCode.Escape);
        }

        /// <summary>
        /// True while the selected UI object is an input field that has the keyboard focus.
        /// </summary>
        public static bool IsEditingInputField()
        {
            var selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
            if (!selected)
            {
                return false;
            }

            var inputField = selected.GetComponent<InputField>();
            return inputField && inputField.isFocused;
        }

        /// <summary>
        /// True in the frame the button is released for the second time within the double-click
        /// time. The answer is worked out once per frame, so every caller in that frame gets it;
        /// releases in frames where no one asks are not seen.
        /// </summary>
        public static bool GetMouseDoubleUp(int button)
        {
            if (button < 0 || button >= _isDoubleUp.Length)
            {
                return false;
            }

            if (_doubleUpFrame[button] != Time.frameCount)
            {
                _doubleUpFrame[button] = Time.frameCount;
                _isDoubleUp[button] = false;

                if (Input.GetMouseButtonUp(button))
                {
                    var now = Time.unscaledTime;
                    _isDoubleUp[button] = now - _lastUpTime[button] <= DoubleClickSeconds;
                    // A third quick release starts a new pair instead of making a second double.
                    _lastUpTime[button] = _isDoubleUp[button] ? float.NegativeInfinity : now;
                }
            }

            return _isDoubleUp[button];
        }
    }
}
