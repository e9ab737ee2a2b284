/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace OBDALIO.MocapStudio
{
    class Pose3DPoint
    {
    }
}
