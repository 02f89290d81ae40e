using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// On, Off or Default policy as a value for <see cref="IStepperMotorMultiController.Step(Dictionary{Axs.Name, int}, double, MotorEnabledOption)"/> and <see cref="IStepperMotorMultiController.StepToInfinity(Dictionary{Axs.Name, XLimit.Name}, double, double, MotorEnabledOption)"/>.
    /// </summary>
    public enum MotorEnabledOption
    {
        /// <summary>
        /// Supply current is on
        /// </summary>
        Enabled = 1,
        /// <summary>
        /// Supply current is off
        /// </summary>
        Disabled = 0,
        /// <summary>
        /// Controller specific policy, see specific <see cref="IStepperMotorMultiController"/> implementation for more details.
        /// </summary>
        DefaultPolicy = 2
    }

    /// <summary>
    /// Interface for the first generation Ozeki Stepper Motor Controller. This states that a controller can handle multiple Step and StepToInfinity commands concurrently.
    /// </summary>
    public interface IStepperMotorMultiController
    {
        /// <summary>
        /// Fired when the individual step commands are completed.
        /// </summary>
        event EventHandler<StepMRespEventArgs> OnStepsCompleted;
        /// <summary>
        /// Enable the provided motors
        /// </summary>
        /// <param name="axes">list of axes, which should be enabled</param>
        void EnableMotors(List<Axs.Name> axes);
        /// <summary>
        /// Disable the provided motors
        /// </summary>
        /// <param name="axes">list of axes, which should be disabled</param>
        void DisableMotors(List<Axs.Name> axes);
        /// <summary>
        /// Initiate non blocking multi axis step
        /// </summary>
        /// <param name="steps">dictionary of number of step for each axes</param>
        /// <param name="speed">Speed to do the steps on, if it's negative than it's default</param>
        /// <param name="enableAfterSteps">MotorEnabledOption, defalut policy enables motors if a time limit has been specified in the StepToInfinity call.</param>
        void Step(Dictionary<Axs.Name, int> steps, double speed = -1, MotorEnabledOption enableAfterSteps = MotorEnabledOption.DefaultPolicy);
        /// <summary>
        /// Initiate non blocking multi axis step select edge, for forever or until the provided time, or until the configured time limit if the provided time is smaller than 0.
        /// </summary>
        /// <param name="steps">dictionary of edge for every axes</param>
        /// <param name="speed">Speed to do the steps on, if it's negative than it's default</param>
        /// <param name="time">Maximum time, under how much the motors should stop, 0 or negative means forever, it maximizes at the configured time limit.</param>
        /// <param name="enableAfterSteps">MotorEnabledOption, defalut policy enables motors if a time limit has been specified in the StepToInfinity call.</param>
        void StepToInfinity(Dictionary<Axs.Name, XLimit.Name> steps, double speed = -1, double time = 0, MotorEnabledOption enableAfterSteps = MotorEnabledOption.DefaultPolicy);
        /// <summary>
        /// Initiates an urgent stop...
        /// Stops all motors..
        /// </summary>
        void StopUrgent();
        /// <summary>
        /// Motors data object list, containing all data that defines the motors.
        /// </summary>
        [DataMember]
        List<Motor> Motors { get; set; }
        /// <summary>
        /// Returns the external end stop controller, which the user can gather info from.
        /// </summary>
        /// <returns></returns>
        OzEndStopController GetEndStopController();
    }

}
