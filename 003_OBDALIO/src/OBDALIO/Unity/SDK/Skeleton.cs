using OBDALIO.GRPC.CVS;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// One tracked skeleton at one capture time, as the camera vision server sent it.
    /// </summary>
    public class Skeleton
    {
        public Skeleton(SkeletonReply skeletonReply)
        {
            this.skeletonReply = skeletonReply ?? new SkeletonReply();
        }

        public SkeletonReply skeletonReply { get; }

        /// <summary>
        /// The tracked person's id; the same person keeps it from frame to frame.
        /// </summary>
        public string Id => skeletonReply.Id;

        /// <summary>
        /// Seconds.
        /// </summary>
        public double CaptureTimestamp => skeletonReply.CaptureTime;
    }
}
