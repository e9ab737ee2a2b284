/*
 * Serializable set of three joint rotation angles: flexion-extension, abduction-adduction and
 * internal-external rotation.
 */
using System;

[Serializable]
public struct BioAngles
{
    public float FlexionExtension;
    public float AbductionAdduction;
    public float InternalExternalRotation;
}
