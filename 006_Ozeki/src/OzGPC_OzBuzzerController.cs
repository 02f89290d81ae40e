/*
 * Builds the buzzer's test panel from two text boxes, for frequency in Hz and duration in ms, and
 * two buttons. Play sends one tone and Melody sends a fixed eight-note sequence, both through
 * OzBuzzerController.PlayTone. Each OnTonePlayed event is appended to the event log as a
 * timestamped line. GetTestGPC creates the controls that the click handlers read, and Dispose
 * unsubscribes and releases each control under SYNC.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_OzBuzzerController : OzGPC_Device
    {
        private OzGPC_TextBox _tbFreq;

        private OzGPC_TextBox _tbDuration;

        private OzGPC_Button _btPlay;

        private OzGPC_Button _btMelody;

        /// <summary>
        /// Set from the constructor argument; Dispose unsubscribes from it when it is not null.
        /// </summary>
        public OzBuzzerController BuzzerController { get; set; }

        public OzGPC_OzBuzzerController(OzBuzzerController buzzerControllerInstance) : base(buzzerControllerInstance)
        {
            BuzzerController = buzzerControllerInstance;
            // Subscribed in the constructor, so tones are logged even before the test panel is
            // built.
            BuzzerController.OnTonePlayed += _buzzerController_TonePlayed;
        }

        /// <summary>
        /// Box for choosing frequency
        /// </summary>
        private OzGPC listFreq()
        {
            OzGPC_List list = new OzGPC_List
            {
                Orientation = OzListItemType.Vertical
            };

            // Starts at 300 Hz; _btPlay_OnClick reads this box when Play is clicked.
            _tbFreq = new OzGPC_TextBox("freq", "300")
            {
                CSS =
                {
                    Box =
                    {
                        Width = "100px"
                    }
                }
            };
            _tbFreq.CSSUpdate();

            list.Add(new OzGPC_Label("Frequency (Hz): "), "100px");
            list.Add(_tbFreq);

            return list;
        }

        /// <summary>
        /// Box for choosing duration
        /// List is one of the two which are in the main list
        /// </summary>
        private OzGPC listDuration()
        {
            OzGPC_List list = new OzGPC_List
            {
                Orientation = OzListItemType.Vertical
            };

            // Starts at 1000 ms, so an unchanged Play click sends 300 Hz for one second.
            _tbDuration = new OzGPC_TextBox("duration", "1000")
            {
                CSS =
                {
                    Box =
                    {
                        Width = "100px"
                    }
                }
            };
            _tbDuration.CSSUpdate();

            list.Add(new OzGPC_Label("Duration (ms): "), "100px");
            list.Add(_tbDuration);

            return list;
        }

        public override OzGPC GetTestGPC()
        {
            _btPlay = new OzGPC_Button("Play");
            _btPlay.JS.OnClick += _btPlay_OnClick;

            _btMelody = new OzGPC_Button("Melody");
            _btMelody.JS.OnClick += _btMelody_OnClick;

            // Items are the frequency box, the duration box, then the two buttons, spaced 5px
            // apart.
            OzGPC_List buttons = new OzGPC_List()
            {
                ItemDistance = "5px"
            };
            buttons.Add(listFreq());
            buttons.Add(listDuration());
            buttons.Add(_btPlay);
            buttons.Add(_btMelody);

            return buttons;
        }

        private void _btMelody_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            Melody();
        }

        private void _buzzerController_TonePlayed(object sender, TonePlayedEventArgs e)
        {
            int freq = e.Frequency;
            int duration = e.Duration;

            // The millisecond timestamp keeps closely spaced tones, such as the melody's notes,
            // distinguishable in the log.
            string time = OzDateTime.Now.ToString("yyyy.MM.dd HH:mm:ss.fff");

            // For example, frequency 1519 and duration 500 give "<time> Frequency: 1519 played for
            // 500 ms".
            string message = time + " Frequency: " + freq + " played for " + duration + " ms";

            base.AppendEvent(message);
        }

        private void _btPlay_OnClick(object sender, OzAjaxUpdateArgs e)
        {
            // Text that does not parse leaves 0, e.g. "abc" in the frequency box sends PlayTone(0,
            // duration); no range check is made here.
            int.TryParse(_tbFreq.Value, out int freq);
            int.TryParse(_tbDuration.Value, out int duration);
            BuzzerController.PlayTone(freq, duration);
        }

        /// <summary>
        /// adds fixed frequency and duration values to lists
        /// plays them with for-cycle
        /// </summary>
        private void Melody()
        {
            // Notes are paired by index, so both lists must keep the same length; the loop runs
            // over the frequency list's eight entries.
            List<int> squirrelFrq = new List<int>(new[] { 1519, 1700, 1519, 1700, 1519, 2024, 1915, 2024 });
            List<int> squirrelLength = new List<int>(new[] { 500, 250, 250, 500, 500, 500, 500, 500 });

            // PlayTone is called back to back for all eight notes; any spacing between them
            // depends on PlayTone, not on this loop.
            for (int i = 0; i < squirrelFrq.Count; i++)
            {
                BuzzerController.PlayTone(squirrelFrq[i], squirrelLength[i]);
            }
        }

        public override void Dispose()
        {
            if (IsDisposed)
                return;

            // IsDisposed is rechecked after taking SYNC, because another call may have changed it
            // while this one waited.
            lock (SYNC)
            {
                if (IsDisposed)
                    return;

                // Unsubscribing first stops tone events from reaching a panel that is being torn
                // down.
                if (BuzzerController != null)
                {
                    BuzzerController.OnTonePlayed -= _buzzerController_TonePlayed;
                }

                if (_btPlay != null)
                {
                    _btPlay.JS.OnClick -= _btPlay_OnClick;
                    _btPlay.Dispose();
                    _btPlay = null;
                }

                if (_btMelody != null)
                {
                    _btMelody.JS.OnClick -= _btMelody_OnClick;
                    _btMelody.Dispose();
                    _btMelody = null;
                }

                // The text boxes have no handlers to detach, so they are only disposed.
                if (_tbDuration != null)
                {
                    _tbDuration.Dispose();
                    _tbDuration = null;
                }

                if (_tbFreq != null)
                {
                    _tbFreq.Dispose();
                    _tbFreq = null;
                }
                
                base.Dispose();
            }
        }
    }
}
