using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Grpc.Core;
using OBDALIO.GRPC.CVS;
using OBDALIO.GRPC.OMS;
using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Conversions between the contracts' messages and the engine's types, and helpers for
    /// registered components and streams.
    /// </summary>
    public static class GrpcExtensions
    {
        private static readonly ConcurrentDictionary<string, Channel> _channelByEndpoint = new ConcurrentDictionary<string, Channel>();

        public static UnityEngine.Vector3 ToUnity(this OBDALIO.Core.Vector3 v)
        {
            return new UnityEngine.Vector3(v.X, v.Y, v.Z);
        }

        public static OBDALIO.Core.Vector3 ToCore(this UnityEngine.Vector3 v)
        {
            return new OBDALIO.Core.Vector3 { X = v.x, Y = v.y, Z = v.z };
        }

        public static Bounds ToUnity(this BoundInfo bounds)
        {
            var center = bounds.Center?.ToUnity() ?? UnityEngine.Vector3.zero;
            var extents = bounds.Extents?.ToUnity() ?? UnityEngine.Vector3.zero;
            return new Bounds(center, extents * 2f);
        }

        public static ByteString ToByteString(this byte[] bytes)
        {
            return ByteString.CopyFrom(bytes);
        }

        /// <summary>
        /// Positions of the joints, in joint order.
        /// </summary>
        public static UnityEngine.Vector3[] ConvertToArray(this RepeatedField<OBDALIO.Core.Vector3> positions)
        {
            var result = new UnityEngine.Vector3[positions.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = positions[i].ToUnity();
            }
            return result;
        }

        /// <summary>
        /// For a marker that belongs to a skeleton, gives the skeleton's id and the joint's label
        /// and returns true; otherwise leaves both as they are and returns false.
        /// </summary>
        public static bool TrySkeletonMarkerInfo(this TrackedMarker marker, ref string skeletonOrBlockId, ref string jointLabel)
        {
            if (string.IsNullOrEmpty(marker.SkeletonId) || string.IsNullOrEmpty(marker.JointLabel))
            {
                return false;
            }
            skeletonOrBlockId = marker.SkeletonId;
            jointLabel = marker.JointLabel;
            return true;
        }

        /// <summary>
        /// World to camera; identity when the camera sent none.
        /// </summary>
        public static Matrix4x4 GetExtrinsic(this CvsCameraInfo info)
        {
            var m = Matrix4x4.identity;
            if (info.Extrinsic.Count == 16)
            {
                for (int i = 0; i < 16; i++)
                {
                    m[i / 4, i % 4] = info.Extrinsic[i];
                }
            }
            return m;
        }

        /// <summary>
        /// The camera matrix in the upper-left 3x3; identity when the camera sent none.
        /// </summary>
        public static Matrix4x4 GetIntrisic(this CvsCameraInfo info)
        {
            var m = Matrix4x4.identity;
            if (info.Intrinsic.Count == 9)
            {
                for (int i = 0; i < 9; i++)
                {
                    m[i / 3, i % 3] = info.Intrinsic[i];
                }
            }
            return m;
        }

        /// <summary>
        /// Degrees, from the height and the focal length fy: 2·atan(height / 2fy).
        /// </summary>
        public static float GetVerticalFOV(this CvsCameraInfo info)
        {
            return 2f * Mathf.Atan(info.Height / (2f * info.GetIntrisic()[1, 1])) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Degrees, from the width and the focal length fx: 2·atan(width / 2fx).
        /// </summary>
        public static float GetHorizontalFOV(this CvsCameraInfo info)
        {
            return 2f * Mathf.Atan(info.Width / (2f * info.GetIntrisic()[0, 0])) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// "Ip:Port", the target of a channel to the component.
        /// </summary>
        public static string GetEndpoint(this ComponentDescriptor component)
        {
            return $"{component.Ip}:{component.Port}";
        }

        /// <summary>
        /// "Id@Ip:Port": the same component registered again on another endpoint is another one.
        /// </summary>
        public static string GetUniqueId(this ComponentDescriptor component)
        {
            return $"{component.Id}@{component.GetEndpoint()}";
        }

        /// <summary>
        /// A client of type T (a generated client) on the component's endpoint. Clients of one
        /// endpoint share its channel.
        /// </summary>
        public static T CreateClient<T>(this ComponentDescriptor component) where T : ClientBase<T>
        {
            var endpoint = component.GetEndpoint();
            var channel = _channelByEndpoint.AddOrUpdate(endpoint,
                e => new Channel(e, ChannelCredentials.Insecure),
                (e, existing) => existing.State == ChannelState.Shutdown ? new Channel(e, ChannelCredentials.Insecure) : existing);
            return (T)Activator.CreateInstance(typeof(T), channel);
        }

        /// <summary>
        /// Writes the message unless the write takes longer than timeoutMs, in which case it
        /// returns false. Throws OperationCanceledException when the token is cancelled first.
        /// </summary>
        public static async Task<bool> TryWriteAsync<T>(this IServerStreamWriter<T> writer, T message, float timeoutMs, CancellationToken cancellationToken)
        {
            var write = writer.WriteAsync(message);
            var timeout = Task.Delay(TimeSpan.FromMilliseconds(timeoutMs), cancellationToken);
            if (await Task.WhenAny(write, timeout) == write)
            {
                await write;
                return true;
            }
            cancellationToken.ThrowIfCancellationRequested();
            return false;
        }
    }
}
