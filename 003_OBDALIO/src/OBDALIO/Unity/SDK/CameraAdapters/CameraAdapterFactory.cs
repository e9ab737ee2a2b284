using System;
using System.Collections.Generic;
using OBDALIO.Core;

namespace OBDALIO.Unity.SDK.CameraAdapters
{
    /// <summary>
    /// A platform's way to its device camera.
    /// </summary>
    public interface ICameraAdapter
    {
    }

    /// <summary>
    /// The camera adapter class of each platform. A platform registered again takes the new class.
    /// </summary>
    public static class CameraAdapterFactory
    {
        private static readonly Dictionary<PlatformType, Func<ICameraAdapter>> _factoryByPlatform = new Dictionary<PlatformType, Func<ICameraAdapter>>();

        public static void Register<T>(PlatformType platform) where T : ICameraAdapter, new()
        {
            lock (_factoryByPlatform)
            {
                _factoryByPlatform[platform] = () => new T();
            }
        }

        /// <summary>
        /// A new adapter of the class registered for the platform; null when none is.
        /// </summary>
        public static ICameraAdapter Create(PlatformType platform)
        {
            lock (_factoryByPlatform)
            {
                return _factoryByPlatform.TryGetValue(platform, out var create) ? create() : null;
            }
        }
    }
}
