/*
 * Decodes MPEG-4 video into raw 24-bit RGB frames through a native decoder. The byte-array Decode
 * initializes the decoder from the first non-empty buffer it receives. It then decodes each buffer
 * under one lock and records the frame's width, height and frame rate. The VideoData overload
 * accepts only MPEG4 input and wraps the output with those values and the input timestamp.
 */
using System.Runtime.InteropServices;
using Ozeki.Common;

namespace Ozeki.Media;

public class MPEG4Decoder: IVideoDecoder, IDisposable
{
    private SafeHandle _codecHandle;
    private object sync;
    private int cleanedUp;
    private bool initialized;

    public MPEG4Decoder()
    {
        var tmpPtr = NativeAPI.CreateMPEG4Decoder();
        _codecHandle = new DelegatingSafeHandleZeroOneIsInvalid(tmpPtr, NativeAPI.ReleaseMPEG4Decoder, this);
        sync = new object();
    }
    
    public int CurrentWidth { get; private set; }
    public int CurrentHeight { get; private set; }
    public double CurrentFramerate { get; private set; }

    public void Dispose()
    {
        CleanUp();
        GC.SuppressFinalize(this);
    }
    
    public VideoData Decode(VideoData data)
    {
        if (data.Format.CodecType != VideoType.MPEG4)
        {
            return null;
        }
        
        var outData = Decode(data.Data);
        if (outData == null) {
            return null;
        }

        // The size and frame rate come from the properties that the byte-array Decode has just set
        // on success.
        var format = new VideoFormat(VideoType.RAW, CurrentFramerate, new OzResolution(CurrentWidth, CurrentHeight), OzPixelFormat.Format24bppRgb);
        return new VideoData(format, outData, data.Timestamp);
    }

    private void CleanUp()
    {
        // make sure we are not called two or more times for any reason
        if (Interlocked.Exchange(ref cleanedUp, 1) != 0) {
            return;
        }
        
        _codecHandle?.Dispose();
        _codecHandle = null;
    }


    public byte[] Decode(byte[] data)
    {
        // Empty input returns null before the lock, so it neither triggers Init nor changes the
        // Current* values.
        if (data.Length == 0)
        {
            return null;
        }

        lock (sync) {
            // If codec is not initialized yet, do it now - Init()
            if (!initialized) {
                // A failed Init leaves initialized false, so this buffer returns null and the next
                // call tries Init again with its own data.
                Init(data);
                if (!initialized) {
                    return null;
                }
            }

            VideoPacket output = default;
            StatusCode status = _codecHandle.WithHandle(h => NativeAPI.MPEG4Decode(h, data, data.Length, out output));

            // The Current* properties change only on OK, so after a failed decode they keep the
            // values of the last good frame.
            if (status == StatusCode.OK)
            {
                CurrentWidth = output.Width;
                CurrentHeight = output.Height;
                CurrentFramerate = output.FrameRate;
                
                var frameData = new byte[output.DataSize];
                Marshal.Copy(output.DataPtr, frameData, 0, output.DataSize);
                return frameData;
            }
            return null;
        }
    }
    
    public VideoStreamInfo Init(byte[] data) {
        VideoCodecInfo codecInfo = CodecInfoHelper.CreateDefaultCodecInfo(0);  // 0 is CodecType.MPEG4
        VideoStreamInfo info = new VideoStreamInfo();
        StatusCode status = _codecHandle.WithHandle(h => NativeAPI.MPEG4DecoderInit(h, data, out info, codecInfo));
        initialized = (status == StatusCode.OK);
        return info;
    }
}
