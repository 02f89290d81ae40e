/*
 * Event handlers, which may run on other threads, hand the registration states, message answers
 * and call states to the main thread through blocking collections. The main thread then steps
 * through the session in a fixed order and waits on those collections with 10-second timeouts.
 * Registration has to succeed before the message and the call are sent. Unregistering comes only
 * after the call loop ends and the user presses Enter.
 */
using System.Collections.Concurrent;
using Ozeki.VoIP;

namespace Softphone
{
    /// <summary>
    /// The library's short example: builds the softphone composition, creates a phone line from
    /// the account on the command line, registers, sends an instant message, calls the recipient
    /// (one DTMF key, then hang-up) and prints the registration and call states, the answer and
    /// the messages, calls and keys that arrive until Enter (or the end of the input); incoming
    /// calls are answered at once.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The password, registrar and recipient are all required, so fewer than four arguments
            // stop here; the fifth, the message text, is optional.
            if (args.Length < 4)
            {
                Console.WriteLine("Usage: Softphone <user> <password> <registrar host:port> <recipient> [text]");
                return 2;
            }
            string user = args[0];
            string text = args.Length > 4 ? args[4] : "Hello";

            var composition = new SoftPhoneComposition(20000, 20099);
            var account = new SIPAccount(true, user, user, user, args[1], args[2]);
            AbstractPhoneLine line = composition.PhoneLineFactory.CreatePhoneLine(new PhoneLineConfiguration(account));

            // The collections queue every state the handlers report, so the main thread misses
            // none that arrive before it starts waiting.
            var states = new BlockingCollection<RegState>();
            var answers = new BlockingCollection<SIPInstantMessageResult>();
            line.RegistrationStateChanged += (s, e) =>
            {
                Console.WriteLine($"Registration: {e.State} {(e.StatusCode > 0 ? e.StatusCode + " " + e.ReasonPhrase : string.Empty)}");
                states.Add(e.State);
            };
            line.InstantMessaging.MessageReceived += (s, e) => Console.WriteLine($"Message from {e.Sender}: {e.Content}");
            line.InstantMessaging.ResponseReceived += (s, e) =>
            {
                Console.WriteLine($"Answer to the message: {e.StatusCode} {e.ReasonPhrase}");
                answers.Add(e);
            };

            line.AutoAnswer = true;
            line.IncomingCall += (s, e) =>
            {
                Console.WriteLine($"Call from {e.Item.OtherParty}");
                e.Item.DtmfReceived += (c, key) => Console.WriteLine($"Key pressed: {key.Item}");
                e.Item.CallStateChanged += (c, state) => Console.WriteLine($"Incoming call: {state.State}");
            };

            line.Register();
            // A false result means ten seconds passed without any state arriving; that case exits
            // with code 1, as a reported Error does.
            bool answered = WaitFor(states, state => state == RegState.RegistrationSucceeded || state == RegState.Error, out RegState registered);
            if (!answered || registered != RegState.RegistrationSucceeded)
            {
                Console.WriteLine(answered ? "The registration failed: giving up."
                    : $"The registrar at {args[2]} did not answer within 10 s: giving up.");
                composition.Close();
                return 1;
            }
            Console.WriteLine($"Registered for {line.RegistrationInfo.Expires} s");

            line.InstantMessaging.SendMessage(new InstantMessage(Guid.NewGuid().ToString("N"), user, args[3], text, "text/plain"));
            // The wait for the message answer is capped at 10 s, and the outcome is not checked,
            // so the call goes ahead either way.
            answers.TryTake(out _, TimeSpan.FromSeconds(10));

            IPhoneCall call = line.Dial(args[3]);
            var callStates = new BlockingCollection<CallState>();
            call.CallStateChanged += (s, e) =>
            {
                Console.WriteLine($"Call: {e.State} {(e.StatusCode > 0 ? e.StatusCode.ToString() : string.Empty)}");
                callStates.Add(e.State);
            };
            call.Start();
            // The loop ends when an ended state arrives or when ten seconds pass with no new call
            // state.
            while (callStates.TryTake(out CallState callState, TimeSpan.FromSeconds(10)) && !callState.IsCallEnded())
            {
                // Once the call is InCall, key 1 is held for about 100 ms and then the call is
                // hung up.
                if (callState == CallState.InCall)
                {
                    call.StartDTMFSignal(DtmfNamedEvents.Dtmf1);
                    Thread.Sleep(100);
                    call.StopDTMFSignal(DtmfNamedEvents.Dtmf1);
                    call.HangUp();
                }
            }

            Console.WriteLine("Press Enter to unregister and quit.");
            Console.ReadLine();
            // The wait for NotRegistered or Error happens only when Unregister returns true.
            if (line.Unregister())
            {
                WaitFor(states, state => state == RegState.NotRegistered || state == RegState.Error, out _);
            }
            line.Dispose();
            composition.Close();
            return 0;
        }

        /// <summary>
        /// Each TryTake gets its own 10 s, so unwanted states reset the timeout. For example, a
        /// Registering state at 4 s followed by success at 12 s still returns true.
        /// </summary>
        private static bool WaitFor(BlockingCollection<RegState> states, Func<RegState, bool> wanted, out RegState state)
        {
            while (states.TryTake(out state, TimeSpan.FromSeconds(10)))
            {
                if (wanted(state))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
