/*
 * Plain data exchanged between the joint drawers and the draw manager: an arc description plus
 * serializable per-joint display toggles, each with its own radius multiplier. Drawers fill these
 * values and the manager only reads them.
 */
using System;
using UnityEngine;

namespace OBDALIO.Biomech
{
    /// <summary>
    /// Lightweight geometry spec for a circular arc.
    /// </summary>
    public struct ArcSpec
    {
        public Vector3 origin;
        public Vector3 planeNormal;       // normal of the plane in which the arc lies
        public Vector3 startDirection;    // starting heading within that plane
        public float sweepDegrees;        // counterclockwise positive around planeNormal
        public float radius;              // metres
        public Color color;
        public string label;              // optional- may be empty
        public bool valid;                // gate: only draw when true

        /// <summary>
        /// All four conditions must hold; squared lengths are compared with eps, so with the
        /// default 1e-6 any direction shorter than 0.001 is rejected.
        /// </summary>
        public bool IsRenderable(float eps = 1e-6f) => valid && radius > eps && startDirection.sqrMagnitude > eps && planeNormal.sqrMagnitude > eps;
    }

    /// <summary>
    /// Couple visualization flags for per-joint/per-side display controls.
    /// </summary>
    [Serializable]
    public class ShoulderVisualFlags
    {
        public bool showAbduction; public bool showAdduction; public bool showFlexion; public bool showExtension; public bool showInternalRotation; public bool showExternalRotation; public bool showAbductionContinuous360;
        public bool showValidityBadges;
        /// <summary>
        /// Multiplies the global scale in each joint's radius; a value of 0 leaves that joint with
        /// no drawable arc.
        /// </summary>
        public float localRadiusScale = 1f;
    }

    [Serializable]
    public class ElbowVisualFlags
    {
        public bool showFlexion; public bool showExtension; public bool showPronation; public bool showSupination;
        public bool showValidityBadges; public float localRadiusScale = 1f;
    }

    [Serializable]
    public class WristVisualFlags
    {
        public bool showFlexion; public bool showExtension; public bool showUlnarDeviation; public bool showRadialDeviation;
        public bool showValidityBadges; public float localRadiusScale = 1f;
    }

    [Serializable]
    public class HipVisualFlags
    {
        public bool showAbduction; public bool showAdduction; public bool showFlexion; public bool showExtension; public bool showInternalRotation; public bool showExternalRotation;
        public bool showValidityBadges; public float localRadiusScale = 1f;
    }

    [Serializable]
    public class KneeVisualFlags
    {
        public bool showFlexion; public bool showExtension; public bool showVarus; public bool showValgus; public bool showTibialInternal; public bool showTibialExternal;
        public bool showValidityBadges; public float localRadiusScale = 1f;
    }

    [Serializable]
    public class AnkleFootVisualFlags
    {
        /// <summary>
        /// FPA controls the foot progression text label; the other four toggles gate the ankle
        /// arcs.
        /// </summary>
        public bool showDorsiflexion; public bool showPlantarflexion; public bool showInversion; public bool showEversion; public bool showFPA; 
        public bool showValidityBadges; public float localRadiusScale = 1f; 
    }
}
