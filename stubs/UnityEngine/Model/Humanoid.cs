// Stand-in for the Unity engine (UnityEngine): humanoid avatar description records that the save-load type model names, only what 002_Meta uses.
namespace UnityEngine
{
    public partial struct HumanBone
    {
    }

    public partial struct HumanDescription
    {
    }

    public partial struct HumanLimit
    {
    }

    public partial struct SkeletonBone
    {
    }
}
