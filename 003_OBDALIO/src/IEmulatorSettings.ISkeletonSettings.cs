public partial interface IEmulatorSettings
{
    /// <summary>
    /// Settings of the skeleton emulation; it has none of its own yet.
    /// </summary>
    public interface ISkeletonSettings
    {
    }
}
