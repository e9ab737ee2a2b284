/*
 * Maps each anatomical rotation of a humanoid joint to one signed component of an Euler-angle
 * vector. Each per-joint mapping class holds one BioAxis choice per anatomical angle. Its getters
 * pass the caller's Euler angles through BioAxis.GetAngle, which picks the x, y or z component and
 * negates it for the negative variants. BiomechanicsMapping groups these per-joint mappings for
 * both body sides plus spine and head, so one serialized object describes how each joint's
 * rotation is read.
 */
using UnityEngine;

namespace OBDALIO.Unity.SDK.Exporters.Biomechanics
{
    public static class BioAxisExtensions
    {
        /// <summary>
        /// Returns the chosen component unchanged or negated, with no wrapping or range handling.
        /// For eulerAngles (10, 350, 0) and YNegative, the result is -350, not 10. Any value
        /// outside the six listed cases yields 0, so an unset or unknown axis reads as a zero angle
        /// instead of throwing.
        /// </summary>
        public static float GetAngle(this BioAxis axis, Vector3 eulerAngles)
        {
            switch (axis)
            {
                case BioAxis.XPositive:
                    return eulerAngles.x;
                case BioAxis.XNegative:
                    return -eulerAngles.x;
                case BioAxis.YPositive:
                    return eulerAngles.y;
                case BioAxis.YNegative:
                    return -eulerAngles.y;
                case BioAxis.ZPositive:
                    return eulerAngles.z;
                case BioAxis.ZNegative:
                    return -eulerAngles.z;
                default:
                    return 0f;
            }
        }
    }

    /// <summary>
    /// Serializable so Unity can store the axis choices with the owning object. The three fields
    /// are independent, so two may name the same axis, and then both getters return the same
    /// number.
    /// </summary>
    [System.Serializable]
    public class HeadMapping
    {
        public BioAxis SideFlexion;
        public BioAxis FlexionExtension;
        public BioAxis HorizontalRotation;

        /// <summary>
        /// Each getter is a pure pass-through with no state, so its result depends only on the axis
        /// stored in the matching field and the vector given.
        /// </summary>
        public float GetSideFlexion(Vector3 eulerAngles) => SideFlexion.GetAngle(eulerAngles);
        public float GetFlexionExtension(Vector3 eulerAngles) => FlexionExtension.GetAngle(eulerAngles);
        public float GetHorizontalRotation(Vector3 eulerAngles) => HorizontalRotation.GetAngle(eulerAngles);
    }

    [System.Serializable]
    public class ShoulderMapping
    {
        public BioAxis FlexionExtension;
        public BioAxis AbductionAdduction;
        public BioAxis Rotation;

        public float GetFlexionExtension(Vector3 eulerAngles) => FlexionExtension.GetAngle(eulerAngles);
        public float GetAbductionAdduction(Vector3 eulerAngles) => AbductionAdduction.GetAngle(eulerAngles);
        public float GetRotation(Vector3 eulerAngles) => Rotation.GetAngle(eulerAngles);
    }

    [System.Serializable]
    public class HipMapping
    {
        public BioAxis FlexionExtension;
        public BioAxis AbductionAdduction;
        public BioAxis Rotation;

        public float GetFlexionExtension(Vector3 eulerAngles) => FlexionExtension.GetAngle(eulerAngles);
        public float GetAbductionAdduction(Vector3 eulerAngles) => AbductionAdduction.GetAngle(eulerAngles);
        public float GetRotation(Vector3 eulerAngles) => Rotation.GetAngle(eulerAngles);
    }

    /// <summary>
    /// Elbow, wrist and knee mappings expose only two anatomical angles each, so the remaining
    /// Euler component is never read for those joints.
    /// </summary>
    [System.Serializable]
    public class ElbowMapping
    {
        public BioAxis FlexionExtension;
        public BioAxis SupinationPronation;

        public float GetFlexionExtension(Vector3 eulerAngles) => FlexionExtension.GetAngle(eulerAngles);
        public float GetSupinationPronation(Vector3 eulerAngles) => SupinationPronation.GetAngle(eulerAngles);
    }

    [System.Serializable]
    public class WristMapping
    {
        public BioAxis FlexionExtension;
        public BioAxis AbductionAdduction;

        public float GetFlexionExtension(Vector3 eulerAngles) => FlexionExtension.GetAngle(eulerAngles);
        public float GetAbductionAdduction(Vector3 eulerAngles) => AbductionAdduction.GetAngle(eulerAngles);
    }

    [System.Serializable]
    public class KneeMapping
    {
        public BioAxis FlexionExtension;
        public BioAxis Rotation;

        public float GetFlexionExtension(Vector3 eulerAngles) => FlexionExtension.GetAngle(eulerAngles);
        public float GetRotation(Vector3 eulerAngles) => Rotation.GetAngle(eulerAngles);
    }

    /// <summary>
    /// Ankle angles follow the same rule as the other joints: each of the three may point at any
    /// component and sign, with no check that they differ.
    /// </summary>
    [System.Serializable]
    public class AnkleMapping
    {
        public BioAxis DorsiflexionPlantarflexion;
        public BioAxis AbductionAdduction;
        public BioAxis InversionEversion;

        public float GetDorsiflexionPlantarflexion(Vector3 eulerAngles) => DorsiflexionPlantarflexion.GetAngle(eulerAngles);
        public float GetAbductionAdduction(Vector3 eulerAngles) => AbductionAdduction.GetAngle(eulerAngles);
        public float GetInversionEversion(Vector3 eulerAngles) => InversionEversion.GetAngle(eulerAngles);
    }

    [System.Serializable]
    public class SpineMapping
    {
        public BioAxis HorizontalRotation;
        public BioAxis SideFlexion;
        public BioAxis FlexionExtension;

        public float GetHorizontalRotation(Vector3 eulerAngles) => HorizontalRotation.GetAngle(eulerAngles);
        public float GetSideFlexion(Vector3 eulerAngles) => SideFlexion.GetAngle(eulerAngles);
        public float GetFlexionExtension(Vector3 eulerAngles) => FlexionExtension.GetAngle(eulerAngles);
    }

    /// <summary>
    /// Every field is initialized inline so a freshly constructed instance never holds null joint
    /// mappings. Each left and right pair uses separate instances, so changing one side's axes does
    /// not change the other.
    /// </summary>
    [System.Serializable]
    public class BiomechanicsMapping
    {
        public ShoulderMapping LeftShoulder = new ShoulderMapping();
        public ShoulderMapping RightShoulder = new ShoulderMapping();
        
        public ElbowMapping LeftElbow = new ElbowMapping();
        public ElbowMapping RightElbow = new ElbowMapping();

        public WristMapping LeftWrist = new WristMapping();
        public WristMapping RightWrist = new WristMapping();

        public HipMapping LeftHip = new HipMapping();
        public HipMapping RightHip = new HipMapping();

        public KneeMapping LeftKnee = new KneeMapping();
        public KneeMapping RightKnee = new KneeMapping();

        public AnkleMapping LeftAnkle = new AnkleMapping();
        public AnkleMapping RightAnkle = new AnkleMapping();

        /// <summary>
        /// Spine and head are single mappings with no left or right side, so one axis choice serves
        /// the whole segment.
        /// </summary>
        public SpineMapping Spine = new SpineMapping();

        public HeadMapping Head = new HeadMapping();
    }
    
    public class BiomechanicsMappingComponent : MonoBehaviour
    {
    }
}
