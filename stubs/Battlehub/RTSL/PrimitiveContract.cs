// Stand-in for Battlehub's runtime save-load (Battlehub.RTSL): runtime types the type model names, only what 002_Meta uses.
namespace Battlehub.RTSL
{
    public partial class PrimitiveContract
    {
    }

    public partial class PrimitiveContract<T> : PrimitiveContract
    {
    }

    public partial class IntArray
    {
    }

    public partial class PersistentDescriptor<TID>
    {
    }
}
