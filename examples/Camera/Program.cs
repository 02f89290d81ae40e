// The camera library in short: a camera server on 127.0.0.1 streams a few generated H.264
// frames, an IP camera connects to it over RTSP, and the camera's state changes and the size of
// the pictures it receives are printed.
using System.Net;
using System.Net.Sockets;
using Ozeki;
using Ozeki.Camera;
using Ozeki.Media;

const int Width = 320, Height = 240;

// A free port on this machine.
var probe = new TcpListener(IPAddress.Loopback, 0);
probe.Start();
int port = ((IPEndPoint)probe.LocalEndpoint).Port;
probe.Stop();

// The server: its video sender sends ten generated frames over and over, ten a second.
var video = new FrameSender();
var server = new CameraServer { VideoSender = video };
server.ClientConnected += (s, e) => server.ConnectClientToVideoStream(e.Client);
server.ClientDisconnected += (s, e) => server.DisconnectClientFromVideoStream(e.Client);
server.Start();
server.SetListenAddress("127.0.0.1", port);
List<byte[]> frames = GenerateFrames(10);
var stop = new CancellationTokenSource();
Task feeding = Task.Run(async () =>
{
    var format = new VideoFormat(VideoType.H264, new OzResolution(Width, Height), OzPixelFormat.BGR24);
    for (int i = 0; !stop.IsCancellationRequested; i++)
    {
        video.Send(new VideoData(format, frames[i % frames.Count], i * 100));
        await Task.Delay(100);
    }
});

// The client: an IP camera on the server's address.
var connected = new ManualResetEventSlim();
var disconnected = new ManualResetEventSlim();
var received = new ManualResetEventSlim();
int pictures = 0;
var camera = new IPCamera($"rtsp://127.0.0.1:{port}/live", "user", "password", CameraTransportType.TCP);
camera.CameraStateChanged += (s, e) =>
{
    Console.WriteLine("State: " + e.State);
    if (e.State == CameraState.Connected) connected.Set();
    if (e.State == CameraState.Disconnected) disconnected.Set();
};
camera.VideoChannel.DataSent += (s, e) =>
{
    int count = Interlocked.Increment(ref pictures);
    if (count <= 5) Console.WriteLine($"Picture {count}: {e.Format.Width}x{e.Format.Height}");
    if (count == 5) received.Set();
};

camera.Connect();
connected.Wait(TimeSpan.FromSeconds(5));
camera.Start();
Console.WriteLine(received.Wait(TimeSpan.FromSeconds(10)) ? "Pictures received." : "No pictures arrived.");
camera.Stop();
disconnected.Wait(TimeSpan.FromSeconds(5));
camera.Dispose();
stop.Cancel();
feeding.Wait();
server.Stop();

// H.264 frames of a picture whose white bar moves down a blue background.
static List<byte[]> GenerateFrames(int count)
{
    var resolution = new OzResolution(Width, Height);
    using IVideoEncoder encoder = new CodecFactory().CreateVideoEncoder(new H264VideoFormat(10, resolution, 66, 30));
    var frames = new List<byte[]>();
    for (int i = 0; frames.Count < count; i++)
    {
        byte[] picture = new byte[Width * Height * 3];
        for (int p = 0; p < picture.Length; p += 3)
        {
            bool bar = p / 3 / Width / 24 == i % 10;
            picture[p] = 200;
            picture[p + 1] = picture[p + 2] = bar ? (byte)255 : (byte)40;
        }
        VideoData coded = encoder.Encode(new VideoData(new VideoFormat(VideoType.RAW, resolution, OzPixelFormat.BGR24), picture, i));
        if (coded != null && coded.Data.Length > 0)
        {
            frames.Add(coded.Data);
        }
    }
    return frames;
}

/// <summary>Sends the frames it is given to the server.</summary>
internal sealed class FrameSender : IVideoSender
{
    public event EventHandler<VideoData> DataSent;

    public void Send(VideoData data) => DataSent?.Invoke(this, data);
}
