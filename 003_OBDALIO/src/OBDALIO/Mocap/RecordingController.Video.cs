/*
 * Saves the live feed of selected cameras as numbered JPEG files, with one coroutine per camera
 * and all of them sharing one cancellation token source. StartRecordingCvsVideo first ends any
 * running recording, then finds the camera visualization controller and collects the cameras
 * enabled for video recording. It starts a RecordCvsVideo coroutine for each camera, writing into
 * a folder named after the camera's Id. StopRecordingVideo cancels the shared token; each
 * coroutine then leaves its loop on its next frame and stops its stream. SetButtonsInteractable
 * enables or disables the panel's buttons and each take's buttons together.
 */
using OBDALIO.Unity.SDK;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace OBDALIO.Mocap
{
    public partial class RecordingController
    {
        private CancellationTokenSource _cvsVideoRecording;

        /// <summary>
        /// Records the feed of every CVS camera included in video recording as a JPEG sequence
        /// (frame_000001.jpg, ...) at the camera's frame rate, one folder per camera under
        /// CvsVideoPath/filename/jpg.
        /// </summary>
        private void StartRecordingCvsVideo(string filename)
        {
            // Ends the coroutines of any earlier recording before a fresh token source is made for
            // the new one.
            StopRecordingVideo();
            if (!CameraVisController)
            {
                CameraVisController = FindObjectOfType<CameraVisulizationContorller>();
            }
            if (!CameraVisController)
            {
                this.LogWarning("There is no camera view, so no CVS video is recorded.");
                return;
            }

            var cameras = CameraVisController.CameraViewByCameraId.Values
                .Where(v => v.IsVideoRecordingEnabled && v.Camera != null)
                .Select(v => v.Camera)
                .ToArray();
            if (cameras.Length == 0)
            {
                this.LogWarning("No camera is included in video recording.");
                return;
            }

            var folder = Path.Combine(CvsVideoPath, filename, "jpg");
            _cvsVideoRecording = new CancellationTokenSource();
            foreach (var camera in cameras)
            {
                // Every coroutine gets the same token, so one Cancel stops all cameras at once.
                StartCoroutine(RecordCvsVideo(camera, Path.Combine(folder, camera.Id), _cvsVideoRecording.Token));
            }
        }

        private void StopRecordingVideo()
        {
            // Cancel only signals; each coroutine sees it at its next loop check. Setting the
            // field to null makes a repeated call do nothing.
            _cvsVideoRecording?.Cancel();
            _cvsVideoRecording = null;
        }

        private IEnumerator RecordCvsVideo(ICamera camera, string folder, CancellationToken cancellationToken)
        {
            var start = camera.StartStreamingAsync(camera.Width, camera.Height, camera.FrameRate, 90, cancellationToken);
            yield return start.WaitUntilCompleted();
            // A faulted or canceled start, or a null stream, is logged, and the coroutine ends
            // before any folder is created.
            if (start.Status != System.Threading.Tasks.TaskStatus.RanToCompletion || start.Result == null)
            {
                this.LogError($"Could not record the video of camera {camera.Id}: {start.Exception?.GetBaseException().Message ?? "no stream"}.");
                yield break;
            }

            var stream = start.Result;
            Directory.CreateDirectory(folder);
            // The Max guards against a frame rate of 0; for example, a 30 fps stream gives an
            // interval of about 0.033 s.
            var interval = 1f / Mathf.Max(1, stream.FrameRate);
            var nextTime = Time.time;
            var frame = 0;
            while (!cancellationToken.IsCancellationRequested && stream.IsStreaming)
            {
                if (Time.time >= nextTime && stream.Texture is Texture2D texture)
                {
                    // nextTime moves by a fixed step rather than from the current time, so the
                    // average rate follows the stream. If the game runs slower than the stream, a
                    // frame is written on every game frame and nextTime keeps falling behind.
                    nextTime += interval;
                    // The pre-increment makes the first file frame_000001.jpg.
                    File.WriteAllBytes(Path.Combine(folder, $"frame_{++frame:000000}.jpg"), texture.EncodeToJPG());
                }
                yield return null;
            }
            // Reached both on cancellation and when the stream stops on its own.
            stream.Stop();
            this.Log($"Recorded {frame} frames of camera {camera.Id} to {folder}.");
        }

        /// <summary>
        /// Enables or disables the recording panel's buttons and those of every take.
        /// </summary>
        private void SetButtonsInteractable(bool isInteractable)
        {
            ToggleRecordingButton.interactable = isInteractable;
            ClearAllButton.interactable = isInteractable;
            // The Where skips views whose objects have been destroyed.
            foreach (var view in _viewByAnimation.Values.Where(v => v))
            {
                foreach (var button in new[] { view.TogglePlaybackButton, view.ExportButton, view.DeleteButton, view.RenameButton })
                {
                    if (button)
                    {
                        button.interactable = isInteractable;
                    }
                }
            }
        }
    }
}
