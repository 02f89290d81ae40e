using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A call of the PBX to one of its own extensions, which are not reached by SIP (the licence
    /// extension, the stand-in callee of a refused call). The session invites it like a SIP leg; the
    /// extension answers it with <see cref="Respond"/>, speaks into it with <see cref="SendMediaData"/>
    /// and hangs it up. Nothing goes on the wire.
    /// </summary>
    public class PBXServerCall : PBXLegManagers, IPBXCall, IRelayLeg
    {
        private readonly CallStateManager _state;
        private ResponseCodes? _pendingResponse;

        /// <summary>Creates the call of the extension.</summary>
        public PBXServerCall(IExtensionBase owner, DialParameters dialParameters)
        {
            Owner = owner;
            DialInfo = dialParameters.DialInfo;
            CallID = UniqueIdGenerator.GenerateId();
            _state = new CallStateManager(LogManager.GetLogger("PBX.ServerCall." + CallID));
            _state.CallStateChanged += (s, e) => CallStateChanged?.Invoke(this, e);
        }

        /// <inheritdoc />
        public string CallID { get; private set; }

        /// <summary>False: the PBX calls the extension.</summary>
        public bool IsIncoming => false;

        /// <inheritdoc />
        public CallState CallState => _state.State;

        /// <inheritdoc />
        public IExtensionBase Owner { get; private set; }

        /// <inheritdoc />
        public DialInfo DialInfo { get; private set; }

        /// <summary>The caller's offer (the extension takes it as it is).</summary>
        public MediaDescription MediaDescription { get; private set; }

        /// <inheritdoc />
        public event EventHandler<CallStateChangedArgs> CallStateChanged;

        /// <summary>Nothing to take: the PBX's INVITE comes through <see cref="IInviteManager.SendInitialInvite"/>.</summary>
        public bool Start()
        {
            return true;
        }

        /// <summary>
        /// The extension answers the PBX's INVITE: 180 rings, 2xx answers, from 300 on it refuses.
        /// An answer given before the INVITE is held until it comes.
        /// </summary>
        public void Respond(ResponseCodes statusCode)
        {
            int code = (int)statusCode;
            if (CallState == CallState.Created)
            {
                _pendingResponse = statusCode;
                return;
            }
            if (!CallState.IsInSetupCall())
                return;
            if (code == (int)ResponseCodes.Ringing)
                _state.SetState(CallState.Ringing, code, null);
            else if (code >= 200 && code < 300)
                _state.SetState(CallState.InCall, code, null);
            else if (code >= 300)
                _state.SetState(code == 486 || code == 600 || code == 603 ? CallState.Busy : CallState.Error, code, null);
        }

        /// <summary>The extension hangs up (a refusal before the answer).</summary>
        public void HangUp()
        {
            if (CallState.IsInCall())
                _state.SetState(CallState.Completed, 0, null);
            else if (!CallState.IsCallEnded())
                _state.SetState(CallState.Cancelled, 0, null);
        }

        /// <summary>The extension speaks: the audio goes to the other party of the session.</summary>
        public void SendMediaData(MediaData mediaData)
        {
            if (CallState.IsInCall())
                PartyMediaReceived?.Invoke(this, new VoIPEventArgs<MediaData>(mediaData));
        }

        /// <summary>What the other party of the session says.</summary>
        public event EventHandler<VoIPEventArgs<MediaData>> MediaDataReceived;

        /// <inheritdoc />
        public event EventHandler<VoIPEventArgs<MediaData>> PartyMediaReceived;

        void IRelayLeg.SendToParty(MediaData mediaData)
        {
            MediaDataReceived?.Invoke(this, new VoIPEventArgs<MediaData>(mediaData));
        }

        #region INVITE, BYE and INFO of the session

        /// <summary>The PBX's INVITE: the offer is kept, the call is set up.</summary>
        public override bool SendInitialInvite(InviteArgs args)
        {
            if (CallState != CallState.Created)
                return false;
            MediaDescription = args.MediaDescription;
            _state.SetState(CallState.Setup, 0, null);
            if (_pendingResponse != null)
                Respond(_pendingResponse.Value);
            return true;
        }

        /// <summary>Taken while in a call.</summary>
        public override bool SendReInvite(InviteArgs args)
        {
            return CallState.IsInCall();
        }

        /// <summary>Nothing to answer: the PBX calls the extension.</summary>
        public override bool SendResponse(InviteResponseArgs args)
        {
            return false;
        }

        /// <summary>The session hangs up the call.</summary>
        public override bool SendBye()
        {
            if (CallState.IsCallEnded())
                return false;
            _state.SetState(CallState.Completed, 0, null);
            return true;
        }

        /// <summary>Taken while in a call.</summary>
        public override bool SendInfo(InfoRequestArgs args)
        {
            return CallState.IsInCall();
        }

        #endregion

        /// <inheritdoc />
        public override string ToString()
        {
            return Owner?.ExtensionID + " (" + CallID + ")";
        }
    }

    /// <summary>
    /// The extension unlicensed calls are diverted to by the call filter. As the call-limit mode
    /// says, it refuses the call (486), or answers it, plays its notice and hangs up: the demo
    /// notice and the custom text are a plain tone signal (one tone per word of the text; no speech
    /// engine is part of the SDK), the wave file is played as it is (8 kHz, 16-bit mono PCM).
    /// </summary>
    public class LicenseExtension : IExtension, ILicenseCallHandler
    {
        private readonly ICallLimitConfigurator _config;

        /// <summary>Creates the extension of the call-limit settings.</summary>
        public LicenseExtension(ICallLimitConfigurator config)
        {
            _config = config;
        }

        /// <inheritdoc />
        public string ExtensionID => "license";

        /// <inheritdoc />
        public string Type => "License";

        /// <summary>Raised when a call to the extension is over.</summary>
        public event EventHandler<EventArgs> Completed;

        /// <summary>Drops the message.</summary>
        public void OnMessageReceived(Message message)
        {
        }

        /// <summary>Refuses or answers the call and plays the notice.</summary>
        public void OnCalled(IPBXCall call, IncomingCallParams callParams)
        {
            if (_config.MaxCallLimitMode == CallLimitMode.RejectCall)
            {
                call.Respond(ResponseCodes.BusyHere);
                Completed?.Invoke(this, EventArgs.Empty);
                return;
            }

            var notice = Notice();
            EventHandler<CallStateChangedArgs> answered = null;
            answered = (s, e) =>
            {
                if (e.State != CallState.InCall)
                    return;
                call.CallStateChanged -= answered;
                ThreadPool.QueueUserWorkItem(_ => Play(call, notice));
            };
            call.CallStateChanged += answered;
            call.Respond(ResponseCodes.OK);
        }

        private void Play(IPBXCall call, List<byte[]> notice)
        {
            var format = new AudioFormat();
            foreach (byte[] frame in notice)
            {
                if (!call.CallState.IsInCall())
                    break;
                call.SendMediaData(new AudioData(format, frame));
                Thread.Sleep(20);
            }
            call.HangUp();
            Completed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The 20 ms frames (8 kHz, 16-bit mono) of the notice of the mode.</summary>
        public List<byte[]> Notice()
        {
            switch (_config.MaxCallLimitMode)
            {
                case CallLimitMode.WavFile:
                    if (File.Exists(_config.CustomWavFilePath))
                        return WaveFrames(_config.CustomWavFilePath);
                    return Tones(3);
                case CallLimitMode.CustomTextToSpeech:
                    var words = (_config.CustomSpeechText ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    return Tones(Math.Max(1, words.Length));
                default:
                    return Tones(3);
            }
        }

        private static List<byte[]> WaveFrames(string path)
        {
            var frames = new List<byte[]>();
            using (var wave = new WaveFileStream(File.OpenRead(path)))
            {
                var frame = new byte[320];
                int read;
                while ((read = wave.Read(frame, 0, frame.Length)) > 0)
                {
                    var copy = new byte[frame.Length];
                    Array.Copy(frame, copy, read);
                    frames.Add(copy);
                }
            }
            return frames;
        }

        /// <summary>Beeps of 425 Hz, 200 ms each with 200 ms of silence after.</summary>
        private static List<byte[]> Tones(int count)
        {
            var frames = new List<byte[]>();
            int sample = 0;
            for (int beep = 0; beep < count; beep++)
            {
                for (int f = 0; f < 20; f++)
                {
                    var frame = new byte[320];
                    if (f < 10)
                    {
                        for (int i = 0; i < 160; i++, sample++)
                        {
                            short value = (short)(8000 * Math.Sin(2 * Math.PI * 425 * sample / 8000.0));
                            frame[2 * i] = (byte)value;
                            frame[2 * i + 1] = (byte)(value >> 8);
                        }
                    }
                    frames.Add(frame);
                }
            }
            return frames;
        }
    }

    /// <summary>
    /// The call filter, status checker and transfer filter a call manager uses (each may be null).
    /// </summary>
    public class CallManagerExtensions : ICallManagerExtensions
    {
        /// <inheritdoc />
        public ICallFilter CallFilter { get; set; }

        /// <inheritdoc />
        public IExtensionStatusChecker ExtensionStatusChecker { get; set; }

        /// <inheritdoc />
        public ITransferFilter TransferFilter { get; set; }
    }
}
