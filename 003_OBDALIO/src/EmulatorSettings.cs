/*
 * Exposes two inspector flags through IEmulatorSettings. The component returns itself as both the
 * skeleton and the object-detection settings, and explicit interface members map each flag to its
 * property.
 */
using UnityEngine;

public class EmulatorSettings : MonoBehaviour, IEmulatorSettings, IEmulatorSettings.ISkeletonSettings, IEmulatorSettings.IObjectDetectionSettings
{
    [Header("Emulator")]
    public bool EmulateObjectDetectionRegistration;
    public bool EmulateObjectDetectionObjects;

    IEmulatorSettings.ISkeletonSettings IEmulatorSettings.SkeletonSettings => this;

    IEmulatorSettings.IObjectDetectionSettings IEmulatorSettings.ObjectDetectionSettings => this;

    bool IEmulatorSettings.IObjectDetectionSettings.EmulateRegistration => EmulateObjectDetectionRegistration;

    bool IEmulatorSettings.IObjectDetectionSettings.EmulateObjects => EmulateObjectDetectionObjects;
}
