// Stands in for the host program's serial device help pages: the page base that collects a device's
// boards (sketches, wiring, libraries, parts), example messages and documented protocol commands, and
// the board bases. Plain: the page holds what it collected; nothing is rendered.

using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// The board families a device can be built on.
    /// </summary>
    public enum OzBoardType
    {
        /// <summary>Arduino Mega 2560.</summary>
        ArduinoMega = 0,
        /// <summary>Arduino Nano.</summary>
        ArduinoNano = 1,
        /// <summary>Arduino Uno.</summary>
        ArduinoUno = 2,
        /// <summary>The maker's matrix modules.</summary>
        OzekiMatrix = 3,
        /// <summary>Raspberry Pi 3.</summary>
        RaspberryPI3 = 4,
        /// <summary>Raspberry Pi with a HAT.</summary>
        RaspberryPIHat = 5,
        /// <summary>A laser cutter board.</summary>
        LaserCutter = 6,
        /// <summary>An extension module.</summary>
        OzExtensionModule = 7,
    }

    /// <summary>
    /// The help of one board: its sketches, wiring pictures, libraries and parts.
    /// </summary>
    public partial class OzGPC_DeviceSerial_HelpOfBoard
    {
        /// <summary>The board family.</summary>
        public OzBoardType BoardType { get; private set; }

        /// <summary>Creates the help of a board family.</summary>
        public OzGPC_DeviceSerial_HelpOfBoard(OzBoardType boardType)
        {
            BoardType = boardType;
        }

        /// <summary>The sketch (firmware) files.</summary>
        public virtual string[] Ino() { return new string[0]; }

        /// <summary>The wiring pictures.</summary>
        public virtual string[] Wiring() { return new string[0]; }

        /// <summary>The libraries.</summary>
        public virtual string[] Libs() { return new string[0]; }

        /// <summary>The parts needed.</summary>
        public virtual string[] Parts() { return new string[0]; }

        /// <summary>Extra help of the board, if any.</summary>
        public virtual OzGPC GetBoardHelp() { return null; }
    }

    /// <summary>Help of an Arduino Mega board.</summary>
    public partial class OzGPC_DeviceSerial_HelpOf_ArduinoMega : OzGPC_DeviceSerial_HelpOfBoard
    {
        /// <summary>Creates it.</summary>
        public OzGPC_DeviceSerial_HelpOf_ArduinoMega() : base(OzBoardType.ArduinoMega) { }
    }

    /// <summary>Help of an Arduino Nano board.</summary>
    public partial class OzGPC_DeviceSerial_HelpOf_ArduinoNano : OzGPC_DeviceSerial_HelpOfBoard
    {
        /// <summary>Creates it.</summary>
        public OzGPC_DeviceSerial_HelpOf_ArduinoNano() : base(OzBoardType.ArduinoNano) { }
    }

    /// <summary>Help of an Arduino Uno board.</summary>
    public partial class OzGPC_DeviceSerial_HelpOf_ArduinoUno : OzGPC_DeviceSerial_HelpOfBoard
    {
        /// <summary>Creates it.</summary>
        public OzGPC_DeviceSerial_HelpOf_ArduinoUno() : base(OzBoardType.ArduinoUno) { }
    }

    /// <summary>Help of a matrix module.</summary>
    public partial class OzGPC_DeviceSerial_HelpOf_OzekiMatrix : OzGPC_DeviceSerial_HelpOfBoard
    {
        /// <summary>Creates it.</summary>
        public OzGPC_DeviceSerial_HelpOf_OzekiMatrix() : base(OzBoardType.OzekiMatrix) { }
    }

    /// <summary>Help of a Raspberry Pi 3.</summary>
    public partial class OzGPC_DeviceSerial_HelpOf_RaspberryPI3 : OzGPC_DeviceSerial_HelpOfBoard
    {
        /// <summary>Creates it.</summary>
        public OzGPC_DeviceSerial_HelpOf_RaspberryPI3() : base(OzBoardType.RaspberryPI3) { }
    }

    /// <summary>Help of a Raspberry Pi with a HAT.</summary>
    public partial class OzGPC_DeviceSerial_HelpOf_RaspberryPIHat : OzGPC_DeviceSerial_HelpOfBoard
    {
        /// <summary>Creates it.</summary>
        public OzGPC_DeviceSerial_HelpOf_RaspberryPIHat() : base(OzBoardType.RaspberryPIHat) { }
    }

    /// <summary>Help of a laser cutter board.</summary>
    public partial class OzGPC_DeviceSerial_HelpOf_LaserCutter : OzGPC_DeviceSerial_HelpOfBoard
    {
        /// <summary>Creates it.</summary>
        public OzGPC_DeviceSerial_HelpOf_LaserCutter() : base(OzBoardType.LaserCutter) { }
    }

    /// <summary>
    /// One documented protocol command of a device (from its OzA_Command*/OzA_Example attributes).
    /// </summary>
    public partial class OzDeviceCommandDoc
    {
        /// <summary>The command's title.</summary>
        public string Name { get; set; }

        /// <summary>The description lines.</summary>
        public List<string> Info { get; set; } = new List<string>();

        /// <summary>The example lines.</summary>
        public List<string> Examples { get; set; } = new List<string>();

        /// <summary>The parameter rows.</summary>
        public List<OzA_DeviceParameter> Parameters { get; set; } = new List<OzA_DeviceParameter>();
    }

    /// <summary>
    /// The help page of a serial device: set <see cref="Device"/>, then call <see cref="Init"/>.
    /// </summary>
    public partial class OzGPC_DeviceSerial_Help : OzGPC
    {
        /// <summary>The device the page is about.</summary>
        public OzC_DeviceSerial Device { get; set; }

        /// <summary>The boards (after Init).</summary>
        public List<OzGPC_DeviceSerial_HelpOfBoard> Boards { get; private set; } = new List<OzGPC_DeviceSerial_HelpOfBoard>();

        /// <summary>Example messages to the device and their meaning (after Init).</summary>
        public Dictionary<string, string> MessagesToDevice { get; private set; } = new Dictionary<string, string>();

        /// <summary>Example messages from the device and their meaning (after Init).</summary>
        public Dictionary<string, string> MessagesFromDevice { get; private set; } = new Dictionary<string, string>();

        /// <summary>The documented protocol commands of the device's type (after Init).</summary>
        public List<OzDeviceCommandDoc> Commands { get; private set; } = new List<OzDeviceCommandDoc>();

        /// <summary>The boards of the device.</summary>
        protected virtual List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
        {
            return new List<OzGPC_DeviceSerial_HelpOfBoard>();
        }

        /// <summary>Example messages to the device.</summary>
        protected virtual Dictionary<string, string> exampleMessagesToDevice()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>Example messages from the device.</summary>
        protected virtual Dictionary<string, string> exampleMessagesFromDevice()
        {
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Collects the boards, example messages and the commands documented on the device's methods.
        /// </summary>
        public void Init()
        {
            Boards = getBoards() ?? new List<OzGPC_DeviceSerial_HelpOfBoard>();
            MessagesToDevice = exampleMessagesToDevice() ?? new Dictionary<string, string>();
            MessagesFromDevice = exampleMessagesFromDevice() ?? new Dictionary<string, string>();
            Commands = new List<OzDeviceCommandDoc>();
            if (Device == null)
            {
                return;
            }
            foreach (var m in Device.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                var attrs = m.GetCustomAttributes<OzA_DeviceDoc>(false).ToList();
                if (attrs.Count == 0)
                {
                    continue;
                }
                var doc = new OzDeviceCommandDoc();
                doc.Name = attrs.OfType<OzA_CommandName>().Select(a => a.Value)
                    .Concat(attrs.OfType<OzA_CommandName_Welcome>().Select(a => a.Value)).FirstOrDefault() ?? m.Name;
                doc.Info.AddRange(attrs.OfType<OzA_CommandInfo>().Select(a => a.Value));
                doc.Info.AddRange(attrs.OfType<OzA_CommandInfo_Welcome>().Select(a => a.Value));
                doc.Examples.AddRange(attrs.OfType<OzA_Example>().Select(a => a.Value));
                doc.Parameters.AddRange(attrs.OfType<OzA_DeviceParameter>());
                Commands.Add(doc);
            }
        }
    }
}
