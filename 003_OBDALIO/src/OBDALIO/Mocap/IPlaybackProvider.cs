/*
 * Controls a playback timeline asynchronously: play and pause state, resume, stop, pause, seeking,
 * frame stepping and speed. MinTime and MaxTime are read-only bounds, while MinRange and MaxRange
 * can be set.
 */
using System.Threading.Tasks;

namespace OBDALIO.Mocap
{
    public interface IPlaybackProvider
    {
        Task<bool> IsPlaying { get; }
        Task<bool> IsPaused { get; }
        double MinTime { get; }
        double MaxTime { get; }
        double MinRange { get; set; }
        double MaxRange { get; set; }

        Task Resume();
        Task Stop();
        Task Pause();
        Task Seek(double time);
        Task NextFrame();
        Task PreviousFrame();
        Task<double> GetSpeed();
        Task<double> GetCurrentTime();
        Task SetSpeed(double speed);
    }
}
