public partial interface IEmulatorSettings
{
    IEmulatorSettings.ISkeletonSettings SkeletonSettings { get; }
    IEmulatorSettings.IObjectDetectionSettings ObjectDetectionSettings { get; }

    /// <summary>
    /// Flags for emulating object detection, where registration and the objects themselves can be
    /// switched on independently.
    /// </summary>
    public interface IObjectDetectionSettings
    {
        bool EmulateRegistration { get; }
        bool EmulateObjects { get; }
    }
}
