/*
 * Builds the panel, help page and settings form of every serial device driver in the assembly that
 * holds Loader_Sensors, with each driver created from a bare board's welcome line. Each part must
 * build and refer back to its device. Other tests use emulated boards to fill panels with what the
 * board reports, and read settings forms field by field for their controls, ranges and defaults.
 */
using System.Reflection;
using Xunit;

namespace Ozeki.Tests.Devices
{
    /// <summary>
    /// The web-GUI pieces of every driver, for a driver connected by its board's welcome: its panel
    /// (test and input parts), its help page (boards, sketches, libraries, wiring, parts and the
    /// documented protocol) and its settings form.
    /// </summary>
    public class PanelHelpFormTests
    {
        private static readonly Assembly Part = typeof(Loader_Sensors).Assembly;

        public static IEnumerable<object[]> DriverTypes()
        {
            // Every non-abstract OzC_DeviceSerial type found by reflection becomes one theory row,
            // ordered by name so the rows keep a stable order.
            return Part.GetTypes().Where(t => typeof(OzC_DeviceSerial).IsAssignableFrom(t) && !t.IsAbstract)
                .OrderBy(t => t.Name).Select(t => new object[] { t.Name });
        }

        [Theory]
        [MemberData(nameof(DriverTypes))]
        public void EveryDriver_PanelHelpPageAndSettingsFormBuild(string type)
        {
            var device = Boards.Bare<OzC_DeviceSerial>("c=welcome&id=Pnl001&type=" + type + "&pos=1&name=My" + type + "&t=0", out var board);
            Assert.Equal(type, device.GetType().Name);

            // A driver may have no panel, so the panel checks run only when one is returned.
            // Disposing the panel is expected to mark it disposed.
            var panel = device.HostInitGUI();
            if (panel != null)
            {
                Assert.Same(device, panel.ControlledDevice);
                Assert.NotNull(panel.GetTestGPC());
                panel.GetInputGPC();
                panel.Dispose();
                Assert.True(panel.IsDisposed);
            }
            (device.GetTestGPC() as OzGPC)?.Dispose();

            if (device.GetHelpGPC() is OzGPC_DeviceSerial_Help help)
            {
                Assert.Same(device, help.Device);
                Assert.NotEmpty(help.Boards);
                Assert.All(help.Boards, b => Assert.All(new[] { b.Ino(), b.Wiring(), b.Libs(), b.Parts() }, Assert.NotNull));
                Assert.NotEmpty(help.Commands);
                // Only examples starting with c= are protocol lines, and each must decode with
                // OzPDULineProtocol. The failing example becomes the assertion message.
                Assert.All(help.Commands.SelectMany(c => c.Examples).Where(e => e.StartsWith("c=")),
                    e => Assert.True(new OzPDULineProtocol().Decode(e), e));
            }

            var fields = OzSettingsForm.Read(device).Concat(OzSettingsForm.Read(device.Config)).ToList();
            // Fields are read from both the device and its Config, plus one level of nested
            // fields. Any field whose form names a control type must have built that control.
            Assert.All(fields.Concat(fields.SelectMany(f => f.Fields)).Where(f => f.Form.Type != null), f => Assert.NotNull(f.Control));
        }

        [Fact]
        public void PanelsOfConnectedBoards_ListTheirKnownMotorsDevicesAndDisplay()
        {
            var servo = Boards.Emulated<OzServoController>(new OzServoControllerEmulator(), out var servoBoard);
            // Panels list only what the board has already announced, so each check waits for the
            // emulator's report before building the panel.
            servoBoard.Wait(() => servo.Motors.Count == 6, "six motors");
            var servoPanel = servo.HostInitGUI();
            servoPanel.GetTestGPC();
            Assert.Equal(6, Boards.Control<OzGPC_List>(servoPanel, "_motorTable").Items.Count);

            var idm = new OzIDManagerEmulator();
            var manager = Boards.Emulated<OzIDManager>(idm, out var idBoard);
            // Connecting a buzzer emulator to the ID manager emulator makes the manager list one
            // managed device, which becomes the grid's single row.
            idm.ConnectToIDManager(new OzBuzzerControllerEmulator());
            idBoard.Wait(() => manager.Devices.Count == 1, "the buzzer");
            var idPanel = manager.HostInitGUI();
            idPanel.GetTestGPC();
            Assert.Single(Boards.Control<OzGPC_Grid<OzManagedDevice>>(idPanel, "_grid").ItemManager.Select().Query());

            var lcd = Boards.Emulated<OzLcdController>(new OzLcdControllerEmulator(), out _);
            var lcdTest = (OzGPC_List)lcd.HostInitGUI().GetTestGPC();
            // The LCD test view's second item is a table with one record per display row.
            Assert.Equal(lcd.RowCount, Assert.IsType<OzGPC_Table>(lcdTest.Items[1]).Records.Count);
        }

        [Fact]
        public void EepromPanel_FirstListingFillsOneRowPerBlockBelowTheHeader()
        {
            var eeprom = Boards.Emulated<OzEEPROMController>(new OzEEPROMControllerEmulator(), out var board);
            var panel = eeprom.HostInitGUI();
            panel.GetTestGPC();
            var table = Boards.Control<OzGPC_Table>(panel, "_table");
            var blocks = 0;
            // The block event is counted with Interlocked and read with Volatile because it can be
            // raised off the test thread as board lines arrive.
            eeprom.OnListBlock += (s, e) => Interlocked.Increment(ref blocks);

            eeprom.ListBlocks();
            board.Wait(() => Volatile.Read(ref blocks) == 4, "four blocks");

            // The first record is the header row, followed by one start address for each of the
            // four blocks.
            Assert.Equal(new[] { "Start address", "0", "240", "880", "1240" },
                table.Records.Select(r => (r.Data[0].Element as OzGPC_Label)?.Text));
        }

        [Fact]
        public void EveryBoardHelpBuildsOnItsOwn()
        {
            foreach (var t in Part.GetTypes().Where(t => !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null
                && typeof(OzGPC_DeviceSerial_HelpOfBoard).IsAssignableFrom(t)))
            {
                var b = (OzGPC_DeviceSerial_HelpOfBoard)Activator.CreateInstance(t);
                Assert.All(new[] { b.Ino(), b.Wiring(), b.Libs(), b.Parts() }, Assert.NotNull);
                b.GetBoardHelp();
            }
            var eeprom = new OzEEPROMController_Help();
            eeprom.Init();
            // The EEPROM help gets its boards only from Init, and among them must be an extension
            // module board that builds its own help.
            Assert.Contains(eeprom.Boards, b => b.BoardType == OzBoardType.OzExtensionModule && b.GetBoardHelp() != null);
        }

        [Fact]
        public void SettingsForms_ReadTheirFieldsControlsAndDefaults()
        {
            var analog = Boards.Bare<OzAnalogSensor>("c=welcome&id=Frm001&type=OzAnalogSensor&pos=1&t=0", out _);
            var config = OzSettingsForm.Read(analog).Single(f => f.Form.DescriptionText == "Config");
            var immediately = config.Fields.Single();
            Assert.Equal(("Advanced", "Asynchronous reporting", true), (immediately.Form.TabPage, immediately.Form.GroupBox, immediately.Value));
            Assert.IsType<OzGPC_CheckBox>(immediately.Control);

            var button = Boards.Bare<OzButtonController>("c=welcome&id=Frm002&type=OzButtonController&pos=1&t=0", out _);
            var buttonForm = OzSettingsForm.Read(button.Config).ToDictionary(f => f.Property.Name);
            // Read returns current values, so these are the config's defaults: ActiveLow is true,
            // and the window is 2, allowed anywhere from 0 to int.MaxValue.
            Assert.Equal(true, buttonForm["ActiveLow"].Value);
            Assert.Equal(2, buttonForm["WindowSizeInSeconds"].Value);
            Assert.Equal(new object[] { 0, int.MaxValue }, buttonForm["WindowSizeInSeconds"].Form.InitParameters);

            var rgb = Boards.Bare<OzRgbSensor>("c=welcome&id=Frm003&type=OzRgbSensor&pos=1&t=0", out _);
            var pickers = OzSettingsForm.Read(rgb.Config).Select(f => f.Control).OfType<OzGPC_NumberPickerInt>().ToList();
            Assert.Equal(9, pickers.Count);
            Assert.All(pickers, p => Assert.Equal((0, 255), (p.Minimum, p.Maximum)));
            var calibrate = OzSettingsForm.Read(rgb).Single().Control;
            Assert.Equal("Please calibrate your sensor", Boards.Control<OzGPC_Label>(calibrate, "_calibratedLabel").Text);
        }
    }
}
