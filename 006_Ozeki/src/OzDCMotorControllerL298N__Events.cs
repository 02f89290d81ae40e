/*
 * Declares an empty class for DC motor controller events; it has no members.
 */
namespace Ozeki
{
    public class OzDCMotorControllerL298N__Events
    {
    }
}
