/*
 * Builds Opus audio codecs in one of two ways. The first uses fixed settings: 64000 bit/s, mono,
 * the constructor's sample rate and all options off. The second reads an SDP fmtp string, which
 * ParseFmtp splits into a dictionary and ParseFmtpParamInt reads with a fallback for each option.
 * CreateDescription and GetFmtpValue state what this side advertises: a dynamic payload type,
 * 48000 Hz, two channels and a fixed fmtp line.
 */
using System.Collections.Generic;

namespace Ozeki.Media
{
    /// <summary>
    /// Provides an opus codec object
    /// </summary>
    public class CodecFactoryOpus : ICodecFactory
    {
        /// <summary>
        /// Sample rate
        /// </summary>
        private int _sampleRate;

        /// <summary>
        /// Constructs a class which provides opus codecs
        /// </summary>
        /// <param name="sampleRate">Sample rate</param>
        public CodecFactoryOpus(int sampleRate = 16000)
        {
            _sampleRate = sampleRate;
        }

        /// <summary>
        /// Creates an opus codec
        /// </summary>
        /// <returns>Opus codec object</returns>
        public ICodec CreateCodec()
        {
            return new OpusCodec(64000, 1, _sampleRate, false, false, false);
        }

        /// <summary>
        /// Encoding name
        /// </summary>
        public string EncodingName => "opus";

        /// <summary>
        /// Payload type
        /// </summary>
        public CodecPayloadType PayloadType => CodecPayloadType.DYNAMIC;

        /// <summary>
        /// Missing options fall back to the defaults below. A present option whose value is not an
        /// integer makes int.Parse throw out of this method.
        /// </summary>
        public ICodec CreateCodec(string fmtpString)
        {
            var tmpParams = ParseFmtp(fmtpString);

            int maxplaybackrate = ParseFmtpParamInt(tmpParams, "maxplaybackrate", 48000);
            int maxbitrate = ParseFmtpParamInt(tmpParams, "maxaveragebitrate", 64000);
            int stereo = ParseFmtpParamInt(tmpParams, "stereo", 0);
            int sendMaxCaptureRate = ParseFmtpParamInt(tmpParams, "sprop-maxcapturerate", 48000);
            int cbr = ParseFmtpParamInt(tmpParams, "cbr", 0);
            int useInbandFec = ParseFmtpParamInt(tmpParams, "useinbandfec", 0);
            int dtx = ParseFmtpParamInt(tmpParams, "usedtx", 0);

            // Only stereo=1 selects two channels; any other value, including 2, stays mono.
            int channels = stereo == 1 ? 2 : 1;
            // Takes the lower of the peer's capture rate and its playback limit, e.g.
            // sprop-maxcapturerate=48000 with maxplaybackrate=16000 gives 16000.
            int sampleRate = sendMaxCaptureRate > maxplaybackrate ? maxplaybackrate : sendMaxCaptureRate;
            
            return new OpusCodec(maxbitrate, channels, sampleRate, cbr == 1, useInbandFec == 1, dtx == 1);
        }

        public CodecDescription CreateDescription()
        {
            return new CodecDescription(
                (int)PayloadType,
                EncodingName,
                48000,
                2,
                GetMediaType()
            );
        }

        public string GetFmtpValue()
        {
            // Fed back into CreateCodec(string), this yields 48000 Hz mono at 64000 bit/s with
            // in-band FEC and DTX on and CBR off, because stereo and cbr are absent.
            return "maxplaybackrate=48000;maxaveragebitrate=64000;sprop-maxcapturerate=48000;useinbandfec=1;usedtx=1";
        }

        public MediaType GetMediaType()
        {
            return MediaType.AUDIO;
        }

        /// <summary>
        /// Parses the fmtp string into key-value parameters
        /// </summary>
        /// <param name="fmtp">The fmtp parameters</param>
        private static Dictionary<string, string> ParseFmtp(string fmtp)
        {
            var parameters = new Dictionary<string, string>();
            // Empty segments from doubled or trailing semicolons are dropped, and segments without
            // '=' are ignored.
            foreach (var p in fmtp.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = p.Split('=');
                if (kv.Length >= 2)
                {
                    // Keys are lowercased so the lowercase names used in CreateCodec match
                    // whatever casing the peer sent. Only the text between the first and second
                    // '=' becomes the value.
                    var key = kv[0].Trim().ToLowerInvariant();
                    var value = kv[1].Trim();
                    // TryAdd keeps the first occurrence of a repeated key.
                    parameters.TryAdd(key, value);
                }
            }

            return parameters;
        }
        private static int ParseFmtpParamInt(Dictionary<string, string> parameters, string key, int defaultValue)
        {
            if (!parameters.TryGetValue(key, out var strValue))
            {
                return defaultValue;
            }

            return int.Parse(strValue);
        }
    }
}
