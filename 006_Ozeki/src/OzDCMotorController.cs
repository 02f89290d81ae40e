/*
 * Two option enums for a DC motor: the drive mode (PWM or NORMAL) and which motor a command
 * targets (A, B, or both).
 */
using System.IO.Ports;

using System.Xml.Schema;

namespace Ozeki
{
    public enum DCMotorMode
    {
        [OzA_NiceTypeName("PWM")]
        PWM,
        [OzA_NiceTypeName("NORMAL")]
        NORMAL,
    }

    public enum DCMotorUnit
    {
        [OzA_NiceTypeName("MOTOR_A")]
        MOTOR_A,
        [OzA_NiceTypeName("MOTOR_B")]
        MOTOR_B,
        [OzA_NiceTypeName("BOTH")]
        BOTH,
    }

}
