using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    public static class Extensions
    {
        #region Logging

        public static void Log(this object sender, string message)
        {
            Logger.Info(sender, message);
        }

        public static void LogWarning(this object sender, string message)
        {
            Logger.Warning(sender, message);
        }

        public static void LogError(this object sender, string message)
        {
            Logger.Error(sender, message);
        }

        /// <summary>
        /// Wraps the text in a rich-text colour tag, e.g. "done" with "green" gives
        /// "&lt;color=green&gt;done&lt;/color&gt;".
        /// </summary>
        public static string ToColoredString(this string text, string colorName)
        {
            return $"<color={colorName}>{text}</color>";
        }

        #endregion Logging

        #region GameObjects and Transforms

        public static T EnsureComponent<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            return component ? component : gameObject.AddComponent<T>();
        }

        public static T EnsureComponent<T>(this Component component) where T : Component
        {
            return component.gameObject.EnsureComponent<T>();
        }

        public static void SetGameObjectActive(this GameObject gameObject, bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        public static void SetGameObjectActive(this Component component, bool isActive)
        {
            component.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// The children are destroyed at the end of the frame, as Destroy does, so they are still
        /// counted until then.
        /// </summary>
        public static void DestroyChildren(this Transform transform)
        {
            foreach (var child in transform.GetChildren().ToArray())
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        public static IEnumerable<Transform> GetChildren(this Transform transform)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                yield return transform.GetChild(i);
            }
        }

        /// <summary>
        /// Pre-order walk that starts with the transform itself.
        /// </summary>
        public static IEnumerable<Transform> DFS(this Transform transform)
        {
            yield return transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                foreach (var descendant in transform.GetChild(i).DFS())
                {
                    yield return descendant;
                }
            }
        }

        public static void SetLayer(this GameObject gameObject, string layerName, bool includeChildren = true)
        {
            var layer = LayerMask.NameToLayer(layerName);
            if (layer < 0)
            {
                gameObject.LogError($"Layer {layerName} does not exist.");
                return;
            }

            if (!includeChildren)
            {
                gameObject.layer = layer;
                return;
            }

            foreach (var t in gameObject.transform.DFS())
            {
                t.gameObject.layer = layer;
            }
        }

        public static Matrix4x4 localToParentMatrix(this Transform transform)
        {
            return Matrix4x4.TRS(transform.localPosition, transform.localRotation, transform.localScale);
        }

        /// <summary>
        /// Sets the local position, rotation and scale so that the transform's local-to-world
        /// matrix becomes the given one; shear, which a transform cannot hold, is dropped.
        /// </summary>
        public static void SetLocalToWorld(this Transform transform, Matrix4x4 localToWorld)
        {
            var localToParent = transform.parent ? transform.parent.worldToLocalMatrix * localToWorld : localToWorld;
            localToParent.Decompose(out var position, out var rotation, out var scale);
            transform.localPosition = position;
            transform.localRotation = rotation;
            transform.localScale = scale;
        }

        /// <summary>
        /// Moves the bones back to the pose the mesh was bound in. Parents are placed before their
        /// children, so each child lands on its bind pose after its parent has moved.
        /// </summary>
        public static void GoToBindPose(this SkinnedMeshRenderer renderer)
        {
            var bones = renderer.bones;
            var bindposes = renderer.sharedMesh.bindposes;
            var meshToWorld = renderer.transform.localToWorldMatrix;

            var order = Enumerable.Range(0, Math.Min(bones.Length, bindposes.Length))
                .Where(i => bones[i])
                .OrderBy(i => Depth(bones[i]));

            foreach (var i in order)
            {
                bones[i].SetLocalToWorld(meshToWorld * bindposes[i].inverse);
            }
        }

        static int Depth(Transform transform)
        {
            var depth = 0;
            for (var parent = transform.parent; parent; parent = parent.parent)
            {
                depth++;
            }
            return depth;
        }

        #endregion GameObjects and Transforms

        #region Math

        /// <summary>
        /// Splits a TRS matrix. A mirrored matrix (negative determinant) gets a negative x scale.
        /// </summary>
        public static void Decompose(this Matrix4x4 matrix, out Vector3 position, out Quaternion rotation, out Vector3 scale)
        {
            position = matrix.GetColumn(3);

            Vector3 x = matrix.GetColumn(0);
            Vector3 y = matrix.GetColumn(1);
            Vector3 z = matrix.GetColumn(2);

            scale = new Vector3(x.magnitude, y.magnitude, z.magnitude);
            if (Vector3.Dot(Vector3.Cross(x, y), z) < 0)
            {
                scale.x = -scale.x;
            }

            rotation = Quaternion.LookRotation(z, y);
        }

        /// <summary>
        /// Returns the angle, in degrees, shifted by whole turns to lie within 180 degrees of the
        /// previous one, e.g. 350 after 10 gives -10.
        /// </summary>
        public static float EulerFilter(this float angle, float previous)
        {
            return angle + 360f * (float)Math.Floor((previous - angle) / 360f + 0.5f);
        }

        public static Vector3 EulerFilter(this Vector3 euler, Vector3 previous)
        {
            return new Vector3(euler.x.EulerFilter(previous.x), euler.y.EulerFilter(previous.y), euler.z.EulerFilter(previous.z));
        }

        /// <summary>
        /// Euler angles in degrees to a rotation, applied z first, then x, then y, as the engine
        /// does; unlike eulerAngles, the angles need not be in 0..360.
        /// </summary>
        public static Quaternion EulerToQuaternion2(this Vector3 eulerDegrees)
        {
            var half = eulerDegrees * (Mathf.Deg2Rad * 0.5f);
            float sx = Mathf.Sin(half.x), cx = Mathf.Cos(half.x);
            float sy = Mathf.Sin(half.y), cy = Mathf.Cos(half.y);
            float sz = Mathf.Sin(half.z), cz = Mathf.Cos(half.z);

            return new Quaternion(
                cy * sx * cz + sy * cx * sz,
                sy * cx * cz - cy * sx * sz,
                cy * cx * sz - sy * sx * cz,
                cy * cx * cz + sy * sx * sz);
        }

        public static float[] ToArray(this Vector3 v)
        {
            return new[] { v.x, v.y, v.z };
        }

        #endregion Math

        #region Collections

        /// <summary>
        /// The element with the smallest key; default when the sequence is null or empty.
        /// </summary>
        public static T ArgMin<T>(this IEnumerable<T> source, Func<T, float> key)
        {
            var result = default(T);
            var min = float.PositiveInfinity;
            var isFirst = true;
            foreach (var item in source ?? Enumerable.Empty<T>())
            {
                var value = key(item);
                if (isFirst || value < min)
                {
                    result = item;
                    min = value;
                    isFirst = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Reinterprets the array's memory as another struct of the same size, e.g. Vector3 and
        /// Assimp.Vector3D, which both hold three floats.
        /// </summary>
        public static TOut[] Convert<TIn, TOut>(this TIn[] array) where TIn : struct where TOut : struct
        {
            if (Marshal.SizeOf<TIn>() != Marshal.SizeOf<TOut>())
            {
                throw new ArgumentException($"{typeof(TIn).Name} and {typeof(TOut).Name} differ in size.");
            }
            return MemoryMarshal.Cast<TIn, TOut>(array).ToArray();
        }

        /// <summary>
        /// Reverses the array in place, with no copy.
        /// </summary>
        public static void EfficientReverse(this int[] array)
        {
            Array.Reverse(array);
        }

        #endregion Collections

        #region Tasks

        /// <summary>
        /// Lets a coroutine yield until the task has completed, faulted or been cancelled.
        /// </summary>
        public static IEnumerator WaitUntilCompleted(this Task task)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }
        }

        #endregion Tasks

        #region UI

        public static bool IsMouseOver(this RectTransform rectTransform)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition, null);
        }

        /// <summary>
        /// The mouse position in the rectangle's units, measured from its top-left corner with y
        /// pointing down.
        /// </summary>
        public static Vector2 GetMousePositionRelativeToTopLeft(this RectTransform rectTransform)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, Input.mousePosition, null, out var localPoint);
            var rect = rectTransform.rect;
            return new Vector2(localPoint.x - rect.xMin, rect.yMax - localPoint.y);
        }

        /// <summary>
        /// Parses a marker type's colour name (red, green, blue, yellow, orange, pink) or an HTML
        /// colour; anything else gives the fallback.
        /// </summary>
        public static Color Parse(this Color fallback, string name)
        {
            switch (name?.Trim().ToLowerInvariant())
            {
                case "red": return Color.red;
                case "green": return Color.green;
                case "blue": return Color.blue;
                case "yellow": return Color.yellow;
                case "orange": return new Color(1f, 0.5f, 0f);
                case "pink": return new Color(1f, 0.41f, 0.71f);
            }
            return ColorUtility.TryParseHtmlString(name, out var color) ? color : fallback;
        }

        #endregion UI
    }
}
