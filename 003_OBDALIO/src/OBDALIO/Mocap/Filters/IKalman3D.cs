namespace OBDALIO.Mocap.Filters
{
    /// <summary>
    /// A filter that smooths a tracked 3D point from measurements stamped with their capture time.
    /// </summary>
    public interface IKalman3D
    {
        /// <summary>
        /// Adds a measurement taken at timestamp (seconds). Its weight grows with confidence (0-1).
        /// </summary>
        void Update(float x, float y, float z, double timestamp, float confidence);

        /// <summary>
        /// The filtered position at the last timestamp.
        /// </summary>
        OBDALIO.Core.Vector3 Position { get; }
    }
}
