/*
 * Collects a take from the live streams. While recording, handlers subscribed on the skeleton and
 * object detection consumers copy each received reply into CurrentAnimation and note its capture
 * time. Then LateUpdate, once per engine frame that brought data, solves the characters and calls
 * RecordFrame, which samples the shown characters' transforms and the active tracked items into
 * curves keyed by Transform. StartRecording must come before any data is kept, and StopRecording
 * unsubscribes again; Delete and Clear stop a recording that would otherwise lose its take. File
 * takes are only added to the list, with frames and no curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBDALIO.GRPC.CVS;
using UnityEngine;

namespace OBDALIO.Unity.SDK.Recorder
{
    /// <summary>
    /// Records takes and keeps the list of them. While recording, every skeleton and detection the
    /// consumers receive is kept as the take's frames, and after each frame that brought new data
    /// the pose of every shown character and tracked item is added to the take's curves.
    /// </summary>
    public class RecorderManager : Singleton<RecorderManager>
    {
        /// <summary>
        /// Every humanoid bone, ordered so that AllHumanBodyBones[(int)bone] == bone (the engine's
        /// end marker is no bone).
        /// </summary>
        public static readonly HumanBodyBones[] AllHumanBodyBones = Enum.GetValues(typeof(HumanBodyBones)).Cast<HumanBodyBones>()
            .Where(b => Enum.GetName(typeof(HumanBodyBones), b) != "LastBone").OrderBy(b => (int)b).ToArray();

        /// <summary>
        /// Every take, recorded or read from a file, in the order added; CurrentAnimation is also
        /// one of them until Delete or Clear removes it.
        /// </summary>
        private readonly List<Animation> _animations = new List<Animation>();
        private SkeletonConsumer _skeletonConsumer;
        private ObjectDetectionConsumer _objectDetectionConsumer;
        /// <summary>
        /// The largest capture time among the replies received since the last LateUpdate; it sets
        /// the time of the curves' next keys.
        /// </summary>
        private double _latestCaptureTime;
        /// <summary>
        /// Set by each received reply and cleared by LateUpdate, so a frame is recorded only once
        /// per engine frame however many replies came.
        /// </summary>
        private bool _hasNewFrame;

        public event EventHandler IsRecordingChanged;

        public event EventHandler AnimationListChanged;

        public bool IsRecording { get; private set; }

        /// <summary>
        /// The take being recorded, or the last one recorded.
        /// </summary>
        public Animation CurrentAnimation { get; private set; }

        /// <summary>
        /// A copy, so callers may enumerate it while takes are added or deleted.
        /// </summary>
        public IEnumerable<Animation> Animations => _animations.ToArray();

        public void StartRecording(string name)
        {
            // The call is refused rather than starting a second take, since only one set of
            // handlers feeds CurrentAnimation.
            if (IsRecording)
            {
                this.LogError($"Cannot start recording {name}: {CurrentAnimation.Name} is being recorded.");
                return;
            }

            CurrentAnimation = new Animation(name);
            _animations.Add(CurrentAnimation);
            // Cleared so a reply noted during an earlier take is not recorded into this one.
            _hasNewFrame = false;
            Subscribe();
            IsRecording = true;
            this.Log($"Recording {name}.");
            // The list event comes before the state event, so a listener of IsRecordingChanged
            // already finds the new take in Animations.
            AnimationListChanged?.Invoke(this, EventArgs.Empty);
            IsRecordingChanged?.Invoke(this, EventArgs.Empty);
        }

        public void StopRecording()
        {
            if (!IsRecording)
            {
                this.LogWarning("Cannot stop recording: nothing is being recorded.");
                return;
            }

            // CurrentAnimation stays set, so the finished take is still the one the log below and
            // later callers refer to.
            Unsubscribe();
            IsRecording = false;
            this.Log($"Recorded {CurrentAnimation.Name}: {CurrentAnimation.Frames.Count} frames, {CurrentAnimation.Duration:N2} s.");
            IsRecordingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds the pose of every shown character and tracked item to the animation's curves, at
        /// deltaTime seconds from its start.
        /// </summary>
        public void RecordFrame(Animation animation, float deltaTime)
        {
            // Only the animation is checked; with no consumer in the scene the method records
            // nothing and still returns normally.
            if (animation == null)
            {
                this.LogError("Cannot record a frame of no animation.");
                return;
            }

            var skeletonConsumer = SkeletonConsumer.Instance;
            if (skeletonConsumer)
            {
                foreach (var person in skeletonConsumer.Persons)
                {
                    // Persons whose character is hidden, such as inactive ones the consumer keeps,
                    // get no key this frame, leaving a gap in their curves rather than a held
                    // pose.
                    if (person.IsModelGameObjectActive)
                    {
                        RecordPerson(animation, person, deltaTime);
                    }
                }
            }

            var objectDetectionConsumer = ObjectDetectionConsumer.Instance;
            if (objectDetectionConsumer)
            {
                foreach (var item in objectDetectionConsumer.TrackedObjects)
                {
                    if (item && item.gameObject.activeInHierarchy)
                    {
                        // The item is its own root, so its curve path is just its own name.
                        var curve = GetCurve(animation, item.transform, item.transform);
                        curve.Prefab = item.gameObject;
                        // Set every frame to the same curve, so the id keeps mapping to the curve
                        // of the item's transform.
                        animation.AnimationCurvesByItemId[item.Id] = curve;
                        curve.Record(item.transform, deltaTime);
                    }
                }
            }
        }

        public void Delete(Animation animation)
        {
            // Deleting the current take stops the recording first, so the handlers never write
            // into a take that is gone from the list.
            if (animation == CurrentAnimation)
            {
                if (IsRecording)
                {
                    StopRecording();
                }
                CurrentAnimation = null;
            }
            // Remove returns false for a take not in the list, such as one already deleted, and no
            // event is raised then.
            if (_animations.Remove(animation))
            {
                AnimationListChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Clear()
        {
            if (IsRecording)
            {
                StopRecording();
            }
            CurrentAnimation = null;
            _animations.Clear();
            // Raised even when the list was already empty.
            AnimationListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Adds a take read from a file; it is named by the file's path and has frames but no
        /// curves until it is solved.
        /// </summary>
        public Animation AddFileRecording(string fileName, IEnumerable<FrameMessage> messages)
        {
            // A null sequence gives a take with no frames instead of failing; the new take does
            // not become CurrentAnimation.
            var animation = new Animation(fileName, messages ?? Enumerable.Empty<FrameMessage>());
            _animations.Add(animation);
            AnimationListChanged?.Invoke(this, EventArgs.Empty);
            return animation;
        }

        private void RecordPerson(Animation animation, Person person, float deltaTime)
        {
            var character = person.Character;
            // The per-person array is made on the person's first recorded frame and indexed by
            // (int)bone, which matches AllHumanBodyBones' order.
            if (!animation.AnimationCurvesByPersonId.TryGetValue(person.Id, out var boneCurves))
            {
                animation.AnimationCurvesByPersonId[person.Id] = boneCurves = new AnimationCurve[AllHumanBodyBones.Length];
            }

            // Each transform DFS yields under the character gets a key; a character replaced by
            // the consumer has new transforms and so starts new curves.
            foreach (var transform in character.transform.DFS())
            {
                GetCurve(animation, transform, character.transform).Record(transform, deltaTime);
            }

            if (character.Animator)
            {
                foreach (var bone in AllHumanBodyBones)
                {
                    var transform = character.Animator.GetBoneTransform(bone);
                    // Only bones whose transform was recorded above have a curve; a bone the rig
                    // lacks gives null and its slot stays empty.
                    if (transform && animation.AnimationCurves.TryGetValue(transform, out var curve))
                    {
                        // For person "7" and the left hand bone the curve is named "7_LeftHand".
                        curve.Name = $"{person.Id}_{bone}";
                        curve.IsC3DPoint = true;
                        boneCurves[(int)bone] = curve;
                    }
                }
            }
        }

        private static AnimationCurve GetCurve(Animation animation, Transform transform, Transform root)
        {
            // A curve is created once per Transform and reused by every later frame.
            if (!animation.AnimationCurves.TryGetValue(transform, out var curve))
            {
                var path = transform.name;
                // The path climbs to the root and includes the root's name: Hips under Root under
                // character Char gives "Root/Hips", then "Char/Root/Hips", and the loop stops at
                // Char.
                for (var t = transform; t != root && t.parent; t = t.parent)
                {
                    path = t.parent.name + "/" + path;
                }
                animation.AnimationCurves.Add(transform, curve = new AnimationCurve(transform.name, path));
            }
            return curve;
        }

        private void Subscribe()
        {
            // The instances are kept so Unsubscribe detaches from the same objects even if
            // Instance later finds others.
            _skeletonConsumer = SkeletonConsumer.Instance;
            _objectDetectionConsumer = ObjectDetectionConsumer.Instance;
            if (_skeletonConsumer)
            {
                _skeletonConsumer.OnSkeletonReceived += OnSkeletonReceived;
            }
            if (_objectDetectionConsumer)
            {
                _objectDetectionConsumer.OnObjectDetectionReceived += OnObjectDetectionReceived;
            }
        }

        private void Unsubscribe()
        {
            if (_skeletonConsumer)
            {
                _skeletonConsumer.OnSkeletonReceived -= OnSkeletonReceived;
            }
            if (_objectDetectionConsumer)
            {
                _objectDetectionConsumer.OnObjectDetectionReceived -= OnObjectDetectionReceived;
            }
            // Cleared so a later Unsubscribe, such as the one in OnDestroy after StopRecording,
            // has nothing left to detach.
            _skeletonConsumer = null;
            _objectDetectionConsumer = null;
        }

        // The replies are copied: the take keeps what was received, whatever later changes them.
        private void OnSkeletonReceived(object sender, SkeletonEventArgs e)
        {
            var reply = e.Skeleton.skeletonReply.Clone();
            CurrentAnimation.AddSkeleton(reply);
            OnFrameReceived(reply.CaptureTime);
        }

        private void OnObjectDetectionReceived(object sender, ObjectDetectionReply reply)
        {
            CurrentAnimation.AddObjectDetection(reply.Clone());
            OnFrameReceived(reply.CaptureTime);
        }

        private void OnFrameReceived(double captureTime)
        {
            // The first reply after a LateUpdate sets the time outright, and later ones only raise
            // it: replies at 10.2 then 10.1 give 10.2, and a reply at 10.0 in a following engine
            // frame sets 10.0.
            _latestCaptureTime = _hasNewFrame ? Math.Max(_latestCaptureTime, captureTime) : captureTime;
            _hasNewFrame = true;
        }

        private void LateUpdate()
        {
            // Nothing is recorded in engine frames without new data, so curve keys follow the
            // arrival of replies, not the frame rate.
            if (!IsRecording || !_hasNewFrame)
            {
                return;
            }
            _hasNewFrame = false;
            // The characters are posed onto what came this frame before they are recorded.
            if (_skeletonConsumer)
            {
                _skeletonConsumer.SolveAll();
            }
            // Key times are capture time minus the take's server start timestamp: a capture at
            // 105.5 with a start at 100 gives a key at 5.5 s.
            RecordFrame(CurrentAnimation, (float)(_latestCaptureTime - CurrentAnimation.ServerStartTimestamp));
        }

        private void OnDestroy()
        {
            // Detaches the handlers if the manager is destroyed during a take; IsRecording is left
            // as it was.
            Unsubscribe();
        }
    }
}
