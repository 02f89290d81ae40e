/*
 * Registers codec factories under integer payload-type keys and enables a default subset, chosen
 * by platform and by license. Common factories are added on every OS, while the extra audio and
 * video codecs are added only on Windows, and G729 only when the license flag allows it.
 * Registration uses enum casts, but the enable calls pass literal numbers.
 */
namespace Ozeki.Media{
    public class SelectableCodecManager : SelectableCodecManagerWrapper{
        public SelectableCodecManager()
        {
            this.AddCodecFactory( (int)CodecPayloadType.G711A, new CodecG711ALaw());
            this.AddCodecFactory( (int)CodecPayloadType.G711U, new CodecG711uLaw());
            this.AddCodecFactory( (int)CodecPayloadType.OPUS, new CodecFactoryOpus(48000));
            this.AddCodecFactory( (int)CodecPayloadType.TELEPHONE_EVENT, new DTMFEventCodec());

            // This branch adds fourteen factories: iLBC, G722, GSM, three Speex rates, two H263
            // factories, G728, G723 and four G726 bitrates. On other platforms none of them are
            // registered or enabled here.
            if(CommonOS.Os == OsType.Windows)
            {
                this.AddCodecFactory( (int)CodecPayloadType.ILBC, new CodecFactoryiLBC(20));
                this.AddCodecFactory( (int)CodecPayloadType.G722, new CodecFactoryG722());
                this.AddCodecFactory( (int)CodecPayloadType.GSM, new CodecFactoryGSM());
                // Each Speex rate gets its own factory instance, and that factory maps 8000, 16000
                // and 32000 to matching payload types itself.
                this.AddCodecFactory( (int)CodecPayloadType.SPEEX_8K, new CodecFactorySpeex(8000));
                this.AddCodecFactory( (int)CodecPayloadType.SPEEX_16K, new CodecFactorySpeex(16000));
                this.AddCodecFactory( (int)CodecPayloadType.SPEEX_32K, new CodecFactorySpeex(32000));
                this.AddCodecFactory( (int)CodecPayloadType.H263, new CodecFactoryH263Plus()); 
                this.AddCodecFactory((int)CodecPayloadType.G728, new CodecFactoryG728());
                this.AddCodecFactory((int)CodecPayloadType.G723, new CodecFactoryG723());
                this.AddCodecFactory((int)CodecPayloadType.G726_16000, new CodecFactoryG726(16000));
                this.AddCodecFactory((int)CodecPayloadType.G726_24000, new CodecFactoryG726(24000));
                this.AddCodecFactory((int)CodecPayloadType.G726_32000, new CodecFactoryG726(32000));
                this.AddCodecFactory((int)CodecPayloadType.G726_40000, new CodecFactoryG726(40000));
                this.AddCodecFactory((int)CodecPayloadType.H263_OLD,  new CodecFactoryH263());
                // These six enables run only on Windows, after the Windows factories have been
                // added.
                this.EnableCodec(9);
                this.EnableCodec(104);
                this.EnableCodec(98);
                this.EnableCodec(3);
                this.EnableCodec(34);
                this.EnableCodec(102);
            }
            this.AddCodecFactory( (int)CodecPayloadType.H264, new CodecFactoryH264());
            // The L16 factory takes sample rate and channel count; the third entry registers 44000
            // Hz with two channels.
            this.AddCodecFactory( (int)CodecPayloadType.PCM_8000, new CodecFactoryL16(8000, 1));
            this.AddCodecFactory( (int)CodecPayloadType.PCM_44000, new CodecFactoryL16(44000, 1));
            this.AddCodecFactory( (int)CodecPayloadType.PCM_44000_2, new CodecFactoryL16(44000, 2));
            // The G729 factory and its enable call are both gated by the license singleton's flag.
            if (Common.LicenseManagement.Instance.Legitimacy.G729Enabled)
            { 
                this.AddCodecFactory( (int)CodecPayloadType.G729, new CodecFactoryG729());
                this.EnableCodec(18);
            }

            // These five enables run on every platform, after all registrations above.
            this.EnableCodec(8);
            this.EnableCodec(0);
            this.EnableCodec(120);
            this.EnableCodec(101);
            this.EnableCodec(99);
        }

        /// <summary>
        /// Each call runs the full constructor again, rebuilding the registrations and the enabled
        /// set.
        /// </summary>
        public static SelectableCodecManager CreateInstance()
        {
            return new SelectableCodecManager();
        }
    }
}
