// Stand-in for Battlehub's ProBuilder integration (Battlehub.ProBuilderIntegration): types the save-load type model names, only what 002_Meta uses.
namespace Battlehub.ProBuilderIntegration
{
    public partial class PBFace
    {
    }

    public partial class PBAutoUnwrapSettings
    {
    }
}
