/*
 * Static Unity helper extensions that change only the objects passed to them and keep no state.
 * They cover appending and removing renderer shared materials, fitting a camera to bounds, merging
 * renderer bounds, scrolling a ScrollRect so an element is visible, shortening file paths,
 * managing EventTrigger listeners and checking that public fields are assigned. EnsureVisibility
 * adds the result of ComputeElementVisibilityScrollOffset to the scroll position. AddTriggerEntry
 * and RemoveTriggerEntry both find entries through TryGetEntry. AreAllFieldsAssigned passes every
 * public reference-typed field name to AreFieldsAssigned.
 */
using OBDALIO.PropertyGrid;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace OBDALIO
{
    public static class Extensions
    {
        public static void AddSharedMaterial(this Renderer renderer, Material material)
        {
            // The renderer's array is copied, changed and then assigned back as a whole, because
            // changes only reach the renderer through the setter. The material is appended even if
            // it is already present, so adding it twice gives it two slots.
            var materials = new List<Material>(renderer.sharedMaterials);
            materials.Add(material);
            renderer.sharedMaterials = materials.ToArray();
        }

        public static void RemoveSharedMaterial(this Renderer renderer, Material material)
        {
            var materials = new List<Material>(renderer.sharedMaterials);
            // List.Remove drops only the first matching slot, and the renderer is reassigned only
            // when something was actually removed.
            if (materials.Remove(material))
            {
                renderer.sharedMaterials = materials.ToArray();
            }
        }

        public static float CalculateDistanceToFitBounds(this Camera camera, Bounds bounds)
        {
            float cameraFOVInRadians = camera.fieldOfView * Mathf.Deg2Rad;
            // Horizontal FOV comes from vertical FOV and aspect. For 60° vertical at 16:9:
            // tan(30°)·1.778 ≈ 1.026, atan ≈ 45.7°, doubled ≈ 91.5°.
            float cameraFOVWidthInRadians = 2 * Mathf.Atan(Mathf.Tan(cameraFOVInRadians / 2) * camera.aspect);
            // This is the distance at which the half-height fills half the vertical FOV. For
            // extents.y = 1 at 60° it is 1 / tan(30°) ≈ 1.73.
            float cameraDistanceFromHeight = bounds.extents.y / Mathf.Tan(cameraFOVInRadians / 2);
            float cameraDistanceFromWidth = bounds.extents.x / Mathf.Tan(cameraFOVWidthInRadians / 2);

            // Taking the larger distance makes both width and height fit. Adding extents.z moves
            // the camera back by half the depth, so the near face of the bounds, not its center,
            // sits at the fitted distance.
            return Mathf.Max(cameraDistanceFromHeight, cameraDistanceFromWidth) + bounds.extents.z;
        }

        public static Bounds CalculateBounds(this GameObject gameObject)
        {
            var renderers = gameObject.GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
            {
                // When there are no renderers, the result is a zero-size box at the object's
                // position rather than at the world origin.
                return new Bounds(gameObject.transform.position, Vector3.zero);
            }

            // The merge starts from the first renderer's bounds instead of a default Bounds, which
            // would otherwise pull the world origin into the result.
            var bounds = renderers[0].bounds;

            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }

            return bounds;
        }

        /// <summary>
        /// Returns the change to verticalNormalizedPosition that brings the element's top or bottom
        /// edge inside the viewport, or 0 if it already fits or either argument is null.
        /// </summary>
        public static float ComputeElementVisibilityScrollOffset(this ScrollRect scrollRect, RectTransform element)
        {
            if (scrollRect == null || element == null)
            {
                return 0;
            }

            // Layout is forced first so that the corner positions read below reflect pending size
            // and position changes.
            Canvas.ForceUpdateCanvases();

            var viewport = scrollRect.viewport;
            var content = scrollRect.content;

            var elementCorners = new Vector3[4];
            var visibleRect = new Vector3[4];

            element.GetWorldCorners(elementCorners);
            viewport.GetWorldCorners(visibleRect);

            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 1 is
            // the top edge and index 0 the bottom. Both points are taken into viewport space so
            // they can be compared directly.
            float distanceRemainingToTop = viewport.InverseTransformPoint(elementCorners[1]).y - viewport.InverseTransformPoint(visibleRect[1]).y;
            float distanceRemainingToBottom = viewport.InverseTransformPoint(elementCorners[0]).y - viewport.InverseTransformPoint(visibleRect[0]).y;

            float viewportHeight = viewport.rect.height;
            float contentHeight = content.rect.height;
            float scrollableHeight = contentHeight - viewportHeight;

            float offset = 0;
            // Normalized position 1 is the top, so a positive offset scrolls up. For example, an
            // element 50 units above the viewport top with a scrollable height of 400 gives
            // +0.125. The top edge is checked first, so an element taller than the viewport is
            // aligned by its top.
            if (distanceRemainingToTop > 0)
            {
                offset = distanceRemainingToTop / scrollableHeight;
            }
            else if (distanceRemainingToBottom < 0)
            {
                offset = distanceRemainingToBottom / scrollableHeight;
            }

            return offset;
        }

        public static void EnsureVisibility(this ScrollRect scrollRect, RectTransform element)
        {
            if (scrollRect == null || element == null)
            {
                return;
            }

            scrollRect.verticalNormalizedPosition += ComputeElementVisibilityScrollOffset(scrollRect, element);
        }

        public static void SelectWithoutFocus(this InputField inputField)
        {
            if (inputField == null)
            {
                return;
            }

            if (EventSystem.current.currentSelectedGameObject == inputField.gameObject)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(inputField.gameObject);
        }

        public static string ShortenFilePath(this FileInfo fileInfo, int maxChars)
        {
            // A null FileInfo becomes an empty string, which the length check then returns as is.
            string fullPath = fileInfo?.FullName ?? string.Empty;
            if (fullPath.Length <= maxChars)
            {
                return fullPath;
            }

            // Split the path into parts
            string[] parts = fullPath.Split(Path.DirectorySeparatorChar);

            // Get the root drive (like C:\) and the file name (last part)
            string root = parts[0] + Path.DirectorySeparatorChar;
            string fileName = parts.Last();

            // Calculate the maximum number of characters we can add from the intermediate directories
            StringBuilder sb = new StringBuilder();
            sb.Append(root);

            // Worked example with maxChars 25 and the path C:\data\projects\models\scene.obj (33
            // chars): root "C:\" is 3 chars and the file name 9, so remaining = 25 − 3 − 9 − 3 =
            // 10. "data" fits (remaining becomes 5), "projects" does not, and the result is
            // C:\data\...\scene.obj.
            int remainingChars = maxChars - root.Length - fileName.Length - 3; // Reserve space for '...' and separators

            // Add intermediate directories while we have room
            for (int i = 1; i < parts.Length - 1; i++) // Skip the root and the last part
            {
                // The loop stops at the first directory that does not fit, so later, shorter
                // directories are never tried and the kept prefix stays contiguous.
                if (parts[i].Length > remainingChars)
                    break;

                sb.Append(parts[i] + Path.DirectorySeparatorChar);
                remainingChars -= (parts[i].Length + 1); // Account for part length + separator
            }

            // Add '...' to indicate that the path has been shortened
            sb.Append("...");
            sb.Append(Path.DirectorySeparatorChar + fileName); // Add the file name at the end

            return sb.ToString();
        }

        public static float GetPreferredWidth(this Text uiText)
        {
            if (uiText == null)
            {
                throw new ArgumentNullException(nameof(uiText));
            }

            // Rebuilding the layout immediately makes preferredWidth reflect text that was set
            // this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(uiText.rectTransform);
            return uiText.preferredWidth;
        }

        static bool TryGetEntry(this EventTrigger trigger, EventTriggerType eventID, out EventTrigger.Entry entry)
        {
            // Returns the first entry registered for the event type, or false with a null entry.
            return (entry = trigger.triggers.FirstOrDefault(e => e.eventID == eventID)) != null;
        }

        public static EventTrigger.Entry AddTriggerEntry(this EventTrigger trigger, EventTriggerType eventID, UnityEngine.Events.UnityAction<BaseEventData> callback)
        {
            // An existing entry for the event type is reused, so several callbacks share one entry
            // instead of adding duplicate entries.
            if (!trigger.TryGetEntry(eventID, out var entry))
            {
                entry = new EventTrigger.Entry { eventID = eventID };
                trigger.triggers.Add(entry);
            }

            entry.callback.AddListener(callback);
            return entry;
        }

        public static bool RemoveTriggerEntry(this EventTrigger trigger, EventTriggerType eventID, UnityEngine.Events.UnityAction<BaseEventData> callback)
        {
            // Returns true whenever an entry for the event type exists, even if the callback was
            // not among its listeners. The entry itself stays in the trigger list.
            if (trigger.TryGetEntry(eventID, out var entry))
            {
                entry.callback.RemoveListener(callback);

                return true;
            }

            return false;
        }

        public static string CamelcaseToWords(this string s)
        {
            // \B[A-Z] matches capitals that are not at a word start, and a space is inserted
            // before each one. "PropertyGrid" becomes "Property Grid" and "HTTPServer" becomes "H
            // T T P Server".
            return string.Join(" ", Regex.Replace(s, @"(\B[A-Z])", @" $1"));
        }

        public static bool AreFieldsAssigned(this MonoBehaviour behaviour, params string[] fieldNames)
        {
            var result = true;

            var type = behaviour.GetType();

            // Only public instance fields whose names appear in fieldNames and whose value is null
            // are collected. Names that match no field are ignored.
            var fields = (from f in type.GetFields(BindingFlags.Instance | BindingFlags.Public)
                          where fieldNames.Contains(f.Name)
                          where f.GetValue(behaviour) == null
                          select f)
                          .ToArray();

            if (fields.Any())
            {
                // All missing fields are reported in a single log line, and the behaviour is
                // disabled so that it does not run further.
                Debug.LogError($"Cannot start {behaviour.name}.{type.Name} because of missing fields: {string.Join(", ", fields.Select(f => f.Name))}");
                behaviour.enabled = result = false;
            }

            return result;
        }

        public static bool AreAllFieldsAssigned(this MonoBehaviour behaviour)
        {
            // Value-type fields are excluded because their boxed value can never be null.
            return AreFieldsAssigned(behaviour, (from field in behaviour.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)
                                                 where !field.FieldType.IsValueType
                                                 select field.Name).ToArray());
        }

        public static Vector2 Round(this Vector2 v, int decimals = 0)
        {
            // Math.Round rounds midpoints to even by default, so (1.25, 2.5) with 0 decimals gives
            // (1, 2). The decimals argument must be between 0 and 15.
            return new Vector2((float)Math.Round(v.x, decimals), (float)Math.Round(v.y, decimals));
        }
    }
}
