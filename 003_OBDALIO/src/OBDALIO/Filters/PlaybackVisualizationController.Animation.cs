using OBDALIO.Unity.SDK;

namespace OBDALIO.Filters
{
    public partial class PlaybackVisualizationController
    {
        /// <summary>
        /// With IsOverrideAnimation set, writes the filtered positions (or the length-adjusted
        /// ones) into the played take's skeletons, so playback, solving and export use them.
        /// </summary>
        private void ApplyAnimation()
        {
            if (!IsOverrideAnimation || _currentAnimation == null)
                return;

            foreach (var info in _skeletonInfoById.Values)
            {
                var positionsByJoint = IsOverrideAnimationUsingLengthAdjusted ? info.LengthAdjustedPositionByJoint : info.FilteredPositionByJoint;
                for (int frame = 0; frame < info.FrameCount; frame++)
                {
                    var positions = info.Skeletons[frame].skeletonReply.Positions;
                    for (int joint = 0; joint < positionsByJoint.Length && joint < positions.Count; joint++)
                    {
                        if (frame < positionsByJoint[joint].Length)
                            positions[joint] = positionsByJoint[joint][frame].ToCore();
                    }
                }
            }
        }
    }
}
