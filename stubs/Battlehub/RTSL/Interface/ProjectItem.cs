// Stand-in for Battlehub's runtime save-load (Battlehub.RTSL.Interface): project and asset records the type model names, only what 002_Meta uses.
namespace Battlehub.RTSL.Interface
{
    public partial class ProjectItem
    {
    }

    public partial class AssetItem<TID> : ProjectItem
    {
    }

    public partial class LegacyAssetItem : ProjectItem
    {
    }

    public partial class ProjectInfo
    {
    }

    public partial class AssetBundleInfo
    {
    }

    public partial class AssetBundleItemInfo
    {
    }

    public partial class PrefabPart
    {
    }

    public partial class Preview
    {
    }

    public partial class Preview<TID>
    {
    }
}
