/*
 * On enable, this picks the tracked person whose hips are nearest the world origin, gives them a
 * chosen character prefab, and turns on visualization and skeleton. On disable, it restores that
 * person's character and turns both off. The property grid is refreshed after each change.
 */
using OBDALIO.PropertyGrid;
using OBDALIO.Unity.SDK;
using UnityEngine;

public class ShowAnalytics : MonoBehaviour
{
    private Person _person;
    public int CharacterIndex = 0;

    public void OnEnable()
    {
        _person = SkeletonConsumer.Instance.Persons.ArgMin(p =>
            p.Character.Animator.GetBoneTransform(HumanBodyBones.Hips).position.magnitude);

        if (_person != null)
        {
            // CharacterIndex must be a valid index into CharacterPrefabs. The prefab's name
            // selects the override.
            SkeletonConsumer.Instance.OverrideCharacter(_person, SkeletonConsumer.Instance.CharacterPrefabs[CharacterIndex].name);
        }
        SkeletonConsumer.Instance.ShowVisualization = true;
        SkeletonConsumer.Instance.ShowSkeleton = true;
        FindAnyObjectByType<PropertyGrid>()?.ModelToView();
    }

    public void OnDisable()
    {
        if (_person != null)
        {
            // Gives the person back the character its entity maps to.
            SkeletonConsumer.Instance.ResetCharacter(_person.Id);
        }
        SkeletonConsumer.Instance.ShowVisualization = false;
        SkeletonConsumer.Instance.ShowSkeleton = false;
        FindAnyObjectByType<PropertyGrid>().ModelToView();
    }
}
