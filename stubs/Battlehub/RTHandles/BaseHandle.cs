// Stand-in for Battlehub's runtime handles (Battlehub.RTHandles): move, rotate and scale handles that act on the object they are on; nothing is drawn or picked, the host side drives a drag.
using UnityEngine;
using UnityEngine.Events;

namespace Battlehub.RTHandles
{
    public enum EHitTest
    {
        None,
        X,
        Y,
        Z
    }

    public abstract partial class BaseHandle : MonoBehaviour
    {
        public UnityEvent<BaseHandle> BeforeDrag = new UnityEvent<BaseHandle>();
        public UnityEvent<BaseHandle> Drag = new UnityEvent<BaseHandle>();
        public UnityEvent<BaseHandle> Drop = new UnityEvent<BaseHandle>();

        private EHitTest _dragAxis;

        // The axis of the drag in progress; with no pointer picking here, None when no drag is.
        public EHitTest HitTest(out float distance)
        {
            distance = 0f;
            return isActiveAndEnabled ? _dragAxis : EHitTest.None;
        }

        // Host side, not the library's API: a pointer press on the handle's axis starts a drag.
        public void HostBeginDrag(EHitTest axis)
        {
            if (!isActiveAndEnabled || axis == EHitTest.None || _dragAxis != EHitTest.None)
            {
                return;
            }
            _dragAxis = axis;
            BeforeDrag.Invoke(this);
        }

        // Host side: the pointer moves by a delta (world units, degrees or scale units by handle kind).
        public void HostDragBy(Vector3 delta)
        {
            if (_dragAxis == EHitTest.None)
            {
                return;
            }
            Apply(transform, delta);
            Drag.Invoke(this);
        }

        // Host side: the pointer is released.
        public void HostEndDrag()
        {
            if (_dragAxis == EHitTest.None)
            {
                return;
            }
            _dragAxis = EHitTest.None;
            Drop.Invoke(this);
        }

        protected abstract void Apply(Transform target, Vector3 delta);
    }

    public partial class PositionHandle : BaseHandle
    {
        protected override void Apply(Transform target, Vector3 delta) => target.position += delta;
    }

    public partial class RotationHandle : BaseHandle
    {
        protected override void Apply(Transform target, Vector3 delta) => target.rotation = Quaternion.Euler(delta) * target.rotation;
    }

    public partial class ScaleHandle : BaseHandle
    {
        protected override void Apply(Transform target, Vector3 delta) => target.localScale += delta;
    }
}
