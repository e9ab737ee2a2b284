// Stand-in for the Assimp library (AssimpNet): the Assimp.Configs namespace, which the project imports without using a member of it.
namespace Assimp.Configs
{
    public abstract partial class PropertyConfig
    {
    }
}
