/*
 * Multiplexes already encoded VP8 video, and optionally Opus audio, into a WebM container through
 * a native multiplexer. Output goes to a file, or, when no path is given, to memory delivered
 * through the OnWebMDataWritten event. Init must run first: it creates the native object, sets up
 * the streams and opens the output, and calls Dispose if any step fails. The two write methods are
 * skipped during Init or after Dispose, and one lock serializes them; Dispose releases the
 * multiplexer once.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Ozeki.Common;
using Ozeki.Common.CommonNativeDelegates;

// ReSharper disable once CheckNamespace

namespace Ozeki.Media;

public class WebMWriter
    : IDisposable
{
    /// <summary>
    /// Holds 1 while Init runs, so that writes arriving meanwhile are dropped instead of reaching a
    /// multiplexer that is not fully set up.
    /// </summary>
    private long _initInProgress;

    /// <summary>
    /// Native in-memory output callback: copies size bytes from the native buffer into a new
    /// managed array and raises OnWebMDataWritten with it. It returns size whether or not anyone is
    /// subscribed, so output with no listener is discarded.
    /// </summary>
    protected int NativeWriteOccured(IntPtr obj, IntPtr data, int size)
    {
        if (OnWebMDataWritten == null)
        {
            return size;
        }
        
        var arr = new byte[size];
        Marshal.Copy(data, arr, 0, size);
            
        OnWebMDataWritten?.Invoke(this, new OzEventArgs<byte[]>(arr));
        return size;
    }

    //a delegate passed to native code is not kept alive by the native side
    //the only way to bypass this issue is to keep the reference till the writing process is ongoing.
    protected FFMPEGWriteDelegate _native_write;

    public event EventHandler<OzEventArgs<byte[]>> OnWebMDataWritten;
    protected   readonly    string          _path;
    protected   readonly    AudioFormat     _audioInfo;
    protected   readonly    VideoFormat     _videoInfo;

    public WebMWriter(string path, AudioFormat audioInfo, VideoFormat videoInfo, double frameRate = 0)
    {
        _path       = path;
        _audioInfo  = audioInfo;
        _videoInfo  = videoInfo;
        _frameRate  = frameRate;
        // A frame rate of 0 means none was given, so the video format's maximum frame rate is used
        // instead.
        if (_frameRate == 0)
        {
            _frameRate = videoInfo.MaxFramerate;
        }
        _sync       = new object();

        _log        = LogManager.GetLogger("Media.WebMWriter.");
    }

    protected IntPtr        _instance;
    protected SafeHandle    _codecHandle;
    protected long          _disposed;

    protected readonly      object _sync;
    protected readonly      ILog   _log;

    protected int           _videoWrites;
    protected int           _audioWrites;

    protected double        _frameRate;

    protected string            path;
    
    public bool Init()
    {
        Interlocked.Exchange(ref _initInProgress, 1);

        var instance    = OzNativeCodecApi.Instance.CreateMediaMultiplexer();
        _instance       = instance;
        // The handle is wrapped before the zero check so that Dispose, which releases the native
        // object through this handle, serves as the single cleanup path for every failure below.
        _codecHandle    = new DelegatingSafeHandleZeroOneIsInvalid(instance, OzNativeCodecApi.Instance.ReleaseMediaMultiplexer, this);
        path            = _path;
        
        if (_instance == IntPtr.Zero)
        {
            Dispose();
            return false;
        }

        if (!InitFormats())
        {
            Dispose();
            return false;
        }

        Interlocked.Exchange(ref _initInProgress, 0);
        
        return true;
    }

    protected bool          InitFormats()
    {
        // With both formats, the container is set to webm and a VP8 video stream plus an Opus
        // audio stream are added. With video only, just the VP8 stream is added. Audio alone, or
        // neither format, fails.
        if (_videoInfo != null && _audioInfo != null)
        {
            var sampleRate = _audioInfo.SampleRate;
            
            if (_codecHandle.WithHandle(h => OzNativeCodecApi.Instance.InitMMFormat(h, "webm")) != StatusCode.OK)
            {
                return false;
            }
                
            if (_codecHandle.WithHandle(h => OzNativeCodecApi.Instance.InitMMVideoStream(h, _videoInfo.Width, _videoInfo.Height, _videoInfo.MaxFramerate, _videoInfo.MaxBitrate, OzNativeCodec.VP8)) != StatusCode.OK)
            {
                return false;
            }
                
            if (_codecHandle.WithHandle(h => OzNativeCodecApi.Instance.InitMMAudioStream(h, _audioInfo.SampleRate, _audioInfo.Channels, _audioInfo.AudioCodecBitrate, OzNativeCodec.Opus)) != StatusCode.OK)
            {
                return false;
            }
                
        }
        else if(_videoInfo != null)
        {
            if (_codecHandle.WithHandle(h => OzNativeCodecApi.Instance.InitMMVideoStream(h, _videoInfo.Width, _videoInfo.Height, _videoInfo.MaxFramerate, _videoInfo.MaxBitrate, OzNativeCodec.VP8)) != StatusCode.OK)
            {
                return false;
            }
        }
        else
        {
            return false;
        }

        if (!string.IsNullOrEmpty(path))
        {
            return OzNativeCodecApi.Instance.OpenFileForMM(_instance, path) == StatusCode.OK;
        }

        // no file path given: write to memory through a callback
        _native_write = NativeWriteOccured;
        return OzNativeCodecApi.Instance.OpenVirtualOutForMM(_instance, _native_write) == StatusCode.OK;
    }
    
    
    public void WriteVP8VideoData(byte[] data, long pts)
    {
        if (Interlocked.Read(in _disposed) == 1 || Interlocked.Read(in _initInProgress) == 1)
        {
            return;
        }
        
        // The lock keeps video and audio writes from entering the native multiplexer at the same
        // time.
        lock (_sync)
        {
            _prevVideoPts = pts;
            
            _codecHandle.WithHandle(h =>
            {
                var result = OzNativeCodecApi.Instance.MMWriteEncodedVideo(h, data, data.Length, pts);
                return result;
            });

            _videoWrites++;
            
            
        }
    }

    /// <summary>
    /// Mirrors WriteVP8VideoData for encoded Opus packets and shares its lock, so audio and video
    /// writes go through one at a time.
    /// </summary>
    public void WriteOpusAudioData(byte[] data, long timestamp)
    {
        if (Interlocked.Read(in _disposed) == 1 || Interlocked.Read(in _initInProgress) == 1)
        {
            return;
        }
        
        lock (_sync)
        {
            _prevAudioPts = timestamp;
            _codecHandle.WithHandle(h =>
            {
                var result = OzNativeCodecApi.Instance.MMWriteEncodedAudio(h, data, data.Length, timestamp);
                return result;
            });
            _audioWrites++;
            
        }
    }

    private long _prevAudioPts = 0;
    private long _prevVideoPts = 0;

    public void Dispose()
    {
        //enforce running this block only once
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
        {
            return;
        }
            
        // Disposing the handle frees the native multiplexer; nulling the field afterwards drops
        // the reference to the released handle.
        _codecHandle?.Dispose();
        _codecHandle = null;
        
    }
}
