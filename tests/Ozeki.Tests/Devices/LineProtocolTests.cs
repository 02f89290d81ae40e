using System.Collections.Concurrent;
using Xunit;

namespace Ozeki.Tests.Devices
{
    /// <summary>
    /// The rules of the serial line protocol and its command queue, through a bare virtual board whose
    /// lines the test sends.
    /// </summary>
    public class LineProtocolTests
    {
        private static (DeviceBoard, OzBuzzerController) BareBuzzer(string id)
        {
            var board = DeviceBoard.AttachBare();
            board.BoardSays("c=welcome&id=" + id + "&type=OzBuzzerController&pos=3&name=Bz" + id + "&t=7");
            return (board, board.Device<OzBuzzerController>());
        }

        [Fact]
        public void Pdu_ParsesAndFormatsLinesKeepingIdAndT()
        {
            var pdu = new OzPDULineProtocol();
            Assert.True(pdu.Decode("c=go&x=10&c=50&text=a=b&flag&id=A47vvH&t=3"));
            Assert.Equal("go", pdu.Command);
            Assert.Equal(new[] { "x", "c", "text", "flag", "id", "t" }, pdu.Parameters.Keys);
            Assert.Equal("50", pdu.Parameters["c"]);
            Assert.Equal("a=b", pdu.Parameters["text"]);
            Assert.Equal("", pdu.Parameters["flag"]);
            Assert.Equal("c=go&x=10&c=50&text=a=b&flag=&id=A47vvH&t=3", pdu.ToString());

            Assert.False(new OzPDULineProtocol().Decode("x=1&id=A"));
            Assert.Equal("c=write&word=Hi&row=0", OzPDULineProtocol.CreatePDU("write",
                new KeyValuePair<string, string>("word", "Hi"), new KeyValuePair<string, string>("row", "0")).ToString());
            var state = OzPDULineProtocol.CreatePDU("x", new Dictionary<string, string> { { "state", "0" }, { "on", "true" } });
            Assert.False(state.TryParseBool("state", true));
            Assert.True(state.TryParseBool("on", false));
            Assert.True(state.TryParseBool("missing", true));
        }

        [Fact]
        public void Welcome_PicksTheRegisteredDriverByClassOrDocumentedType()
        {
            new Loader_Sensors().CreateFeatures(null);
            Assert.Equal(typeof(OzBuzzerController), OzSerialDeviceManager.FindDriverType("OzBuzzerController"));
            Assert.Equal(typeof(Oz433MhzTransceiver), OzSerialDeviceManager.FindDriverType("Oz433MhzTransceiverController"));
            Assert.Equal(typeof(OzJoystickController), OzSerialDeviceManager.FindDriverType("OzAnalogJoystickController"));
            Assert.Equal(typeof(OzIDManager), OzSerialDeviceManager.FindDriverType("OzIDManager"));
            Assert.Null(OzSerialDeviceManager.FindDriverType("OzBrowserController"));
            Assert.Null(OzSerialDeviceManager.FindDriverType("NoSuchDevice"));

            var board = DeviceBoard.AttachBare();
            board.BoardSays("c=welcome&id=UNKNWN&type=NoSuchDevice&pos=1&t=0");
            board.BoardSays("c=welcome&id=Rf0001&type=Oz433MhzTransceiverController&pos=2&name=MyTransceiver&t=1");
            var rf = board.Device<Oz433MhzTransceiver>();
            Assert.Equal(("Rf0001", "MyTransceiver", 2), (rf.ID, rf.Name, rf.DevicePosition));
            Assert.Single(board.Manager.Devices);
            Assert.Same(rf, OzMessageRouter.Instance.Find("Rf0001"));
        }

        [Fact]
        public void Commands_AreStampedWithIdAndAWrappingTransactionNumber()
        {
            var (board, buzzer) = BareBuzzer("St0001");
            buzzer.SynchronizedTransmit = false;
            for (int i = 0; i < 257; i++)
            {
                buzzer.PlayTone(i);
            }
            var sent = board.WaitSent(257);

            Assert.Equal("c=setbuzz&freq=0&id=St0001&t=0", sent[0]);
            Assert.Equal("c=setbuzz&freq=255&id=St0001&t=255", sent[255]);
            Assert.Equal("c=setbuzz&freq=256&id=St0001&t=0", sent[256]);
        }

        [Fact]
        public void Queue_SendsInOrderOneAtATimeUntilReadyOrTimeout()
        {
            var (board, buzzer) = BareBuzzer("Qu0001");
            buzzer.PlayTone(1);
            buzzer.PlayTone(2);
            buzzer.PlayTone(3);
            board.WaitSent(1);
            Assert.Equal(OzConnectionState.Busy, buzzer.ConnectionState);

            board.BoardSays("c=setbuzz_resp&freq=1&id=Qu0001&t=0");
            board.WaitSent(2);
            board.Manager.Protocol.ResponseTimeout = TimeSpan.FromMilliseconds(100);
            board.BoardSays("c=setbuzz_resp&freq=2&id=Qu0001&t=1");
            board.WaitSent(3);
            board.Wait(() => buzzer.ConnectionState == OzConnectionState.Idle, "the timeout to free the queue");

            Assert.Equal(new[] { "freq=1", "freq=2", "freq=3" }, board.Sent.Select(l => l.Split('&')[1]));
        }

        [Fact]
        public void UrgentGoesAheadAndSingletonReplacesItsQueuedCommand()
        {
            var (board, buzzer) = BareBuzzer("Ur0001");
            buzzer.PlayTone(1);
            buzzer.AddToCommandQAsSingleton(OzPDULineProtocol.CreatePDU("setbuzz", new KeyValuePair<string, string>("freq", "2")));
            buzzer.AddToCommandQAsSingleton(OzPDULineProtocol.CreatePDU("setbuzz", new KeyValuePair<string, string>("freq", "3")));
            board.WaitSent(1);
            board.Manager.Protocol.AddToCommandQAsUrgent(OzPDULineProtocol.CreatePDU("stop"));
            board.WaitSent(2);
            board.BoardSays("c=setbuzz_resp&freq=1&id=Ur0001&t=0");
            board.WaitSent(3);

            Assert.Equal(new[] { "c=setbuzz&freq=1&id=Ur0001&t=0", "c=stop&id=Ur0001&t=1", "c=setbuzz&freq=3&id=Ur0001&t=2" }, board.Sent);
        }
    }
}
