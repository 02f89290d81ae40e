/*
 * Shared base for native speech codecs. Encode takes exactly one packetization interval of PCM,
 * cuts it into EncoderDataSize pieces and joins what InternalEncode returns for each piece. Decode
 * does the same with DecoderDataSize pieces and no length check. A derived class supplies the
 * sizes, names and payload type, and must assign _codecHandle, which nothing here creates.
 * Encoding and decoding each lock their own object, so one encode and one decode can run at the
 * same time.
 */
using System.Runtime.InteropServices;
using Ozeki.Common;

namespace Ozeki.Media;
public abstract class IPPCodecBase : ICodec, IDisposable
{
    protected SafeHandle _codecHandle;
    
    protected object encSync { get; private set; }

    protected object decSync { get; private set; }

    protected int pcmDataLength;

    protected abstract int EncoderDataSize { get; }
    protected abstract int DecoderDataSize { get; }
    
    protected IPPCodecBase()
    {
       
        encSync = new object();
        decSync = new object();
        // SampleRate and PacketizationTime are virtual, so the derived overrides are used here
        // even though the derived constructor body has not run yet. With the defaults this gives
        // 8000 * 20 * 2 / 1000 = 320 bytes, at two bytes per mono sample.
        pcmDataLength = SampleRate * PacketizationTime * 2/1000;
    }
    
 
    ~IPPCodecBase()
    {
        Dispose(false);
    }
   
    public virtual byte[] Encode(byte[] data)
    {
        // Any other length, e.g. 319 or 640 bytes with the defaults, returns null instead of a
        // partial encode.
        if (data.Length != pcmDataLength) {
            return null;
        }
        var outData = new List<byte[]>();
        var inBuffers = ArrayUtil.Split(data, EncoderDataSize);

        foreach (var inData in inBuffers)
        {
            var tmp = InternalEncode(inData);
            // Pieces for which InternalEncode returns null are left out, so the result holds only
            // the pieces that encoded.
            if (tmp != null) {
                outData.Add(tmp);
            }
        }
        return ArrayUtil.Aggregate(outData);
    }

    public virtual byte[] Decode(byte[] data)
    {
        var outData = new List<byte[]>();
        var inBuffers = ArrayUtil.Split(data, DecoderDataSize);
        foreach (var inData in inBuffers)
        {
            var tmp = InternalDecode(inData);
            if (tmp != null)
            {
                outData.Add(tmp);
            }
        }
            
        return ArrayUtil.Aggregate(outData);
    }
    
    public abstract string Description { get; }
   
    public virtual int SampleRate => 8000;
    
    public abstract CodecPayloadType PayloadType { get; }
    
    public MediaType MediaType => MediaType.AUDIO;
    
    public abstract string EncodingName { get; }
    
    public virtual int Channels => 1;
   
    public virtual int PacketizationTime => 20;
    
    public int Bitrate
    {
        get; protected set;
    }

    public virtual string GetFmtp()
    {
        return null;
    }

    #region IDisposable Members
    private int disposed = 0;
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing)
    {
        // Exchange lets only the first call, whether from Dispose or the finalizer, go further.
        if (Interlocked.Exchange(ref disposed, 1) != 0)
            return;

        // The finalizer path leaves the handle alone, since a SafeHandle releases itself when it
        // is finalized.
        if (disposing)
        {
            _codecHandle?.Dispose();
            _codecHandle = null;
        }
    }

    #endregion
    
    protected virtual byte[] InternalEncode(byte[] data)
    {
        byte[] encodeData = null;

        lock (encSync)
        {
            _codecHandle.WithHandle(h =>
            {
                // Encode the incoming data
                var status = NativeAPI.SpeechCodecEncode(h, data, data.Length, out var outDataPtr, out var outDataLength);
                // Construct a new byte array from the unmanaged pointer
                if (status == StatusCode.OK)
                {
                    // Output is copied only on StatusCode.OK. Otherwise null is returned and the
                    // caller drops that piece.
                    encodeData = new byte[outDataLength];
                    Marshal.Copy(outDataPtr, encodeData, 0, outDataLength);
                }
            });

            return encodeData;
        }
    }

    protected virtual byte[] InternalDecode(byte[] data)
    {
        byte[] decodedData = null;

        lock (decSync)
        {
            _codecHandle.WithHandle(h =>
            {
                if (NativeAPI.SpeechCodecDecode(h, data, data.Length, out var outDataPtr, out var outDataLength) == StatusCode.OK)
                {
                    decodedData = new byte[outDataLength];
                    Marshal.Copy(outDataPtr, decodedData, 0, outDataLength);
                }
            });
            return decodedData;
        }
    }
}
