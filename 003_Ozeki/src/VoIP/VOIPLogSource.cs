/*
 * Registers the numbered message templates for VoIP logging with LogManager, each with a level and
 * a template whose {n} placeholders take log arguments. A static flag makes later calls return at
 * once, so the table is normally registered only once.
 */
using Ozeki.Common;
namespace Ozeki.VoIP
{
	public static class VoIPLogSource
	{
		private static bool registered = false;
		public static void RegisterLogCodes()
		{
			if (registered)
			{
				return;
			}
			// Code 70033 takes its whole text from a single argument.
			LogManager.RegisterLogMessage(LogLevel.Debug, 70033, "{0}");
			// Codes 70031-70036 cover DTMF mode, send codec, decode checks, inbound media types
			// and media channel creation.
			LogManager.RegisterLogMessage(LogLevel.Info, 70031, "DTMF signalling mode updated. Mode:{0}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70032, "Send codec changed. Codec:{0}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70034, "Checking whether decode is required. MediaType:{0}, Required:{1}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70035, "Setting inbound media types. SourceID:{0}, MediaType:{1}, Types:{2}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70036, "Media channel created. MediaType:{0}");
			// Both registration-state codes lead with the state: 70048 adds one more value, and
			// 70049 adds an error and a reason.
			LogManager.RegisterLogMessage(LogLevel.Info, 70048, "Registration state changed: {0} ({1})");
			LogManager.RegisterLogMessage(LogLevel.Info, 70049, "Registration state changed: {0}, Error:{1}, Reason:{2}");
			// This template has six placeholders, {0} to {5}, and callers pass transport, expiry,
			// NAT, auto-detect, keep-alive and one further value in that order.
			LogManager.RegisterLogMessage(LogLevel.Info, 70037, "SIP line created. Transport:{0}, Expires:{1}, NAT:{2} (auto-detect:{3}), KeepAlive:{4} {5}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70038, "SIP line disposed");
			LogManager.RegisterLogMessage(LogLevel.Info, 70039, "Cannot connect to remote host. Check SIP account domain/outbound proxy settings");
			LogManager.RegisterLogMessage(LogLevel.Info, 70043, "Sending re-REGISTER request");
			// 423 is the SIP status for an expiry interval that is too short, and the argument
			// carries the server's minimum.
			LogManager.RegisterLogMessage(LogLevel.Debug, 70040, "Expires interval too small (423). Min-Expires:{0}");
			LogManager.RegisterLogMessage(LogLevel.Error, 70041, "Invalid expiration time value: {0}");
			LogManager.RegisterLogMessage(LogLevel.Debug, 70042, "Setting re-registration timer to {0} sec");
			// Keep-alive codes 70044-70047 cover sending, a rejected interval, an interval change
			// and a mode change.
			LogManager.RegisterLogMessage(LogLevel.Debug, 70044, "Sending keep-alive request: {0} ({1})");
			LogManager.RegisterLogMessage(LogLevel.Error, 70046, "Invalid keep-alive interval value: {0}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70047, "Keep-alive interval changed to {0}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70045, "Keep-alive mode changed to {0}");
			// Codes are grouped by area rather than in numeric order. 70052-70055 cover instant
			// messages outside calls and message-summary notices.
			LogManager.RegisterLogMessage(LogLevel.Debug, 70050, "Sending OPTIONS request");
			LogManager.RegisterLogMessage(LogLevel.Info, 70052, "Sending instant message. ID:{0}, Sender:{1}, Recipient:{2}, Content:{3}, ContentType:{4}");
			LogManager.RegisterLogMessage(LogLevel.Warning, 70054, "Error when sending SIP instant message. ID:{0}, StatusCode:{1}, Reason:{2}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70053, "Instant message received. Sender:{0}, Content:{1}, ContentType:{2}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70055, "Message-summary package received");
			// 70056-70058 track a subscription through creation, closing and state changes, each
			// keyed by event name.
			LogManager.RegisterLogMessage(LogLevel.Info, 70056, "Creating subscription. Event:{0}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70057, "Closing subscription. Event:{0}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70058, "Subscription state changed. Event:{0}, State:{1}");
			LogManager.RegisterLogMessage(LogLevel.Error, 70060, "Cannot create phone call. LineState:{0}, Dial:{1}");
			// Placeholders here are out of reading order: {1} is the call type, {2} the other
			// party and {0} the incoming flag, so the first argument is the incoming flag.
			LogManager.RegisterLogMessage(LogLevel.Info, 70000, "Call created. CallType:{1}, Other:{2}, Incoming:{0}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70001, "Starting call");
			LogManager.RegisterLogMessage(LogLevel.Debug, 70002, "Answering call. CallType:{0}");
			LogManager.RegisterLogMessage(LogLevel.Debug, 70003, "Rejecting call. Reason:{0}");
			// Offer and answer codes carry the session version or CSeq, and 70017 also records
			// whether the answer was early.
			LogManager.RegisterLogMessage(LogLevel.Debug, 70019, "Media offer received. SessionVersion:{0}");
			LogManager.RegisterLogMessage(LogLevel.Debug, 70017, "Media answer received. CSeq:{0}, Early:{1}");
			LogManager.RegisterLogMessage(LogLevel.Debug, 70018, "Media answer received in ACK. CSeq:{0}");
			LogManager.RegisterLogMessage(LogLevel.Debug, 70004, "Cancelling call");
			// A state change is logged twice: 70005 at Debug with both states, and 70006 at Info
			// with the new one. Errors pair up the same way with 70027 and 70007.
			LogManager.RegisterLogMessage(LogLevel.Debug, 70005, "Setting call state from {0} to {1}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70006, "State changed to {0}");
			LogManager.RegisterLogMessage(LogLevel.Debug, 70027, "Setting call error: {0}. Reason:{1}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70007, "Error occurred: {0}. Reason:{1}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70008, "Blind transferring to {0}");
			LogManager.RegisterLogMessage(LogLevel.Debug, 70009, "Beginning attended transfer to {0}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70010, "Attended transferring to {0}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70015, "Call type locally modified to {0}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70011, "Transfer state changed. State:{0}, StatusCode:{1}, Reason:{2}");
			// Remote DTMF codes report signal and mode, and adding duration when the signal stops.
			// The local stop code 70025 has no mode.
			LogManager.RegisterLogMessage(LogLevel.Info, 70022, "Remote party started DTMF signalling. Signal:{0}, Mode:{1}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70023, "Remote party stopped DTMF signalling. Signal:{0}, Mode:{1}, Duration:{2}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70024, "Local DTMF signalling started. Signal:{0}, Mode:{1}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70025, "Local DTMF signalling stopped. Signal:{0}, Duration:{1}");
			// The content type is built from two arguments placed on either side of a slash.
			LogManager.RegisterLogMessage(LogLevel.Debug, 70026, "Remote INFO data recevied. ContetType:{0}/{1}, Content:{2}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70028, "Instant message received. Content:{0}, ContentType:{1}");
			// 70029 reuses the text of 70054 under a separate code.
			LogManager.RegisterLogMessage(LogLevel.Warning, 70029, "Error when sending SIP instant message. ID:{0}, StatusCode:{1}, Reason:{2}");
			LogManager.RegisterLogMessage(LogLevel.Error, 70030, "Invalid SDP received. Message:{0}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70061, "Transfer request received. ReferredBy:{0}, Target:{1}");
			LogManager.RegisterLogMessage(LogLevel.Debug, 70016, "No media channel found when sending media data. MediaType:{0}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70012, "Sending INFO request. MimeType:{0}/{1}, Content:{2}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70013, "Sending MESSAGE request. MimeType:{0}, Content:{1}");
			LogManager.RegisterLogMessage(LogLevel.Debug, 70014, "Sending re-INVITE request");
			LogManager.RegisterLogMessage(LogLevel.Debug, 70020, "Local endpoint modified: {0}");
			LogManager.RegisterLogMessage(LogLevel.Info, 70021, "Closing call");
			LogManager.RegisterLogMessage(LogLevel.Warning, 70059, "Dial number was empty");
			// The flag is set last, so if a registration throws part way, the flag stays false and
			// the next call runs every registration again.
			registered = true;
		}
	}
}
