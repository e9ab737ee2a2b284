/// <summary>
/// String constants for camera setting field names, where each constant's value is spelled exactly
/// like its own name: exposure, gamma, gain, contrast, saturation, per-channel gains and rotation.
/// </summary>
public static class CameraFields
{
    public const string ExposureTime = "ExposureTime";
    public const string Gamma = "Gamma";
    public const string Gain = "Gain";
    public const string Contrast = "Contrast";
    public const string Saturation = "Saturation";
    public const string GainR = "GainR";
    public const string GainG = "GainG";
    public const string GainB = "GainB";
    public const string Rotate180 = "Rotate180";
}
