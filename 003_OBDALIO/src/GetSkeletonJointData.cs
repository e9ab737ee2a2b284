/*
 * Logs, every frame, the world position and Euler rotation of the hips bone of the first person
 * SkeletonConsumer reports, or a notice when nobody is present.
 */
using OBDALIO.Unity.SDK;
using System.Linq;
using UnityEngine;

public class GetSkeletonJointData : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        Person person = Singleton<SkeletonConsumer>.Instance.Persons.FirstOrDefault();
        if (person == null)
        {
            Debug.Log("No one in the space");
            return;
        }
        Transform hips = person.Model.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Hips);
        Debug.Log($"Hips positions: {hips.position}, Hip euler rotation: {hips.eulerAngles}");
    }
}
