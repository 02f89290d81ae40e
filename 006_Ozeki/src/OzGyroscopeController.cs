using System;
namespace Ozeki
{
    /// <summary>
    /// <para>Ozeki Gyroscope Controller</para> Communication protocol for Gyroscope Controller device.
    /// </summary>
    public class OzGyroscopeController : OzC_DeviceSerial
    {
        #region Events

        #region OnInfo

        /// <summary>
        /// Invoked when Gyro controller has return of a Info.
        /// </summary>
        public event EventHandler<OzGyroscopeEventArgs> OnGyroscopeInfo;

        #endregion

        #region CallOnInfo

        /// <summary>
        /// Raise receives a callback. Any exception it reports is logged with its message only.
        /// </summary>
        private void CallOnGyroscopeInfo(OzGyroscopeEventArgs args)
        {
            OnGyroscopeInfo.Raise(this, args, (exception) =>
            {
                OzLogger.Log(OzHW.LogSource, LogLevel.INFO, "Error occured during OnGyroscopeInfo event. , Message: " + exception.Message);
            });
        }

        #endregion

        #endregion

        #region Init

        /// <summary>
        /// The panel subscribes to OnGyroscopeInfo in its constructor.
        /// </summary>
        protected override OzGPC_Device InitGUI()
        {
            return new OzGPC_OzGyroscopeController(this);
        }

        #endregion

        #region DoDataReceived

        /// <summary>
        /// Parse the datas sent by the controller.
        /// </summary>
        /// <remarks>Each time a new info is available we call the OnGyroscopeInfo event.</remarks>
        /// <param name="d">The Data received from the controller.</param>
        /// <returns>If at the time the data was invalid returns false, else true.</returns>
        protected override bool DoDataReceived(OzPDULineProtocol d)
        {
            try
            {
                if (d.Command == "gyrodata")
                {
                    // A missing key leaves its value at 0. The event is therefore raised for every
                    // gyrodata line, even one with no readings.
                    double roll = 0, pitch = 0, yaw = 0, rotationRate = 0;
                    if (d.Parameters.ContainsKey("roll"))
                    {
                        OzCommonStrings.TryToDoubleInvariant(d.Parameters["roll"], out roll);
                    }

                    if (d.Parameters.ContainsKey("pitch"))
                    {
                        OzCommonStrings.TryToDoubleInvariant(d.Parameters["pitch"], out pitch);
                    }

                    if (d.Parameters.ContainsKey("yaw"))
                    {
                        OzCommonStrings.TryToDoubleInvariant(d.Parameters["yaw"], out yaw);
                    }

                    if (d.Parameters.ContainsKey("rotationRate"))
                    {
                        OzCommonStrings.TryToDoubleInvariant(d.Parameters["rotationRate"], out rotationRate);
                    }

                    // rotationRate is parsed and passed on, but the panel only displays roll,
                    // pitch and yaw.
                    CallOnGyroscopeInfo(new OzGyroscopeEventArgs(roll, pitch, yaw, rotationRate));

                    return true;
                }
                else
                {
                    OzLogger.Log(OzHW.LogSource, LogLevel.INFO, "Controller has sent an invalid command. Command: " + d.Command);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                OzLogger.Log(OzHW.LogSource, LogLevel.INFO, "Error occurred during data switching. Command: " + d.Command + ". " + ex.Message);
                return false;
            }
        }

        #endregion


        /// <summary>
        /// Returns a new panel on every call, the same type as InitGUI returns.
        /// </summary>
        public override OzGPC GetTestGPC()
        {
            return new OzGPC_OzGyroscopeController(this);
        }
    }
}
