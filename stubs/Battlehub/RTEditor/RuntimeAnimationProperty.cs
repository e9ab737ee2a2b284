// Stand-in for Battlehub's runtime editor (Battlehub.RTEditor): a type the save-load type model names, only what 002_Meta uses.
namespace Battlehub.RTEditor
{
    public partial class RuntimeAnimationProperty
    {
    }
}
