using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki {
    /// <summary>
    /// This class defines all the arduino electronic(s) that will be shown in the Arduino Configuration. This along
    /// with the <see cref="OzServoController_Help_RaspberryPIHat"/> defines all the help Ozeki displays in the help section.
    /// Each board defines its wiring, code and library files.
    /// </summary>
    public class OzServoController_Help : OzGPC_DeviceSerial_Help {

        /// <summary>
        /// A new list is built on every call, so a caller that changes the returned list does not
        /// affect later calls.
        /// </summary>
        protected override List<OzGPC_DeviceSerial_HelpOfBoard> getBoards() {

            return new List<OzGPC_DeviceSerial_HelpOfBoard>() {

                new OzServoController_Help_ArduinoMega2560(),
                new OzServoController_Help_ArduinoNano(),
                new OzServoController_Help_ArduinoUno(),
                new OzServoController_Help_OzekiMatrix(),
                new OzServoController_Help_RaspberryPIHat()
            };


        }

        /// <summary>
        /// This method defines example messages you can send to the device
        /// </summary>
        protected override Dictionary<string, string> exampleMessagesToDevice() {
            // Each key is the literal text sent to the device and each value is its help
            // description. The collection initializer calls Add, so a repeated key throws
            // ArgumentException when this method runs.
            Dictionary<string, string> devlist = new Dictionary<string, string>() {
                {"10","Turns all connected servo motors to 10°"},
                {"45","Turns the servos to a 45 degrees angle. Valid values depend on the servo-s capability.\r\n" +
                      "                        For example the MG996R servo can be moved between -60 and +60 degrees."},
                {"-60", "Turns the servos to a -60 degrees angle. Valid values depend on the servo-s capability.\r\n" +
                        "                        For example the MG996R servo can be moved between -60 and +60 degrees."}
            };
            return devlist;
        }
    }

    /// <summary>
    /// This class describes the electronic that we are going to use with the OzServoController_Help
    /// </summary>
    class OzServoController_Help_RaspberryPIHat : OzGPC_DeviceSerial_HelpOf_RaspberryPIHat {

        /// <summary>
        /// The file names are returned in a new array on every call. The Ino, Wiring, Libs and
        /// Parts lists for this board are resolved by name and are not checked here.
        /// </summary>
        public override string[] Ino() {
            return new string[] { "RaspberryPIServo.ino" };
        }

        public override string[] Wiring() {
            return new string[] { "RPI_Servo_Heat.png" };
        }


        public override string[] Libs() {
            return new string[] { "OzIDManager.h", "OzServoController.h" };
        }

        public override string[] Parts() {
            return new string[] { "Ozeki Bob-E Mini Controller Shield", "Servo Motor(s)" };
        }
    }

    /// <summary>
    /// Container class for defining all servo moter properties
    /// </summary>
    public class OzekiServoMotor {
        /// <summary>
        /// Name of the motor.
        /// </summary>
        public string Name {
            get;
            private set;
        }
        /// <summary>
        /// Minimum angle of the motor.
        /// </summary>
        public OzRotation MinAngle {
            get;
            private set;
        }
        /// <summary>
        /// Maximum angle of the motor.
        /// </summary>
        public OzRotation MaxAngle {
            get;
            private set;
        }
        /// <summary>
        /// Store the current angle the motor is moved to.
        /// </summary>
        public OzRotation CurrentAngle {
            // Only this property has a public setter, so the angle can change after construction.
            // The value is stored as given and is not compared with MinAngle or MaxAngle.
            get;
            set;
        }
        /// <summary>
        /// Class initializer, that takes list of parameters.
        /// </summary>
        public OzekiServoMotor(string name, OzRotation minAngle, OzRotation maxAngle) {
            Name = name;
            MinAngle = minAngle;
            MaxAngle = maxAngle;
        }
        /// <summary>
        /// Class initializer, this version takes intital rotation value in addition to class values.
        /// </summary>
        public OzekiServoMotor(string name, OzRotation minAngle, OzRotation maxAngle, OzRotation currentAngle) : this(name, minAngle, maxAngle) {
            // The chained constructor runs first, so Name, MinAngle and MaxAngle are already set
            // when the current angle is stored.
            CurrentAngle = currentAngle;
        }
    }
}
