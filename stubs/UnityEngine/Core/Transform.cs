// Stand-in for the Unity engine (UnityEngine): Transform hierarchy with local/world position, rotation, scale and matrices, and RectTransform; only the members the project calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1,
    }

    public partial class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform()
        {
        }

        // ---- local values ----

        public Vector3 localPosition
        {
            get => GetLocalPosition();
            set => SetLocalPosition(value);
        }

        internal virtual Vector3 GetLocalPosition() => m_LocalPosition;

        internal virtual void SetLocalPosition(Vector3 value) => m_LocalPosition = value;

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => m_LocalRotation = Quaternion.Euler(value);
        }

        internal virtual void CopyLocalFrom(Transform source)
        {
            m_LocalPosition = source.m_LocalPosition;
            m_LocalRotation = source.m_LocalRotation;
            m_LocalScale = source.m_LocalScale;
        }

        // ---- world values ----

        public Vector3 position
        {
            get => m_Parent == null ? GetLocalPosition() : m_Parent.TransformPoint(GetLocalPosition());
            set => SetLocalPosition(m_Parent == null ? value : m_Parent.InverseTransformPoint(value));
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 up => rotation * Vector3.up;

        public Vector3 right => rotation * Vector3.right;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(GetLocalPosition(), m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            var p = m_LocalRotation * Vector3.Scale(m_LocalScale, position) + GetLocalPosition();
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(m_LocalRotation) * (p - GetLocalPosition());
            return new Vector3(SafeDivide(p.x, m_LocalScale.x), SafeDivide(p.y, m_LocalScale.y), SafeDivide(p.z, m_LocalScale.z));
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        static float SafeDivide(float a, float b) => b == 0f ? 0f : a / b;

        // ---- movement ----

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
        }

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                m_LocalRotation = m_LocalRotation * q;
            }
            else
            {
                rotation = q * rotation;
            }
        }

        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var direction = worldPosition - position;
            if (direction.sqrMagnitude > 0f)
            {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.m_Parent != null)
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public int childCount => m_Children.Count;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent || m_Destroyed)
            {
                return;
            }
            for (var t = parent; t != null; t = t.m_Parent)
            {
                if (t == this)
                {
                    Debug.LogError($"Can't make '{name}' a child of its own descendant.");
                    return;
                }
            }
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            Unlink();
            if (parent != null)
            {
                Link(parent);
            }
            if (worldPositionStays)
            {
                rotation = worldRotation;
                if (parent != null)
                {
                    var ps = parent.lossyScale;
                    m_LocalScale = new Vector3(SafeDivide(worldScale.x, ps.x), SafeDivide(worldScale.y, ps.y), SafeDivide(worldScale.z, ps.z));
                }
                else
                {
                    m_LocalScale = worldScale;
                }
                position = worldPosition;
            }
            m_GameObject.RefreshTree();
        }

        internal void Link(Transform parent)
        {
            m_Parent = parent;
            parent.m_Children.Add(this);
        }

        internal void Unlink()
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = null;
        }

        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException in this stub,
        /// whereas Unity throws a UnityException for an out-of-bounds child.
        /// </summary>
        public Transform GetChild(int index) => m_Children[index];

        public Transform Find(string n)
        {
            var current = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var child in current.m_Children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        /// <summary>
        /// A transform with no parent always reports 0 in this stub, whereas in Unity a root's
        /// sibling index is its place among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this);

        /// <summary>
        /// This only reorders children under a parent, so on a root transform it does nothing,
        /// whereas Unity moves a root to the end of the scene's root list.
        /// </summary>
        public void SetAsLastSibling()
        {
            if (m_Parent != null)
            {
                m_Parent.m_Children.Remove(this);
                m_Parent.m_Children.Add(this);
            }
        }

        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
    }

    public partial class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        // m_LocalPosition holds anchoredPosition3D; localPosition adds the anchor reference point in the parent's rect.
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform()
        {
        }

        Rect ParentRect => m_Parent is RectTransform p ? p.rect : default;

        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                return new Vector2(
                    pr.xMin + pr.width * Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                    pr.yMin + pr.height * Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            var a = AnchorReference;
            return new Vector3(m_LocalPosition.x + a.x, m_LocalPosition.y + a.y, m_LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            var a = AnchorReference;
            m_LocalPosition = new Vector3(value.x - a.x, value.y - a.y, value.z);
        }

        internal override void CopyLocalFrom(Transform source)
        {
            base.CopyLocalFrom(source);
            if (source is RectTransform r)
            {
                m_AnchorMin = r.m_AnchorMin;
                m_AnchorMax = r.m_AnchorMax;
                m_SizeDelta = r.m_SizeDelta;
                m_Pivot = r.m_Pivot;
            }
        }

        public Vector2 anchoredPosition
        {
            get => new Vector2(m_LocalPosition.x, m_LocalPosition.y);
            set => m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z);
        }

        public Vector3 anchoredPosition3D
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => m_AnchorMin = value;
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => m_AnchorMax = value;
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => m_Pivot = value;
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                var offset = value - offsetMin;
                m_SizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                var offset = value - offsetMax;
                m_SizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        // The size follows the parent's rect between the anchors plus sizeDelta; the pivot sits at the local origin.
        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                var size = new Vector2(
                    pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x,
                    pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            var pr = ParentRect;
            float parentSize = i == 0 ? pr.width : pr.height;
            var sd = m_SizeDelta;
            sd[i] = size - parentSize * (m_AnchorMax[i] - m_AnchorMin[i]);
            m_SizeDelta = sd;
        }

        // Bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }
}
