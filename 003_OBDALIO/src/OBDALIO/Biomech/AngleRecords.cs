/*
 * Per-joint angle records for the ankle and foot, elbow, hip, knee, shoulder and wrist, with every
 * angle in degrees. Each motion is kept as two opposite fields, such as flexion and extension,
 * rather than as one signed value. AngleValidity flags mark which groups of angles hold usable
 * values. A free-text Notes field travels with each record.
 */
using System;
using UnityEngine;

namespace OBDALIO.Biomech
{
    /// <summary>
    /// Serializable lets Unity store these structs and show them in the inspector.
    /// </summary>
    [Serializable]
    public struct AnkleFootAngles
    {
        public float DorsiflexionDeg;
        public float PlantarflexionDeg;
        public float InversionDeg;
        public float EversionDeg;
        public float FootProgressionDeg;
        /// <summary>
        /// Each flag covers a group of the angles above, not a single field.
        /// </summary>
        public AngleValidity AnkleValid;
        public AngleValidity SubtalarValid;
        public AngleValidity FPAValid;
        /// <summary>
        /// TextArea makes the Unity inspector edit Notes in a multi-line box.
        /// </summary>
        [TextArea]
        public string Notes;
    }

    [Serializable]
    public struct ElbowAngles
    {
        public float FlexionDeg;
        public float ExtensionDeg;
        public float PronationDeg;
        public float SupinationDeg;
        public AngleValidity FlexionValid;
        public AngleValidity PronationValid;
        [TextArea]
        public string Notes;
    }

    [Serializable]
    public struct HipAngles
    {
        public float AbductionDeg;
        public float AdductionDeg;
        public float FlexionDeg;
        public float ExtensionDeg;
        public float InternalRotationDeg;
        public float ExternalRotationDeg;
        public AngleValidity AbductionValid;
        public AngleValidity FlexionValid;
        public AngleValidity AxialValid;
        [TextArea]
        public string Notes;
    }

    [Serializable]
    public struct KneeAngles
    {
        public float FlexionDeg;
        public float ExtensionDeg;
        public float VarusDeg;
        public float ValgusDeg;
        public float TibialInternalDeg;
        public float TibialExternalDeg;
        public AngleValidity FlexionValid;
        public AngleValidity SecondaryValid;
        [TextArea]
        public string Notes;
    }

    [Serializable]
    public struct ShoulderAngles
    {
        public float AbductionDeg;
        public float AdductionDeg;
        public float FlexionDeg;
        public float ExtensionDeg;
        public float InternalRotationDeg;
        public float ExternalRotationDeg;
        /// <summary>
        /// Only the shoulder record also keeps abduction on a full 0 to 360 scale, alongside the
        /// split abduction and adduction pair.
        /// </summary>
        public float Abduction0to360Deg;
        public AngleValidity AbductionValid;
        public AngleValidity FlexionValid;
        public AngleValidity AxialValid;
        /// <summary>
        /// IsAxialObservable is a plain bool kept apart from the AxialValid flag.
        /// </summary>
        public bool IsAxialObservable;
        [TextArea]
        public string Notes;
    }

    [Serializable]
    public struct WristAngles
    {
        public float FlexionDeg;
        public float ExtensionDeg;
        public float UlnarDeviationDeg;
        public float RadialDeviationDeg;
        public AngleValidity FlexionValid;
        public AngleValidity DeviationValid;
        [TextArea]
        public string Notes;
    }
}
