/*
 * Each frame, unless InputEx reports an input field is being edited, fires every entry whose
 * required modifiers are held and any of whose keys went down this frame. Unflagged modifiers are
 * not excluded, so an entry for S alone also fires on Ctrl+S.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using OBDALIO.Unity.SDK;
using OBDALIO.MocapStudio;

public class KeyboardEventTrigger : MonoBehaviour
{  
    [System.Serializable]
    public class KeyboardEvent
    {
        public bool Ctr;
        public bool Shift;
        public bool Alt;
        public KeyCode[] Keys;
        public UnityEvent OnTriggered;
    }

    public KeyboardEvent[] Events;

    // Update is called once per frame
    void Update()
    {
        if (InputEx.IsEditingInputField())
            return;

        foreach (var e in Events)
        {
            if (e.Alt && !InputEx.GetAltKeys())
                continue;

            if (e.Ctr && !InputEx.GetControlKeys())
                continue;

            if (e.Shift && !InputEx.GetShiftKeys())
                continue;

            // This passes Input.GetKeyDown as the predicate. It is true on the single frame a
            // listed key is pressed.
            if (e.Keys.Any(Input.GetKeyDown))
            {
                e.OnTriggered.Invoke();
            }
        }
    }
}
