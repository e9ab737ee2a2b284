/*
 * Async source of the camera list, plus a wait for updates that takes a millisecond timeout,
 * unbounded by default, and returns a bool.
 */
using System.Threading;
using System.Threading.Tasks;

public interface ICameraProvider
{
    Task<ICamera[]> GetCamerasAsync(CancellationToken cancellationToken = default);
    Task<bool> WaitForUpdate(CancellationToken cancellationToken = default, float millisecondsTimeout = float.MaxValue);
}
