using System.Runtime.InteropServices;
using Ozeki.Common;

namespace Ozeki.Media;

/// <summary>
/// Provides an interface to encode and decode iLBC data
/// </summary>
public class CodeciLBC: ICodec
{
    private SafeHandle _codecHandle;
    private object _encSync;
    private object _decSync;
    private int _mode;
    private bool _initialized;
    public const int NO_OF_WORDS_20MS = 19;
    public const int NO_OF_WORDS_30MS = 25;

    /// <summary>
    /// Constructor for iLBC
    /// </summary>
    /// <param name="mode">iLBC mode (20 or 30)</param>
    public CodeciLBC(int mode)
    {
        ReInit(mode);    
        _encSync = new object();
        _decSync = new object();
    }

    /// <summary>
    /// CodeciLBC's destructor. Frees up unmanaged resources.
    /// </summary>
    ~CodeciLBC()
    {
        Dispose(false);
    }

    /// <summary>
    /// Any mode other than 20 gets the 30 ms packetization and bitrate, but the raw mode value
    /// still goes to the native create call and into GetFmtp. Throws if native creation fails.
    /// </summary>
    private void ReInit(int mode)
    {
        // Releases the previous native codec before creating the new one, so a mode switch never
        // holds two handles.
        if (_initialized)
        {
            Destroy();
        }

        _mode = mode;
        if (mode == 20)
        {
            PacketizationTime = 20;
            Bitrate = 15200;
        }
        else
        {
            PacketizationTime = 30;
            Bitrate = 13300;
        }

        nint tmpPtr;
        if (NativeAPI.CreateiLBCCodec(out tmpPtr, mode) != 0)
        {
            throw new VoIPException(StatusCode.CODEC_INITIALIZE_FAILED, "iLBC codec initialization has failed.");
        }
        _codecHandle = new DelegatingSafeHandleZeroOneIsInvalid(tmpPtr, NativeAPI.ReleaseiLBCCodec, this);
        _initialized = true;

    }
    
    /// <summary>
    /// This function encodes one frame which contains 320 samples (where 1 sample is 2 bytes). The result is an encoded frame.
    /// </summary>
    /// <param name="data">PCM data</param>
    /// <returns>Encoded data</returns>
    public byte[] Encode(byte[] data)
    {
        lock (_encSync)
        {
            // convert the byte[] data to short[] data
            var frame = Converters.ToShortArray(data);

            nint outDataPtr = 0;
            // The native call returns the encoded byte count. A zero or negative count yields null
            // instead of an empty array.
            var size = _codecHandle.WithHandle(h => NativeAPI.ILBCEncode(h, frame, out outDataPtr));
            if (size > 0)
            {
                var tmpData = new byte[size];
                Marshal.Copy(outDataPtr, tmpData, 0, size);
                return tmpData;
            }
            return null;
        }

    }
    
    /// <summary>
    /// This function decodes one frame with which contains 160 samples (where 1 sample is 2 bytes).
    /// </summary>
    /// <param name="data">Encoded data</param>
    /// <returns>PCM data</returns>
    public byte[] Decode(byte[] data)
    {

        lock (_decSync) 
        {
            // The decoder follows the sender's mode from the payload length. 50 bytes is 25 words
            // of 2 bytes (a 30 ms frame), and 38 bytes is 19 words (a 20 ms frame). A switch also
            // changes PacketizationTime, Bitrate and GetFmtp.
            lock (_encSync)
            {
                if (_mode == 20 && data.Length == 50)
                {
                    ReInit(30);
                }
                else if (_mode == 30 && data.Length == 38)
                {
                    ReInit(20);
                }
            }

            nint outDataPtr = 0;
            var size = _codecHandle.WithHandle(h => NativeAPI.ILBCDecode(h, data, data.Length, out outDataPtr));
            if (size > 0)
            {
                // Here size counts 16-bit samples, so the returned byte array is twice size long.
                var tmpData = new short[size];
                Marshal.Copy(outDataPtr, tmpData, 0, tmpData.Length);

                return Converters.ToByteArray(tmpData);
            }
            return null;
        }

    }

    /// <summary>
    /// Payload type description
    /// </summary>
    public string Description => "iLBC";

    /// <summary>
    /// Sample rate used in the iLBC codec
    /// </summary>
    public int SampleRate => 8000;

    /// <summary>
    /// Payload type used by the codec
    /// </summary>
    public CodecPayloadType PayloadType => CodecPayloadType.ILBC;

    /// <summary>
    /// Media type
    /// </summary>
    public MediaType MediaType => MediaType.AUDIO;

    /// <summary>
    /// SDP name of the codec (should not be used if PayloadType is StaticAssigned)
    /// </summary>
    public string EncodingName => "iLBC";
    
    /// <summary>
    /// Number of channels
    /// </summary>
    public int Channels => 1;
    
    /// <summary>
    /// Encoder's packetization time in milliseconds
    /// </summary>
    public int PacketizationTime { get; private set; }
    
    /// <summary>
    /// Codec's bitrate
    /// </summary>
    public int Bitrate { get; private set; }
    
    public string GetFmtp()
    {
        return "mode=" + _mode;
    }
        
    #region IDisposable Members
    private int disposed = 0;
    protected virtual void Dispose(bool disposing)
    {
        // Only the first call does any work. The finalizer path leaves the handle alone because a
        // SafeHandle has its own finalizer.
        if (Interlocked.Exchange(ref disposed, 1) != 0)
            return;
        if (disposing)
            Destroy();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Destroy()
    {
        _codecHandle?.Dispose();
        _codecHandle = null;
        _initialized = false;
    }
    #endregion
}
