/*
 * Defines the ultrasonic distance sensor as an analog sensor with a help page. Readings,
 * thresholds and messaging come from the base class; this class adds the type's display
 * attributes, duplicate text constants, a documented override of the threshold reply, and the
 * creation of its help view. The description texts appear both in the attributes and in the
 * constants, so any edit must keep the two in step.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.IO.Ports;


namespace Ozeki
{
    [OzA_NiceTypeName("Ultrasonic")]
    [OzA_Description(@"The ultrasonic distance sensor measures the distance with ultrasonic waves. It measures the time period between emitting a sound
                        and receiving the bounced back sound waves. By knowing the soundspeed (340.29m/s), the ultrasonic controller
                        can calculate the distance in 0.01cm accuracy. You can query the current distance between an object and the sensor.
                        This a perfect tool for building small robots.", Description100 = "Ultrasonic sensors enables you to measure distance between the sensor and an object.")]
    [OzA_Icon("UltraSonicControllerTypeIcon.svg", CircuitSymbol = "UltraSonicControllerCircuitSymbol.svg")]
    [DataContract(Name = "OzUltraSonicSensor", Namespace = "Ozeki")]
    public class OzUltraSonicSensor
        : OzAnalogSensor,
        IOzHelp
    {
        public const string UltraSonic_icon = "UltraSonicControllerTypeIcon.svg";
        public const string UltraSonic_desc = @"The ultrasonic distance sensor measures the distance with ultrasonic waves. It measures the time period between emitting a sound
                        and receiving the bounced back sound waves. By knowing the soundspeed (340.29m/s), the ultrasonic controller
                        can calculate the distance in 0.01cm accuracy. You can query the current distance between an object and the sensor.
                        This a perfect tool for building small robots.";
        public const string UltraSonic_desc100 = "Ultrasonic sensors enables you to measure distance between the sensor and an object.";

        /// <summary>
        /// The override only calls the base; it exists so that the attributes can document the
        /// repchange_resp reply, where a value of 0 turns the change event off.
        /// </summary>
        [OzA_CommandName("Response to repchange command")]
        [OzA_CommandInfo("Responds if the threshold value has been set.")]
        [OzA_CommandInfo("Example")]
        [OzA_Example("c=repchange_resp&value=5&id=knRJ67&t=4")]

        [OzA_DeviceParameter_C("repchange_resp", "Identifies the response.")]
        [OzA_DeviceParameter(Parameter = "value", Type = "Double", Value = "From 0.00 to the range of your ultrasonic sensor.", Functionality = "Sets measurement threshold value compared to the last measured value. If it is set to 0 than the 'change' event is turned off.")]
        [OzA_DeviceParameter_ID]
        [OzA_DeviceParameter_T]

        public override void SetThreshold_Resp(OzPDULineProtocol d)
        {
            base.SetThreshold_Resp(d);
        }

        /// <summary>
        /// the help GPC is requested so produce help GPC for ultrasonic device
        /// </summary>
        /// <returns></returns>


        public override OzGPC GetHelpGPC()
        {
            // Returns the help view holding the five board pages and the read example; Device is
            // assigned before Init runs.
            OzUltraSonic_Help thisGPC = new OzUltraSonic_Help();
            thisGPC.Device = this;
            thisGPC.Init();
            return thisGPC;
        }

    }
}
