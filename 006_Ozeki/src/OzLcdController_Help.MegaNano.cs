namespace Ozeki 
{
    /// <summary>
    /// Help for the Arduino Mega 2560. The sketches and wiring images are listed in the same 4-pin,
    /// 8-pin order.
    /// </summary>
    public class OzLcdController_Help_ArduinoMega2560 : OzGPC_DeviceSerial_HelpOf_ArduinoMega
    {
        /// <summary>
        /// Implements method Ino.
        /// </summary>
        public override string[] Ino()
        {
            return new[]{
			"OzLcdDisplayControllerTest_4pin.ino"
			,"OzLcdDisplayControllerTest_8pin.ino"
			};
        }
        /// <summary>
        /// Implements method Wiring.
        /// </summary>
        public override string[] Wiring()
        {
            return new[]{
			"LCD_Mega_4pin.png"
			,"LCD_Mega_8pin.png"
			};
        }
        /// <summary>
        /// Implements method Libs.
        /// </summary>
        public override string[] Libs()
        {
            // These are the headers the listed sketches need.
            return new[]{
			"OzIDManager.h"
			,"OzLcdDisplayController.h"
			,"LiquidCrystal.h"
			};
        }
        /// <summary>
        /// Implements method Parts.
        /// </summary>
        public override string[] Parts()
        {
            return new string[]{
			"Arduino Mega 2560"
			,"LCD Display"
			,"Resistors: 1kΩ, 7.2kΩ"
			};
        }

       
    }
	
	/// <summary>
	/// Help for the Arduino Nano. It has the same sketches, libraries and resistors as the Mega;
	/// only the wiring images and board name differ.
	/// </summary>
	public class OzLcdController_Help_ArduinoNano : OzGPC_DeviceSerial_HelpOf_ArduinoNano
    {
        /// <summary>
        /// Implements method Ino.
        /// </summary>
        public override string[] Ino()
        {
            return new[]{
			"OzLcdDisplayControllerTest_4pin.ino"
			,"OzLcdDisplayControllerTest_8pin.ino"
			};
        }
        /// <summary>
        /// Implements method Wiring.
        /// </summary>
        public override string[] Wiring()
        {
            return new[]{
			"LCD_Nano_4pin.png"
			,"LCD_Nano_8pin.png"
			};
        }
        /// <summary>
        /// Implements method Libs.
        /// </summary>
        public override string[] Libs()
        {
            return new[]{
			"OzIDManager.h"
			,"OzLcdDisplayController.h"
			,"LiquidCrystal.h"
			};
        }
        /// <summary>
        /// Implements method Parts.
        /// </summary>
        public override string[] Parts()
        {
            return new string[]{
			"Arduino Nano"
			,"LCD Display"
			,"Resistors: 1kΩ, 7.2kΩ"
			};
        }
	}
}
