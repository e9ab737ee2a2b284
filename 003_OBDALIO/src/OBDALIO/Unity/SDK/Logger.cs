using System;
using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Writes the SDK's log lines to the engine log, each prefixed with the sender's type name,
    /// e.g. "RecordingController: Animation exported to a.fbx.".
    /// </summary>
    public static class Logger
    {
        internal static void Info(object sender, string message)
        {
            Debug.Log(Format(sender, message));
        }

        internal static void Warning(object sender, string message)
        {
            Debug.LogWarning(Format(sender, message));
        }

        internal static void Error(object sender, string message)
        {
            Debug.LogError(Format(sender, message));
        }

        static string Format(object sender, string message)
        {
            if (sender == null)
            {
                return message;
            }

            // A Type logs under its own name rather than "RuntimeType".
            var type = sender as Type ?? sender.GetType();
            return $"{type.Name}: {message}";
        }
    }
}
