/*
 * Keeps one ProjectedLabel floating above each tracked person's head and refreshes its rich-text
 * lines every frame. Update walks SkeletonConsumer.Instance.Persons. The first time a model
 * appears it creates a label, and on every frame it re-applies the inspector settings, the text
 * and a smoothed position. After that pass it destroys any label whose model GameObject has been
 * destroyed. The dictionary keyed by model is the only state that carries over between frames.
 */
using System.Collections.Generic;
using System.Linq;
using OBDALIO.GRPC.CVS;
using OBDALIO.MocapStudio;
using OBDALIO.Unity.SDK;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CharacterLabelController : MonoBehaviour
{
    public Camera Camera;

    public RectTransform Container;

    /// <summary>
    /// Fraction of the old position kept each frame, because Lerp uses 1 - SmoothFactor. At 0.75
    /// the label moves a quarter of the remaining distance per frame. At 1 it never leaves the spot
    /// where it was created.
    /// </summary>
    [Range(0f, 1f)]
    public float SmoothFactor = 0.75f;

    public Color Color = Color.red;

    public Color APoseColor = Color.yellow;

    public Color DeviceIdColor = Color.green;

    public Color EntityIdColor = Color.blue;

    /// <summary>
    /// Every occurrence is cut out of person.Id for the first label line. It must not be empty,
    /// since string.Replace throws ArgumentException for an empty search string.
    /// </summary>
    public string RemoveStrings = "Skeleton:Classic";

    public Vector2 Offset;

    public TMPro.FontStyles FontStyle;

    public float FontSize = 22f;

    /// <summary>
    /// World units added straight up from the reported head position.
    /// </summary>
    public float HeadOffset = 0.2f;

    /// <summary>
    /// Keyed by the model GameObject rather than the person id, so the cleanup in Update can use
    /// Unity's destroyed-object check on the key.
    /// </summary>
    private readonly Dictionary<GameObject, ProjectedLabel> _labelByModel = new Dictionary<GameObject, ProjectedLabel>();

    /// <summary>
    /// Null, empty and any integer below zero count as no entity, while non-numeric ids count as
    /// valid. For example, "-1" is rejected, and both "7" and "abc" are accepted.
    /// </summary>
    private bool IsEntityIdValid(string entityId)
    {
        return
            !string.IsNullOrEmpty(entityId) &&
            !(int.TryParse(entityId, out var result) && result < 0);
    }

    private string GetFormattedLabelText(Person person)
    {
        SkeletonReply skeletonReply = person.LastSkeleton.skeletonReply;
        string personId = person.Id.Replace(RemoveStrings, "");
        string deviceId = person.LastSkeleton.skeletonReply.DeviceId.TrimMiddle(4, 4);
        string entityText = string.Empty;

        if (IsEntityIdValid(skeletonReply.EntityId))
        {
            entityText = skeletonReply.EntityId + ": " + skeletonReply.EntityDisplayName;

            if (SkeletonConsumer.Instance)
            {
                AR51Character character = null;

                // Because && binds tighter than ||, this reads (entity-id match && character) ||
                // (display-name match && character). The display-name lookup runs only if the id
                // lookup fails or finds a destroyed or null character.
                if (CharacterMappingHelper.TryFind(SkeletonConsumer.Instance.CharacterPrefabByEntityId, skeletonReply.EntityId, ref character)
                    && character ||
                    CharacterMappingHelper.TryFind(SkeletonConsumer.Instance.CharacterPrefabByEntityDisplayName, skeletonReply.EntityDisplayName, ref character)
                    && character)
                {
                    entityText = entityText + " - " + character.name;
                }
            }
            else
            {
                this.LogWarning("SkeletonConsumer is null.");
            }
        }

        string colorHex = Color.ToHex();
        string deviceIdColorHex = DeviceIdColor.ToHex();
        string entityIdColorHex = EntityIdColor.ToHex();
        // Three lines, each wrapped in a TextMeshPro color tag. When the entity id is invalid, the
        // middle line stays empty, so the label shows a blank line.
        string label = "<color=#" + colorHex + ">" + personId + "</color>\n<color=#" + entityIdColorHex + ">" + entityText + "</color>\n<color=#" + deviceIdColorHex + ">" + deviceId + "</color>";

        if (person.IsAPose)
        {
            // Prepended, so "A-Pose" becomes the first line above the id.
            label = "<color=#" + APoseColor.ToHex() + ">A-Pose</color>\n" + label;
        }

        return label;
    }

    private void Update()
    {
        if (!SkeletonConsumer.Instance)
        {
            return;
        }

        foreach (Person person in SkeletonConsumer.Instance.Persons)
        {
            Vector3 headPosition = person.HeadPosition + HeadOffset * Vector3.up;

            if (!_labelByModel.TryGetValue(person.Model, out var label))
            {
                var labelObject = new GameObject(person.Id);
                // Labels are children of this controller. Their first position snaps straight to
                // the head so smoothing does not start from the origin.
                labelObject.transform.SetParent(base.transform, worldPositionStays: false);
                label = labelObject.AddComponent<ProjectedLabel>();
                _labelByModel.Add(person.Model, label);
                label.transform.position = headPosition;
            }

            label.Camera = Camera;
            label.Container = Container;
            label.Text = GetFormattedLabelText(person);
            // Reset to white every frame; the per-line colours come from the color tags in Text.
            label.Color = Color.white;
            label.Offset = Offset;
            label.FontStyle = FontStyle;
            label.FontSize = FontSize;
            label.transform.position = Vector3.Lerp(label.transform.position, headPosition, 1f - SmoothFactor);

            // SetActive is called only when the state differs, which mirrors the model's
            // visibility without a call every frame.
            if (label.gameObject.activeSelf != person.IsModelGameObjectActive)
            {
                label.gameObject.SetActive(person.IsModelGameObjectActive);
            }
        }

        // `!m.Key` uses Unity's overloaded bool, which is true once the model GameObject has been
        // destroyed. The matches are copied into an array first because removing entries while
        // enumerating a Dictionary throws.
        KeyValuePair<GameObject, ProjectedLabel>[] removedLabels = _labelByModel.Where((KeyValuePair<GameObject, ProjectedLabel> m) => !m.Key).ToArray();

        foreach (var keyValuePair in removedLabels)
        {
            _labelByModel.Remove(keyValuePair.Key);
            Object.Destroy(keyValuePair.Value.gameObject);
        }
    }
}
