/*
 * Internal view of a camera client: it has messages pushed in, exposes audio and video receivers,
 * and starts or stops media.
 */
using System;
using Ozeki.Media;

namespace Ozeki.Camera;

internal interface IInternalIPCameraClient : ICameraClient
{
    ServerMediaManager MediaManager { get; }

    event EventHandler Disconnecting;

    IAudioReceiver InternalAudioChannel { get; }
    IVideoReceiver InternalVideoChannel { get; }

    void OnMessageReceived(string message);
    void StartMedia();
    void StopMedia();
}
