/*
 * Scores how closely two humanoid Animators match in pose and shows the result in logs and gizmos.
 * Each skeleton is first mapped into its own body frame, centred between the upper legs and scaled
 * by hip-to-neck length, so position, facing and body size drop out. Compare then measures
 * distances between matching bones, and AngleCompare measures angles between bone directions. Each
 * turns the average into a 0–1 score through exp(-x). Update logs scores against the Target and
 * every tracked person, and OnDrawGizmos colours the Target's bones by their per-bone score.
 */
using OBDALIO.Unity.SDK;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
    public class HumanoidPoseCompare : MonoBehaviour
    {
        public Animator Source;
        public Animator Target;
        public bool IsUseSkeletonConsumerModel;

        /// <summary>
        /// Builds the matrix that takes world space into a body frame. Local X runs from left to
        /// right upper leg and local Y points toward the neck. Local Z is their cross product, and
        /// Y is re-orthogonalised against X. Example: a hip midpoint at (0,1,0) and a neck at
        /// (0,1.5,0) give a scale of 0.5, so the neck maps to local (0,1,0).
        /// </summary>
        private static Matrix4x4 GetNormalizeTransform(Animator a)
        {
            Vector3 leftUpperLegP = a.GetBoneTransform(HumanBodyBones.LeftUpperLeg).position;
            Vector3 rightUpperLegP = a.GetBoneTransform(HumanBodyBones.RightUpperLeg).position;
            Vector3 neckP = a.GetBoneTransform(HumanBodyBones.Neck).position;

            Vector3 origin = 0.5f * (leftUpperLegP + rightUpperLegP);

            Vector3 z = (neckP - origin).normalized;
            Vector3 x = (rightUpperLegP - leftUpperLegP).normalized;

            Vector3 y = Vector3.Cross(x, z).normalized;
            z = Vector3.Cross(y, x).normalized;
            
            // The Matrix4x4 constructor takes columns, so x, z and y become local X, Y and Z in
            // that order.
            var rotation = new Matrix4x4(x, z, y, new Vector4(0, 0, 0, 1));
            
            Vector3 scale = Vector3.one * (neckP - origin).magnitude;
            return Matrix4x4.Inverse(Matrix4x4.TRS(origin, rotation.rotation, scale));
        }

        /// <summary>
        /// Uses the direction from each bone's parent transform to the bone, so every listed bone
        /// needs a parent. Vector3.Angle returns degrees, so a 1 degree difference already gives
        /// exp(-1), about 0.37.
        /// </summary>
        public static float AngleCompare(Animator a, Animator b, HumanBodyBones[] bonesToCompare,
            out float[] scorePerBone)
        {
            Matrix4x4 normalizeA = GetNormalizeTransform(a);
            Matrix4x4 normalizeB = GetNormalizeTransform(b);
            
            var directionsA = bonesToCompare
                .Select(bone =>  (a.GetBoneTransform(bone).position - a.GetBoneTransform(bone).parent.position).normalized)
                .ToArray();
            var directionsB = bonesToCompare
                .Select(bone =>  (b.GetBoneTransform(bone).position - b.GetBoneTransform(bone).parent.position).normalized)
                .ToArray();
            
            // MultiplyVector ignores translation but still applies the inverse rotation and the
            // inverse scale.
            var directionsANormalized = directionsA.Select(p => normalizeA.MultiplyVector(p)).ToArray();
            var directionsBNormalized = directionsB.Select(p => normalizeB.MultiplyVector(p)).ToArray();

            float[] angles = directionsANormalized.Zip(directionsBNormalized,
                (directionA, directionB) =>
                    Vector3.Angle(directionA, directionB)).ToArray();
            scorePerBone = angles.Select(d => Mathf.Exp(-(d))).ToArray();
            // Averages the raw angles before exponentiating, rather than averaging the per-bone
            // scores. An empty bone array makes Average throw.
            return Mathf.Exp(-(angles.Average()));
        }

        public static float Compare(Animator a, Animator b, HumanBodyBones[] bonesToCompare, out float[] scorePerBone)
        {
            Matrix4x4 normalizeA = GetNormalizeTransform(a);
            Matrix4x4 normalizeB = GetNormalizeTransform(b);

            var posesA = bonesToCompare.Select(bone => a.GetBoneTransform(bone).position).ToArray();
            var posesB = bonesToCompare.Select(bone => b.GetBoneTransform(bone).position).ToArray();

            var posesANormalized = posesA.Select(p => normalizeA.MultiplyPoint(p)).ToArray();
            var posesBNormalized = posesB.Select(p => normalizeB.MultiplyPoint(p)).ToArray();

            // Distances are in units of each body's hip-to-neck length. Example: d = 0 scores 1
            // and d = 1 scores about 0.37.
            var distances = posesANormalized
                .Zip(posesBNormalized, (posA, posB) => (posA - posB).magnitude).ToArray();
            
            scorePerBone = distances.Select(d => Mathf.Exp(-(d))).ToArray();
            return Mathf.Exp(-(distances.Average()));
        }

        /// <summary>
        /// The order of this array sets the order of the per-bone score arrays and of the spheres
        /// drawn in OnDrawGizmos.
        /// </summary>
        public HumanBodyBones[] BonesToCompare = new[]
        {
            HumanBodyBones.LeftUpperArm, HumanBodyBones.LeftLowerArm, HumanBodyBones.LeftHand,
            HumanBodyBones.RightUpperArm, HumanBodyBones.RightLowerArm, HumanBodyBones.RightHand,
            HumanBodyBones.LeftUpperLeg, HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftFoot,
            HumanBodyBones.RightUpperLeg, HumanBodyBones.RightLowerLeg, HumanBodyBones.RightFoot
        };

        public Gradient GizmoGradient = new Gradient()
        {
            colorKeys = new GradientColorKey[] {
                new GradientColorKey(Color.red, 0f),
                new GradientColorKey(Color.green, 1f)
            }
        };
        

        private void Update()
        {
            if (IsUseSkeletonConsumerModel)
            {
                // Gives null when there are no persons, which then triggers the warning below.
                Target = Singleton<SkeletonConsumer>.Instance.Persons.FirstOrDefault()?.Model.GetComponent<Animator>();
            }
            
            if (Source == null || Target == null || !Source.isHuman || !Target.isHuman)
            {
                Debug.LogWarning(
                    "Cannot calculate distance, please set the fields Source and/or Target to humanoid animators");
                return;
            }

            float score = Compare(Source, Target, BonesToCompare, out float[] distancePerBone);
            
            Debug.Log("Score: " + System.Math.Round(score, 2));

            foreach (var person in Singleton<SkeletonConsumer>.Instance.Persons)
            {
                var model = person.Model.GetComponent<Animator>();

                var score1 = Compare(Source, model, BonesToCompare, out var distancePerBone1);
                var scoreAngle = AngleCompare(Source, model, BonesToCompare, out var scorePerBone);
                
                Debug.Log($"Distatnce from target to person: {person.Id} is: {score1} angular: {scoreAngle}");
            }
        }

        private void OnDrawGizmos()
        {
            if (Source == null || Target == null || !Source.isHuman || !Target.isHuman)
                return;

            float score = Compare(Source, Target, BonesToCompare, out float[] scorePerBone);
            var normalize = GetNormalizeTransform(Target);

            var poses = BonesToCompare.Select(bone => Target.GetBoneTransform(bone).position).ToArray();
            // Index i matches between the bone positions and scorePerBone, since both follow
            // BonesToCompare. Gradient value 0 is red and 1 is green.
            for (int i = 0; i < poses.Length; i++)
            {
                var pos = poses[i];
                var boneScore = scorePerBone[i];
                Gizmos.color = GizmoGradient.Evaluate(boneScore);
                Gizmos.DrawWireSphere(pos, 0.1f);

            }
        }
    }
