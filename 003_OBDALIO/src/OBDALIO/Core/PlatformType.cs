namespace OBDALIO.Core
{
    /// <summary>
    /// The platform a component runs on. Declared here rather than in the contracts, whose C#
    /// generator would rename iOSARKit; it travels as ComponentDescriptor.PlatformId.
    /// </summary>
    public enum PlatformType
    {
        Unknown = 0,
        Android = 1,
        AndroidARCore = 2,
        AndroidDebug = 3,
        WindowsEditor = 4,
        WindowsPlayer = 5,
        MacOSPlayer = 6,
        iOSARKit = 7,
        PicoHeadset = 8,
    }
}
