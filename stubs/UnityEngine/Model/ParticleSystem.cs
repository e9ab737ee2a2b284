// Stand-in for the Unity engine (UnityEngine): the particle system's module types that the save-load type model names, only what 002_Meta uses.
namespace UnityEngine
{
    public enum ParticleSystemForceFieldShape
    {
        Sphere = 0,
        Hemisphere = 1,
        Cylinder = 2,
        Box = 3,
    }

    public partial class ParticleSystem
    {
        public partial struct Burst { }
        public partial struct CollisionModule { }
        public partial struct ColorBySpeedModule { }
        public partial struct ColorOverLifetimeModule { }
        public partial struct CustomDataModule { }
        public partial struct EmissionModule { }
        public partial struct ExternalForcesModule { }
        public partial struct ForceOverLifetimeModule { }
        public partial struct InheritVelocityModule { }
        public partial struct LightsModule { }
        public partial struct LimitVelocityOverLifetimeModule { }
        public partial struct MainModule { }
        public partial struct MinMaxCurve { }
        public partial struct MinMaxGradient { }
        public partial struct NoiseModule { }
        public partial struct RotationBySpeedModule { }
        public partial struct RotationOverLifetimeModule { }
        public partial struct ShapeModule { }
        public partial struct SizeBySpeedModule { }
        public partial struct SizeOverLifetimeModule { }
        public partial struct SubEmittersModule { }
        public partial struct TextureSheetAnimationModule { }
        public partial struct TrailModule { }
        public partial struct TriggerModule { }
        public partial struct VelocityOverLifetimeModule { }
    }
}
