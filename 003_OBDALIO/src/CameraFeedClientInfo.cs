using OBDALIO.GRPC;
using OBDALIO.GRPC.CVS;
using Grpc.Core;
using UnityEngine;

/// <summary>
/// Holds one gRPC channel and client for a single camera feed endpoint.
/// </summary>
public class CameraFeedClientInfo
{
    /// <summary>
    /// The service endpoint
    /// </summary>
    public readonly string Endpoint;

    /// <summary>
    /// The GRPC client
    /// </summary>
    public readonly CameraFeedService.CameraFeedServiceClient Client;

    /// <summary>
    /// The GRPC channel
    /// </summary>
    public readonly Channel Channel;

    /// <summary>
    /// Gets a flag indicating whether the client is connected or not
    /// </summary>
    public bool IsConnected => Channel.State == ChannelState.Ready;

    /// <summary>
    /// Initializes a new instance of the <seealso cref="CameraFeedClientInfo"/> class.
    /// </summary>
    /// <param name="endpoint">The service endpoint</param>
    public CameraFeedClientInfo(string endpoint)
    {
        Endpoint = endpoint;
        // The channel uses no transport security. Creating it does not wait for a connection, so
        // IsConnected stays false until the channel reaches Ready.
        Channel = new Channel(Endpoint, ChannelCredentials.Insecure);
        Client = new CameraFeedService.CameraFeedServiceClient(Channel);
    }

}
