using Ozeki;
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Timers;

namespace Ozeki
{
    /// <summary>
    /// Heater emulator. It answers setheaterinfo, getvalue and settemp, drifts the temperature every
    /// 500 ms, and pushes heaterinfo on the update timer when enabled.
    /// </summary>
    [DataContract(Name = "OzTemperatureControllerEmulator", Namespace = "Ozeki")]
    public class OzTemperatureControllerEmulator : DeviceEmulator
    {
        private System.Timers.Timer _updateTimer;
        private int _trans;
        private bool _isTimerStarted;

        private bool _isHeating;
        private bool _isPrinting;
        private System.Random _rnd;

        private double _temp;
        private double _desireTemp;

        /// <summary>
        /// Period for infomation about heater: false no info, true info.
        /// </summary>
        private bool _infoEnabled = false;
        /// <summary>
        /// Interval for infomation about heater.
        /// </summary>
        private uint _interval;

        /// <summary>
        /// Default constructor for OzTemperatureControllerEmulator.
        /// </summary>
        public OzTemperatureControllerEmulator() : this(null)
        {
        }

        /// <summary>
        /// Constructor for OzTemperatureControllerEmulator
        /// </summary>
        /// <param name="name">Name of the emulator.</param>
        /// <param name="temp">Temperature.</param>
        /// <param name="desireTemp">Desire temperature for heating.</param>
        public OzTemperatureControllerEmulator(string name, double temp = 0.0, double desireTemp = 0.0)
        {
            // This constructor creates the timers and the random source; the parameterless one
            // runs it too.
            this.Name = name;
            this._temp = temp;
            this._trans = 0;
            this._desireTemp = desireTemp;
            // The update timer defaults to 60 s and is first started on connection, not here.
            this._updateTimer = new System.Timers.Timer(60000);
            this._updateTimer.Elapsed += OnTimedEvent;

            // The drift timer starts immediately, independent of any connection, and no field
            // holds it.
            var withinTempTimer = new System.Timers.Timer(500);
            withinTempTimer.Elapsed += _tempTimer_Elapsed;
            withinTempTimer.Start();
            this._rnd = new System.Random();
        }

        /// <summary>
        /// OnPDUReceived used to PDU protocol message respond.
        /// </summary>
        /// <param name="pdu">Message called protocol data unit sent or received by this device.</param>
        public override void OnPDUReceived(OzPDULineProtocol pdu)
        {
            OzPDULineProtocol resp = null;

            string heater;

            switch (pdu.Command)
            {
                case "setheaterinfo":
                    // we compose the message
                    resp = OzPDULineProtocol.CreatePDU("setheaterinfo_resp");
                    // Cast string to bool period enable.
                    this._infoEnabled = pdu.TryParseBool("state", true);
                    // Period time
                    this._interval = uint.Parse(pdu.Parameters["interval"]);
                    // Set new timer interval; zero (no period, e.g. when push info is turned off)
                    // keeps the current one, as the timer rejects it.
                    if (this._interval > 0)
                        this._updateTimer.Interval = this._interval;
                    // Stop then Start restarts the countdown, so the new interval is measured from
                    // now.
                    this._updateTimer.Stop();
                    this._updateTimer.Start();
                    // Add answer 'state'.
                    resp.Parameters.Add("state", this._infoEnabled ? "1" : "0");
                    resp.Parameters.Add("interval", this._interval.ToString());
                    break;
                case "getvalue":
                    // we compose the message
                    resp = OzPDULineProtocol.CreatePDU("getvalue_resp");
                    // Add answer 'heater' (1 or 2) when the request names one
                    if (pdu.Parameters.TryGetValue("heater", out heater))
                        resp.Parameters.Add("heater", heater);
                    // Set temp
                    RandTemp();

                    // Add answer 'temperature'.
                    resp.Parameters.Add("temp", Convert.ToString(this._temp, CultureInfo.InvariantCulture));
                    break;
                case "settemp":
                    resp = OzPDULineProtocol.CreatePDU("settemp_resp");
                    resp.Parameters.Add("temp", pdu.Parameters["temp"]);
                    // If the text is not an invariant-culture number, the target stays unchanged,
                    // but the reply still echoes the raw text.
                    if (OzCommonStrings.TryToDoubleInvariant(pdu.Parameters["temp"], out var number))
                        this._desireTemp = number;

                    // A target within 5 degrees either side counts as reached, so heating is off;
                    // otherwise heating is on. For example, with temp 20, a target of 23 means no
                    // heating and 30 means heating.
                    if (this._temp - 5 < this._desireTemp && this._desireTemp < this._temp + 5)
                    {
                        this._isHeating = false;
                        this._isPrinting = true;
                    }
                    else
                    {
                        this._isHeating = true;
                        this._isPrinting = true;
                    }

                    // Switches to 2 s reports while approaching the target. OnTimedEvent restores
                    // 60 s once within 5 degrees.
                    this._updateTimer.Stop();
                    this._updateTimer.Interval = 2000;
                    this._updateTimer.Start();

                    if (pdu.Parameters.ContainsKey("wait") && pdu.Parameters["wait"] == "1")
                    {
                        // The drift timer moves _temp on another thread, so it is read afresh
                        // each time and the wait sleeps rather than spins.
                        while (Volatile.Read(ref this._temp) >= this._desireTemp)
                        {
                            Thread.Sleep(50);
                        }
                    }
                    break;
            }

            if (resp != null)
            {
                // Echoes t and id from the request so the host can match the reply.
                if (pdu.Parameters.ContainsKey("t"))
                    resp.Parameters.Add("t", pdu.Parameters["t"]);
                if (pdu.Parameters.ContainsKey("id"))
                    resp.Parameters.Add("id", pdu.Parameters["id"]);
                SendPDU(resp);
            }
        }

        protected override void VirtualSerialPort_OnConnected(object sender, OzConnEventArgs e)
        {
            base.VirtualSerialPort_OnConnected(sender, e);
            // Only the first connection starts the update timer; reconnects leave it running as
            // is.
            if (this._isTimerStarted == false)
            {
                this._isTimerStarted = true;
                this._updateTimer.Start();
            }
        }

        /// <summary>
        /// Moves one step toward the target. NextDouble is in [0,1), so each step is in [2.5, 7.5);
        /// for example, 0.2 gives 3.5. Equal values take the rising branch, so the temperature
        /// keeps oscillating around the target.
        /// </summary>
        private void RandTemp()
        {
            if (this._temp <= this._desireTemp)
            {
                this._temp += (this._rnd.NextDouble() + 0.5) * 5;
            }
            else if (this._temp >= this._desireTemp)
            {
                this._temp -= (this._rnd.NextDouble() + 0.5) * 5;
            }
        }

        private void _tempTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            RandTemp();
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Once within 5 degrees of the target, reports fall back to every 60 s.
            if (this._temp - 5 < this._desireTemp && this._desireTemp < this._temp + 5)
            {
                this._updateTimer.Stop();
                this._updateTimer.Interval = 60000;
                this._updateTimer.Start();
            }

            if (this._infoEnabled == true)
            {
                // Infotmation message to host
                var pdu = OzPDULineProtocol.CreatePDU("heaterinfo");
                // Rounded to 2 decimals in invariant culture, so the decimal separator is always
                // '.'.
                pdu.Parameters.Add("temp", Convert.ToString(Math.Round(this._temp, 2), CultureInfo.InvariantCulture));
                pdu.Parameters.Add("t", Convert.ToString(_trans));

                // state reports the heating flag, not whether push info is enabled.
                if (this._isHeating)
                    pdu.Parameters.Add("state", "1");
                else
                    pdu.Parameters.Add("state", "0");
                pdu.Parameters.Add("id", ID);
                SendPDU(pdu);
                // Transaction id is an `byte` height bit integer Starting from 0 to 255.
                if (++_trans == 255)
                    _trans = 0;
            }
        }
    }
}
