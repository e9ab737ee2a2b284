using System;
using UnityEngine;

namespace OBDALIO.Mocap.View
{
    /// <summary>
    /// Base class for views
    /// </summary>
    public class ViewBase : MonoBehaviour, IView
    {
        /// <summary>Let's the view know wether we are active and visible for the user or not</summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                enabled = value;
            }
        }

        /// <summary>Occurs after some property (e.g. time range) has been changed</summary>
        public event EventHandler OnViewChanged;

        /// <summary>
        /// Virtual so subclasses can extend it. With no subscribers the event is null and nothing
        /// is invoked.
        /// </summary>
        protected virtual void FireOnViewChanged()
        {
            OnViewChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
