/*
 * Keeps one reading task per matching remote component. Follow hooks the container's registration
 * event, and Refresh, run on each change, compares the filtered component list with the open
 * streams under a lock, cancelling those whose component left and starting ReadLoop for new ones.
 * ReadLoop opens the call through the open delegate and posts each message to the main thread for
 * onMessage. After the stream ends or fails it waits RetryDelayMs and reopens, until its token is
 * cancelled. Stop drops the container and cancels every stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using OBDALIO.GRPC.OMS;
using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Reads one server stream from every registered component that offers a service, and hands
    /// each message to the main thread. A stream that ends or fails is opened again after a pause
    /// while its component stays registered. This device's own components are not read: they
    /// serve again what this device shows.
    /// </summary>
    internal sealed class ServiceStreams<TMessage>
    {
        /// <summary>
        /// Also the pause after a stream that ended normally, so a finished stream is reopened
        /// about once a second.
        /// </summary>
        public const int RetryDelayMs = 1000;

        private readonly object _lock = new object();
        private readonly object _owner;
        private readonly string _service;
        private readonly Func<ComponentDescriptor, CancellationToken, AsyncServerStreamingCall<TMessage>> _open;
        private readonly Action<TMessage> _onMessage;
        /// <summary>
        /// Keyed by the component's unique id; a key present means a ReadLoop runs for that
        /// component and has not been cancelled.
        /// </summary>
        private readonly Dictionary<string, CancellationTokenSource> _streamByComponent = new Dictionary<string, CancellationTokenSource>();
        /// <summary>
        /// When this is empty, the filter in Refresh excludes no component.
        /// </summary>
        private readonly string _localDeviceId = SystemInfo.deviceUniqueIdentifier;
        private ServiceContainer _server;

        public ServiceStreams(object owner, string service, Func<ComponentDescriptor, CancellationToken, AsyncServerStreamingCall<TMessage>> open, Action<TMessage> onMessage)
        {
            _owner = owner;
            _service = service;
            _open = open;
            _onMessage = onMessage;
        }

        /// <summary>
        /// Follows the registered components of the server until Stop.
        /// </summary>
        public void Follow(ServiceContainer server)
        {
            // Stop first, so following a second container cancels the streams of the first.
            Stop();
            lock (_lock)
            {
                _server = server;
                // The event can come on a worker thread, which is why every access to the streams
                // takes the lock.
                _server.OnRegistrationChanged += OnRegistrationChanged;
            }
            Refresh();
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_server != null)
                {
                    _server.OnRegistrationChanged -= OnRegistrationChanged;
                    _server = null;
                }
                foreach (var cts in _streamByComponent.Values)
                {
                    cts.Cancel();
                }
                _streamByComponent.Clear();
            }
        }

        private void OnRegistrationChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            lock (_lock)
            {
                // Components of this device are those whose id starts with the device identifier;
                // duplicates of one unique id keep the first listed.
                var components = (_server?.ConnectedComponents ?? Enumerable.Empty<ComponentDescriptor>())
                    .Where(c => c.Services.Contains(_service) && !(_localDeviceId.Length > 0 && c.Id.StartsWith(_localDeviceId)))
                    .GroupBy(c => c.GetUniqueId())
                    .ToDictionary(g => g.Key, g => g.First());

                // The keys are copied with ToArray because entries are removed inside the loop.
                foreach (var id in _streamByComponent.Keys.Where(id => !components.ContainsKey(id)).ToArray())
                {
                    _streamByComponent[id].Cancel();
                    _streamByComponent.Remove(id);
                }
                foreach (var (id, component) in components)
                {
                    if (!_streamByComponent.ContainsKey(id))
                    {
                        // A fresh source per component, captured by its own task, so cancelling
                        // one stream leaves the others reading.
                        var cts = new CancellationTokenSource();
                        _streamByComponent[id] = cts;
                        Task.Run(() => ReadLoop(component, cts.Token));
                    }
                }
            }
        }

        private async Task ReadLoop(ComponentDescriptor component, CancellationToken cancellationToken)
        {
            // A failure is told once, not on every retry.
            var isFailing = false;
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The call is disposed after each attempt, ending it before a retry opens
                    // another.
                    using (var call = _open(component, cancellationToken))
                    {
                        while (await call.ResponseStream.MoveNext(cancellationToken))
                        {
                            if (isFailing)
                            {
                                isFailing = false;
                                Logger.Info(_owner, $"Reading {_service} of {component.Name} at {component.GetEndpoint()} again.");
                            }
                            var message = call.ResponseStream.Current;
                            // The message is handed over without waiting for it; onMessage runs
                            // later on the main thread, not on this reading task.
                            _ = UnityThread.Invoke(() => _onMessage(message));
                        }
                    }
                }
                catch (Exception e) when (cancellationToken.IsCancellationRequested && (e is OperationCanceledException || e is RpcException))
                {
                    return;
                }
                catch (Exception e)
                {
                    // A message after a failure resets isFailing, so the next failure is logged
                    // again.
                    if (!isFailing)
                    {
                        isFailing = true;
                        Logger.Warning(_owner, $"{_service} of {component.Name} at {component.GetEndpoint()} failed: {e.Message}");
                    }
                }

                try
                {
                    await Task.Delay(RetryDelayMs, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }
    }
}
