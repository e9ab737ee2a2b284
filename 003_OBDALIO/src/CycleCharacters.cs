/*
 * On each release of KeyCode, steps cyclically through Indexes and replaces the character of the
 * person chosen by ArgMin over hip distance from the world origin with the CharacterPrefabs entry
 * at that index.
 */
using OBDALIO.Unity.SDK;
using UnityEngine;

public class CycleCharacters : MonoBehaviour
{
    private int _currentIndex;

    public int[] Indexes = new int[ 1 ];
    public KeyCode KeyCode = KeyCode.F9;

    private void Update()
    {
        if ( !Input.GetKeyUp( KeyCode ) )
        {
            return;
        }

        // The index advances before use, so with three entries the first press picks entry 1, then
        // 2, then 0.
        _currentIndex = ( _currentIndex + 1 ) % Indexes.Length;
        var closest = SkeletonConsumer.Instance.Persons.ArgMin( p => p.Character.Animator.GetBoneTransform( HumanBodyBones.Hips ).position.magnitude );

        var characterIndex = Indexes[ _currentIndex ];
        if ( closest is not null )
        {
            SkeletonConsumer.Instance.OverrideCharacter( closest, SkeletonConsumer.Instance.CharacterPrefabs[ characterIndex ].name );
        }
    }
}
