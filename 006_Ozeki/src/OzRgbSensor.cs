/*
 * Drives a colour sensor on a microcontroller over a line protocol, turning its per-colour pulse
 * lengths in microseconds into 0-255 RGB values. Incoming PDUs enter through DoDataReceived and
 * are parsed by GetRGBData. The CallOn handlers then remap them with the calibration in MaxValues
 * and MinValues, raise .NET events and pass the result to CallMessageEvent_OnValueChange for
 * outgoing messages. Configuration flows the other way: ConfigureMicroController converts the
 * 0-255 limits in Config to microseconds and queues repchange, repabove and repbelow commands. The
 * remap is inverted, so the shortest calibrated pulse becomes 255; RGB 'above' limits therefore
 * become pulse 'below' triggers, and the reverse.
 */
using Ozeki;
using OzL = Ozeki.OzLoggerAdvanced;
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;

namespace Ozeki
{
	/// <summary>
	/// 
	/// RGB Sensors are capable to read the brightness of the 3 basic colors:
	/// <strong>Red, Green and Blue</strong>. Most RGB reader device can light the surface with a few white LEDs. On some boards you can turn On or Off the LEDs.
	/// The libraries support TCS3200 and TCS3210 chips, so the only thing that matters is that the board contains one of these chips.
	/// 
	/// </summary>
	[DataContract(Name = "OzRgbSensor", Namespace = "Ozeki")]
	[OzA_NiceTypeName("RGB Sensor")]
	[OzA_Icon("OzRGB_Sensor_TypeIcon.svg")]
	[OzA_Description(RgbDescription, Description100 = RgbDescription100)]
	[OzA_FormHeader(DescriptionLabel = "Read an RGB value from your sensor. It is necessary to calibrate the sensor first.")]
	public class OzRgbSensor : OzDeviceSerialPolling, IOzMH_RGB_Sensor, IOzMH, IOzHelp, IOzMH_AnalogSensor, IOzMH_Help
	{
		/// <summary>
		/// Used as the first argument of the OzA_Description attribute on the class, so it has to
		/// stay a compile-time constant.
		/// </summary>
		public const string RgbDescription = @"RGB Sensors are capable to read the brightness of the 3 basic colors:
        Red, Green and Blue. Most RGB reader device can light the surface with a few white LEDs. On some boards you can turn On or Off the LEDs.
        The libraries support TCS3200 and TCS3210 chips, so the only thing that matters is that the board contains one of these chips.";

		/// <summary>
		/// Passed as Description100 to the same attribute, which is why it is also a const.
		/// </summary>
		public const string RgbDescription100 = @"Measure signals coming from your RGB sensor device. Ozeki 10 converts them into RGB color values.";

		#region [ Data fields ]
		/// <summary>
		/// Maximum values of RGB pulse lengths after calibration.
		/// </summary>
		private OzRgbData _maxValues;
		/// <summary>
		/// Minimum values of RGB pulse lengths after calibration.
		/// </summary>
		private OzRgbData _minValues;

		/// <summary>
		/// Last 0-255 reading seen by CallMessageEvent_OnValueChange; the above, below and
		/// significant-change checks compare each new reading against it. It starts null and is
		/// seeded with the first reading, so the first comparison is a reading against itself.
		/// </summary>
		private OzRgbData previousReading;
		#endregion



		/// <summary>
		/// Returns true when the command name is recognised and handled. Unknown commands are
		/// logged at Info level and return false. Any exception from a handler is caught, logged
		/// with the command name and turned into false, so it never propagates out of this method.
		/// </summary>
		protected override bool DoDataReceived(OzPDULineProtocol d)
		{
			try {
				switch (d.Command) {
					case "getvalue_resp":
						RequestMeasurement_Resp(d);
						return true;
					case "repchange_resp":
						SetThreshold_Resp(d);
						return true;
					case "repabove_resp":
						SetAbove_Resp(d);
						return true;
					case "repbelow_resp":
						SetBelow_Resp(d);
						return true;
					case "change":
						ThresholdChange(d);
						return true;
					case "above":
						AboveChange(d);
						return true;
					case "below":
						BelowChange(d);
						return true;
					default:
						OzLogger.Log(OzHW.LogSource, LogLevel.Info, "RGB sensor has sent an invalid command. Command: " + d.Command);
						return false;
				}
			} catch (Exception exception) {
				OzL.LogException(OzHW.LogSource, exception, "Error occured during data switching. Command: " + d.Command);
				return false;
			}
		}

		/// <summary>
		/// Values stay in microseconds here. Returns null if any of the three keys is missing or
		/// any value fails invariant-culture parsing, e.g. 'r=80&amp;g=x&amp;b=934'. Every caller
		/// then returns without raising events or writing to the detection log.
		/// </summary>
		private OzRGBValueChangedArgs GetRGBData(OzPDULineProtocol d)
		{
			if (d.Parameters.ContainsKey("r") && d.Parameters.ContainsKey("g") && d.Parameters.ContainsKey("b")) {
				string r_text = d.Parameters["r"];
				string g_text = d.Parameters["g"];
				string b_text = d.Parameters["b"];

				double red, green, blue;
				if (OzCommonStrings.TryToDoubleInvariant(r_text, out red) 
					&& OzCommonStrings.TryToDoubleInvariant(g_text, out green) 
					&& OzCommonStrings.TryToDoubleInvariant(b_text, out blue)) {

					return new OzRGBValueChangedArgs(red, green, blue);
				}
			}
			return null;
		}

		#region [ Configuration ]
		/// <summary>
		/// Returns the device itself, so the calibration form control named in the attribute edits
		/// MaxValues and MinValues on this instance directly.
		/// </summary>
		[OzA_Form("Calibration", Label = "", LabelPosition = OzA.LabelPosition.Left, Type = typeof(OzGPC_RgbSensor_Calibrate), TabPage = "General", GroupBox = "Calibration")]
		public OzRgbSensor Calibration
		{
			get { return this; }
		}

		/// <summary>
		/// The maximum RGB values measured by the microcontroller.
		/// </summary>
		[DataMember]
		public OzRgbData MaxValues
		{
			get { return _maxValues; }
			set
			{
				_maxValues = value;
				// Every assignment notifies listeners and pushes the device to the connection
				// manager, even when the same object is assigned again.
				CalibrationChanged();
			}
		}

		/// <summary>
		/// The minimum RGB values measured by the microcontroller.
		/// </summary>
		[DataMember]
		public OzRgbData MinValues
		{
			get { return _minValues; }
			set
			{
				_minValues = value;
				CalibrationChanged();
			}
		}

		/// <summary>
		/// Requires both bounds and a strictly larger maximum in every channel; e.g. Min red 100
		/// with Max red 100 fails. ConfigureMicroController sends nothing until this holds, because
		/// RemapValue divides by Max - Min.
		/// </summary>
		public bool IsCalibrated
		{
			get
			{
				return MaxValues != null && MinValues != null
													&& MaxValues.Red > MinValues.Red
													&& MaxValues.Green > MinValues.Green
													&& MaxValues.Blue > MinValues.Blue;
			}
		}

		/// <summary>
		/// Raises OnCalibrationChanged first, then asks the connection manager to update this item.
		/// </summary>
		private void CalibrationChanged()
		{
			CallOnCalibrationChanged();
			OzConnectionManager.Instance.UpdateItem(this);
		}

		/// <summary>
		/// Transform microsecond RGB data into 0-255 RGB data.
		/// </summary>
		/// <param name="data">Original data in microsecond.</param>
		/// <returns>Transformed data in 0-255 range.</returns>
		public OzRgbData RemapMicrosecondsToRGB(OzRgbData data)
		{
			// Only missing bounds are rejected here, not the per-channel IsCalibrated test.
			if (MaxValues == null || MinValues == null) {
				return null;
			}

			// Inverted mapping: with Min 100 and Max 1100, a red pulse of 100 gives 255, 1100
			// gives 0, and 1500 computes to -102 and is clamped to 0.
			double red = RemapValue(data.Red, MinValues.Red, MaxValues.Red, 0, 255, true);
			double green = RemapValue(data.Green, MinValues.Green, MaxValues.Green, 0, 255, true);
			double blue = RemapValue(data.Blue, MinValues.Blue, MaxValues.Blue, 0, 255, true);

			return new OzRgbData(red, green, blue);
		}

		/// <summary>
		/// Transform 0-255 RGB data into microsecond RGB data. 
		/// </summary>
		/// <param name="data">Original data in 0-255 range.</param>
		/// <returns>Transformed data in microsecond.</returns>
		public OzRgbData RemapRGBToMicroseconds(OzRgbData data)
		{
			if (MaxValues == null || MinValues == null) {
				return null;
			}

			// Inverse direction: RGB 0 lands on MaxValues and 255 on MinValues. With Min 100 and
			// Max 1100, RGB 200 gives 884.31, inverted 315.69, floored 315 microseconds. Results
			// are whole numbers, so the int casts in ConfigureMicroController drop nothing.
			double red = RemapValue(data.Red, 0, 255, MinValues.Red, MaxValues.Red, true) ;
			double green = RemapValue(data.Green, 0, 255, MinValues.Green, MaxValues.Green, true);
			double blue = RemapValue(data.Blue, 0, 255, MinValues.Blue, MaxValues.Blue, true);

			return new OzRgbData(red, green, blue);
		}

		/// <summary>
		/// Linear map from [fromMin, fromMax] to [toMin, toMax]. With invert the result is mirrored
		/// as toMax + toMin - result, then floored and clamped into [toMin, toMax]. Example: value 350,
		/// from 100..1100, to 0..255 gives 250 * 255 / 1000 = 63.75, inverted 191.25, floored 191.
		/// </summary>
		private double RemapValue(double value, double fromMin, double fromMax, double toMin, double toMax, bool invert = false)
		{
			// fromMax must differ from fromMin for a finite result; equal bounds divide by zero.
			double result = toMin + (((value - fromMin) * (toMax - toMin)) / (fromMax - fromMin));
			if (invert) {
				result = toMax + toMin - result;
			}
			result = Math.Floor(result);
			if (result > toMax) return toMax;
			if (result < toMin) return toMin;
			return result;
		}
		#endregion

		#region [ General → welcome ]
		/// <summary>
		/// Behaviour is the base handshake unchanged; this override adds only the protocol
		/// documentation attributes for this device type.
		/// </summary>
		[OzA_CommandName_Welcome("Welcome event from microcontroller")]
		[OzA_CommandInfo_Welcome(@"The welcome message is the first event the device sends
                                                            to notify the computer about it's presence.")]
		[OzA_CommandInfo("Example")]
		[OzA_Example("c=welcome&id=knRJ67&type=OzRgbSensor&pos=1&name=MyRgbSensor&t=1")]
		[OzA_DeviceParameter_Welcome]
		[OzA_DeviceParameter_ID]
		[OzA_DeviceParameter_Type("OzRgbSensor")]
		[OzA_DeviceParameter_Pos]
		[OzA_DeviceParameter_Name("Any string<br/>e.g. MyRgbSensor")]
		[OzA_DeviceParameter_T]
		public override bool OnWelcome(OzPDULineProtocol d)
		{
			return base.OnWelcome(d);
		}
		#endregion

		#region [ Commands → response: getvalue + getvalue_resp ]
		/// <summary>
		/// Sends getvalue through the base. The device's answer arrives later as getvalue_resp and
		/// is handled by RequestMeasurement_Resp; nothing is returned here.
		/// </summary>
		[OzA_CommandName("getvalue command")]
		[OzA_CommandInfo("You can request the RGB pulse length in microsecs. It is measured by the RGB sensor.")]
		[OzA_CommandInfo("Example")]
		[OzA_Example("c=getvalue&id=knRJ67&t=0")]
		[OzA_DeviceParameter_C("getvalue")]
		[OzA_DeviceParameter_ID]
		[OzA_DeviceParameter_T]
		public override void RequestMeasurement()
		{
			base.RequestMeasurement();
		}

		/// <summary>
		/// Passes the parsed args, still in microseconds, to CallOnValueChanged with
		/// reportAsMessage true, so the reading can also go out as a message. Responses that fail
		/// to parse are dropped with no log entry.
		/// </summary>
		[OzA_CommandName("Response to getvalue command")]
		[OzA_CommandInfo(@"Responds the pulse length of each color. Ozeki 10 will remap it from 0 to 255 after calibration.
            Both HIGH and LOW pulse length is equal for each color.")]
		[OzA_CommandInfo("Example")]
		[OzA_Example("c=getvalue_resp&r=80&g=400&b=934&id=knRJ67&t=1")]
		[OzA_DeviceParameter_C("getvalue_resp", "Identifies the response")]
		[OzA_DeviceParameter(Parameter = "r", Type = "Int", Value = "0-65535",
			Functionality = "The pulse length of the red color recognised by the sensor. It is measured in microsecs.")]
		[OzA_DeviceParameter(Parameter = "g", Type = "Int", Value = "0-65535",
			Functionality = "The pulse length of the green color recognised by the sensor. It is measured in microsecs.")]
		[OzA_DeviceParameter(Parameter = "b", Type = "Int", Value = "0-65535",
			Functionality = "The pulse length of the blue color recognised by the sensor. It is measured in microsecs.")]
		[OzA_DeviceParameter_ID]
		[OzA_DeviceParameter_T]
		protected override void RequestMeasurement_Resp(OzPDULineProtocol d)
		{
			OzRGBValueChangedArgs data = GetRGBData(d);
			if (data == null) {
				return;
			}
			CallOnValueChanged(data, true);
			DetectionLogCache.Add(new OzDetectionLog("value: " + data.Data));
		}
		#endregion

		#region [ Commands → response: repchange + repchange_resp ]
		/// <summary>
		/// Thresholds are in microseconds. The PDU is queued with AppendToCommandQ rather than
		/// written at once, then the request is recorded in the detection log.
		/// ConfigureMicroController passes 0,0,0 to switch the trigger off.
		/// </summary>
		[OzA_CommandName("repchange command")]
		[OzA_CommandInfo(@"Sets threshold compared to the last measured r, g or b pulse length value, so a 'change' event 
            is sent every time it passes the threshold in one of the directions. If it is set to 0 it is turned off.")]
		[OzA_CommandInfo("Example")]
		[OzA_Example("c=repchange&r=165&g=134&b=85&id=knRJ67&t=2")]
		[OzA_DeviceParameter_C("repchange")]
		[OzA_DeviceParameter(Parameter = "r", Type = "Int", Value = "0-65535",
			Functionality = "Sets measurement threshold value for red pulse length.")]
		[OzA_DeviceParameter(Parameter = "g", Type = "Int", Value = "0-65535",
			Functionality = "Sets measurement threshold value for green pulse length.")]
		[OzA_DeviceParameter(Parameter = "b", Type = "Int", Value = "0-65535",
			Functionality = "Sets measurement threshold value for blue pulse length.")]
		[OzA_DeviceParameter_ID]
		[OzA_DeviceParameter_T]
		public void SetThreshold(int red, int green, int blue)
		{
			OzPDULineProtocol pdu = new OzPDULineProtocol();
			pdu.Command = "repchange";
			pdu.Parameters.Add("r", red.ToString());
			pdu.Parameters.Add("g", green.ToString());
			pdu.Parameters.Add("b", blue.ToString());

			AppendToCommandQ(pdu);
			DetectionLogCache.Add(new OzDetectionLog("rep change: " + red.ToString() + "," + green.ToString() + "," + blue.ToString()));
		}

		/// <summary>
		/// The three response handlers are empty. DoDataReceived still returns true for them, so
		/// acknowledgements are consumed with no effect and the echoed values are not checked.
		/// </summary>
		[OzA_CommandName("Response to repchange command")]
		[OzA_CommandInfo("Responds if the value of the threshold trigger has been set.")]
		[OzA_CommandInfo("Example")]
		[OzA_Example("c=repchange_resp&r=165&g=134&b=85&id=knRJ67&t=3")]
		[OzA_DeviceParameter_C("repchange_resp", "Identifies the response.")]
		[OzA_DeviceParameter(Parameter = "r", Type = "Int", Value = "0-65535",
			Functionality = "Red's measurement threshold value. If 0, the trigger is OFF.")]
		[OzA_DeviceParameter(Parameter = "g", Type = "Int", Value = "0-65535",
			Functionality = "Green's measurement threshold value. If 0, the trigger is OFF.")]
		[OzA_DeviceParameter(Parameter = "b", Type = "Int", Value = "0-65535",
			Functionality = "Blue's measurement threshold value. If 0, the trigger is OFF.")]
		[OzA_DeviceParameter_ID]
		[OzA_DeviceParameter_T]
		public void SetThreshold_Resp(OzPDULineProtocol d)
		{
		}
		#endregion

		#region [ Commands → response: repabove + repabove_resp ]
		/// <summary>
		/// Same shape as SetThreshold. Because the remap is inverted, ConfigureMicroController uses
		/// this for the 0-255 below limit: a pulse rising above the converted limit is the colour
		/// value falling below the RGB limit.
		/// </summary>
		[OzA_CommandName("repabove command")]
		[OzA_CommandInfo("Triggers an 'above' event everytime the r, g or b pulse length value goes above the value set in this command.")]
		[OzA_CommandInfo("Example")]
		[OzA_Example("c=repabove&r=850&g=1040&b=960&id=knRJ67&t=3")]
		[OzA_DeviceParameter_C("repabove")]
		[OzA_DeviceParameter(Parameter = "r", Type = "Int", Value = "0-65535", Functionality = @"If the rate of red crosses this value than an 'above' event is triggered. 
                If 0, then trigger is OFF. It stays unchanged if this value is unprovided.")]
		[OzA_DeviceParameter(Parameter = "g", Type = "Int", Value = "0-65535", Functionality = @"If the rate of green crosses this value than an 'above' event is triggered. 
                If 0, then trigger is OFF. It stays unchanged if this value is unprovided.")]
		[OzA_DeviceParameter(Parameter = "b", Type = "Int", Value = "0-65535", Functionality = @"If the rate of blue crosses this value than an 'above' event is triggered. 
                If 0, then trigger is OFF. It stays unchanged if this value is unprovided.")]
		[OzA_DeviceParameter_ID]
		[OzA_DeviceParameter_T]
		public void SetAbove(int red, int green, int blue)
		{
			OzPDULineProtocol pdu = new OzPDULineProtocol();
			pdu.Command = "repabove";
			pdu.Parameters.Add("r", red.ToString());
			pdu.Parameters.Add("g", green.ToString());
			pdu.Parameters.Add("b", blue.ToString());

			AppendToCommandQ(pdu);
			DetectionLogCache.Add(new OzDetectionLog("rep above: " + red.ToString() + "," + green.ToString() + "," + blue.ToString()));
		}

		[OzA_CommandName("Response to repabove command")]
		[OzA_CommandInfo("Responds if the value of the above trigger has been set.")]
		[OzA_CommandInfo("Example")]
		[OzA_Example("c=repabove_resp&r=850&g=1040&b=960&id=knRJ67&t=4")]
		[OzA_DeviceParameter_C("repabove_resp", "Identifies the response.")]
		[OzA_DeviceParameter(Parameter = "r", Type = "Int", Value = "0-65535",
			Functionality = @"Red's trigger value for the 'above' event. 
            If 0, the trigger is OFF.")]
		[OzA_DeviceParameter(Parameter = "g", Type = "Int", Value = "0-65535",
			Functionality = @"Green's trigger value for the 'above' event. 
            If 0, the trigger is OFF.")]
		[OzA_DeviceParameter(Parameter = "b", Type = "Int", Value = "0-65535",
			Functionality = @"Blue's trigger value for the 'above' event. 
            If 0, the trigger is OFF.")]
		[OzA_DeviceParameter_ID]
		[OzA_DeviceParameter_T]
		public void SetAbove_Resp(OzPDULineProtocol d)
		{
		}
		#endregion

		#region [ Commands → response: repbelow + repbelow_resp ]
		/// <summary>
		/// Mirror of SetAbove: ConfigureMicroController uses this for the 0-255 above limit, since
		/// a pulse dropping below the converted limit means the RGB value rose above it.
		/// </summary>
		[OzA_CommandName("repbelow command")]
		[OzA_CommandInfo("Triggers a 'below' event everytime the r, g or b pulse length value goes below the value set in this command.")]
		[OzA_CommandInfo("Example")]
		[OzA_Example("c=repbelow&r=340&g=230&b=410&id=knRJ67&t=4")]
		[OzA_DeviceParameter_C("repbelow")]
		[OzA_DeviceParameter(Parameter = "r", Type = "Int", Value = "0-65535", Functionality = @"If the rate of red crosses this value than a 'below' event is triggered. 
                If 0, then trigger is OFF. It stays unchanged if this value is unprovided.")]
		[OzA_DeviceParameter(Parameter = "g", Type = "Int", Value = "0-65535", Functionality = @"If the rate of green crosses this value than a 'below' event is triggered. 
                If 0, then trigger is OFF. It stays unchanged if this value is unprovided.")]
		[OzA_DeviceParameter(Parameter = "b", Type = "Int", Value = "0-65535", Functionality = @"If the rate of blue crosses this value than a 'below' event is triggered. 
                If 0, then trigger is OFF. It stays unchanged if this value is unprovided.")]
		[OzA_DeviceParameter_ID]
		[OzA_DeviceParameter_T]
		public void SetBelow(int red, int green, int blue)
		{
			OzPDULineProtocol pdu = new OzPDULineProtocol();
			pdu.Command = "repbelow";
			pdu.Parameters.Add("r", red.ToString());
			pdu.Parameters.Add("g", green.ToString());
			pdu.Parameters.Add("b", blue.ToString());

			AppendToCommandQ(pdu);
			DetectionLogCache.Add(new OzDetectionLog("rep below: " + red.ToString() + "," + green.ToString() + "," + blue.ToString()));
		}

		[OzA_CommandName("Response to repbelow command")]
		[OzA_CommandInfo("Responds if the value of the below trigger has been set.")]
		[OzA_CommandInfo("Example")]
		[OzA_Example("c=repbelow_resp&r=340&g=230&b=410&id=knRJ67&t=5")]
		[OzA_DeviceParameter_C("repbelow_resp", "Identifies the response.")]
		[OzA_DeviceParameter(Parameter = "r", Type = "Int", Value = "0-65535",
			Functionality = @"Red's trigger value for the 'below' event. 
            If 0, the trigger is OFF.")]
		[OzA_DeviceParameter(Parameter = "g", Type = "Int", Value = "0-65535",
			Functionality = @"Green's trigger value for the 'below' event. 
            If 0, the trigger is OFF.")]
		[OzA_DeviceParameter(Parameter = "b", Type = "Int", Value = "0-65535",
			Functionality = @"Blue's trigger value for the 'below' event. 
            If 0, the trigger is OFF.")]
		[OzA_DeviceParameter_ID]
		[OzA_DeviceParameter_T]
		public void SetBelow_Resp(OzPDULineProtocol d)
		{
		}
		#endregion

		#region [ Commands → events: repchange-change ]
		/// <summary>
		/// Parsed values go to CallOnSigValueChanged for remapping. Unlike getvalue_resp, this path
		/// does not raise OnValueChanged.
		/// </summary>
		[OzA_CommandName("Event activated by repchange command")]
		[OzA_CommandInfo(@"This event is called if the red, green or blue pulse length value has changed more then the threshold set with the 'repchange' command.
            This event shows the current value of the RGB sensor.")]
		[OzA_CommandInfo("Example")]
		[OzA_Example("c=change&r=80&g=950&b=934&id=knRJ67&t=6")]
		[OzA_DeviceParameter_C("change", "Identifies the event.")]
		[OzA_DeviceParameter(Parameter = "r", Type = "Int", Value = "0-65535", Functionality = "Red pulse length. It is measured after one of the color rates has passed the threshold.")]
		[OzA_DeviceParameter(Parameter = "g", Type = "Int", Value = "0-65535", Functionality = "Green pulse length. It is measured after one of the color rates has passed the threshold.")]
		[OzA_DeviceParameter(Parameter = "b", Type = "Int", Value = "0-65535", Functionality = "Blue pulse length. It is measured after one of the color rates has passed the threshold.")]
		[OzA_DeviceParameter_ID]
		[OzA_DeviceParameter_T]
		public void ThresholdChange(OzPDULineProtocol d)
		{
			OzRGBValueChangedArgs data = GetRGBData(d);
			if (data == null) {
				return;
			}
			CallOnSigValueChanged(data.Data);
			DetectionLogCache.Add(new OzDetectionLog("value: " + data.Data));
		}
		#endregion

		#region [ Commands → events: above ]
		/// <summary>
		/// A device 'above' event means the pulse length rose, which the inverted remap turns into
		/// a lower RGB value. It is therefore routed to CallOnBelowValueChanged and
		/// OnBelowValueChanged.
		/// </summary>
		[OzA_CommandName("Event activated by repabove command")]
		[OzA_CommandInfo(@"This event is called if the red, green or blue pulse length has crossed above a preset value which you can set with the 'repabove' command.")]
		[OzA_CommandInfo("Example")]
		[OzA_Example("c=above&r=80&g=400&b=1180&id=knRJ67&t=7")]
		[OzA_DeviceParameter_C("above", "Identifies the event.")]
		[OzA_DeviceParameter(Parameter = "r", Type = "Int", Value = "0-65535", Functionality = "Red pulse length. It is measured after one of the color rates crossed 'above' the set value.")]
		[OzA_DeviceParameter(Parameter = "g", Type = "Int", Value = "0-65535", Functionality = "Green pulse length. It is measured after one of the color rates crossed 'above' the set value.")]
		[OzA_DeviceParameter(Parameter = "b", Type = "Int", Value = "0-65535", Functionality = "Blue pulse length. It is measured after one of the color rates crossed 'above' the set value.")]
		[OzA_DeviceParameter_ID]
		[OzA_DeviceParameter_T]
		public void AboveChange(OzPDULineProtocol d)
		{
			OzRGBValueChangedArgs data = GetRGBData(d);
			if (data == null) {
				return;
			}
			CallOnBelowValueChanged(data.Data);
			DetectionLogCache.Add(new OzDetectionLog("above change: " + data.Data));
		}
		#endregion

		#region [ Commands → events: below ]
		/// <summary>
		/// Mirror of AboveChange: a pulse falling below the device limit is a rising RGB value, so
		/// it raises OnAboveValueChanged.
		/// </summary>
		[OzA_CommandName("Event activated by repbelow command")]
		[OzA_CommandInfo(@"This event is called if the red, green or blue pulse length has crossed below a preset value which you can set with the 'repbelow' command.")]
		[OzA_CommandInfo("Example")]
		[OzA_Example("c=below&r=80&g=400&b=160&id=knRJ67&t=8")]
		[OzA_DeviceParameter_C("below", "Identifies the event.")]
		[OzA_DeviceParameter(Parameter = "r", Type = "Int", Value = "0-65535", Functionality = "Red pulse length. It is measured after one of the color rates crossed 'below' the set value.")]
		[OzA_DeviceParameter(Parameter = "g", Type = "Int", Value = "0-65535", Functionality = "Green pulse length. It is measured after one of the color rates crossed 'below' the set value.")]
		[OzA_DeviceParameter(Parameter = "b", Type = "Int", Value = "0-65535", Functionality = "Blue pulse length. It is measured after one of the color rates crossed 'below' the set value.")]
		[OzA_DeviceParameter_ID]
		[OzA_DeviceParameter_T]
		public void BelowChange(OzPDULineProtocol d)
		{
			OzRGBValueChangedArgs data = GetRGBData(d);
			if (data == null) {
				return;
			}
			CallOnAboveValueChanged(data.Data);
			DetectionLogCache.Add(new OzDetectionLog("belove change: " + data.Data));
		}
		#endregion

		#region [ Config Management ]
		/// <summary>
		/// Typed view over the base Config. The cast throws if base.Config holds some other type;
		/// CreateDefaultConfig supplies an OzRgbSensor_Config.
		/// </summary>
		public new OzRgbSensor_Config Config
		{
			get { return (OzRgbSensor_Config)base.Config; }
			set { base.Config = value; }
		}

		protected override void CreateDefaultConfig()
		{
			Config = new OzRgbSensor_Config();
		}

		/// <summary>
		/// Measurement is stopped while the new trigger commands are queued and started again
		/// afterwards.
		/// </summary>
		protected override void ConfigUpdated(OzConf_C conf)
		{
			base.StopMeasurement();
			ConfigureMicroController();
			base.StartMeasurement();
		}

		/// <summary>
		/// Each of the three triggers is either set from Config or sent as zeros, so turning an
		/// option off also clears it on the device. Without calibration nothing is queued at all,
		/// not even the zeroing commands, and only a warning is logged.
		/// </summary>
		private void ConfigureMicroController()
		{
			if (!IsCalibrated) {
				OzLogger.Log(LogSource, LogLevel.Warning, "Cannot configure microcontroller, device is not calibrated.");
				return;
			}
			if (Config.MessageIfSignificantChange) {
				OzRgbData data = RemapRGBToMicroseconds(GetSignificantChangeThreshold());
				if (data != null) {
					SetThreshold((int)data.Red, (int)data.Green, (int)data.Blue);
				}
			} else {
				SetThreshold(0, 0, 0);
			}

			// The RGB above limit becomes the device's repbelow, because higher RGB values
			// correspond to shorter pulses.
			if (Config.MessageIfAbove) {
				OzRgbData data = RemapRGBToMicroseconds(GetAboveLimit());
				if (data != null) {
					SetBelow((int)data.Red, (int)data.Green, (int)data.Blue);
				}
			} else {
				SetBelow(0, 0, 0);
			}

			// Likewise the RGB below limit becomes the device's repabove.
			if (Config.MessageIfBelow) {
				OzRgbData data = RemapRGBToMicroseconds(GetBelowLimit());
				if (data != null) {
					SetAbove((int)data.Red, (int)data.Green, (int)data.Blue);
				}
			} else {
				SetAbove(0, 0, 0);
			}
		}

		/// <summary>
		/// These three getters pack Config values that are in the 0-255 scale.
		/// ConfigureMicroController remaps them to microseconds before they reach the device.
		/// </summary>
		public OzRgbData GetSignificantChangeThreshold()
		{
			return new OzRgbData(Config.RedThreshold, Config.GreenThreshold, Config.BlueThreshold);
		}

		public OzRgbData GetAboveLimit()
		{
			return new OzRgbData(Config.RedAbove, Config.GreenAbove, Config.BlueAbove);
		}

		public OzRgbData GetBelowLimit()
		{
			return new OzRgbData(Config.RedBelow, Config.GreenBelow, Config.BlueBelow);
		}

		/// <summary>
		/// The non-short-circuit |= applies every tag even after an earlier one has already changed
		/// the config. The connection manager is updated once at the end, and only if something
		/// changed.
		/// </summary>
		protected override void Configure(Dictionary<string, string> tags)
		{
			bool configChanged = false;
			foreach (KeyValuePair<string, string> tag in tags) {
				configChanged |= ConfigureByTag(tag);
			}
			if (configChanged) {
				OzConnectionManager.Instance.UpdateItem(this);
			}
		}

		/// <summary>
		/// reportPeriodic takes seconds as a double and turns polling on, e.g. '2.5' gives a 2.5 s
		/// interval. Every other key needs a colour value, which is parsed before the key is
		/// checked, so any unparsable value returns false whatever its key.
		/// </summary>
		private bool ConfigureByTag(KeyValuePair<string, string> tag)
		{
			double value;
			if (tag.Key == "reportPeriodic" && OzCommonStrings.TryToDoubleInvariant(tag.Value, out value)) {
				Config.EnablePolling = true;
				Config.PollingInterval = TimeSpan.FromSeconds(value);
				return true;
			}

			OzRgbData data = ConvertToRGBData(tag.Value);
			if (data == null) {
				return false;
			}

			// Setting a limit also switches its message option on. Values are stored as given, in
			// the same 0-255 scale the getters and RemapRGBToMicroseconds expect.
			switch (tag.Key) {
				case "reportabove":
					Config.MessageIfAbove = true;
					Config.RedAbove = data.Red;
					Config.GreenAbove = data.Green;
					Config.BlueAbove = data.Blue;
					return true;
				case "reportbelow":
					Config.MessageIfBelow = true;
					Config.RedBelow = data.Red;
					Config.GreenBelow = data.Green;
					Config.BlueBelow = data.Blue;
					return true;
				case "reportChange":
					Config.MessageIfSignificantChange = true;
					Config.RedThreshold = data.Red;
					Config.GreenThreshold = data.Green;
					Config.BlueThreshold = data.Blue;
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Parses 'r,g,b' with the invariant culture and returns null for null or empty text. Red
		/// is required. Green and blue fall back to 0 when absent or unparsable, e.g. '200,x' gives
		/// 200, 0, 0.
		/// </summary>
		private OzRgbData ConvertToRGBData(string text)
		{
			if (string.IsNullOrEmpty(text)) {
				return null;
			}

			string[] values = text.Split(',');
			if (values.Length == 0) {
				return null;
			}

			OzRgbData data = new OzRgbData(0, 0, 0);

			double red;
			if (!OzCommonStrings.TryToDoubleInvariant(values[0], out red)) {
				return null;
			}
			data.Red = red;

			double green;
			if (values.Length > 1 && OzCommonStrings.TryToDoubleInvariant(values[1], out green)) {
				data.Green = green;
			}

			double blue;
			if (values.Length > 2 && OzCommonStrings.TryToDoubleInvariant(values[2], out blue)) {
				data.Blue = blue;
			}
			return data;
		}

		/// <summary>
		/// Trigger commands are queued before the base connect runs.
		/// </summary>
		protected override void PerformConnect()
		{
			ConfigureMicroController();
			base.PerformConnect();
		}
		#endregion

		#region [ Read events ]
		// Generic reading events
		public event EventHandler<OzSensorValueChangedArgs> OnValueChanged;

		// Calibrate events
		public event EventHandler<EventArgs> OnCalibrationChanged;

		/// <summary>
		/// OnValueChanged receives the args before any remap, so its subscribers see microseconds.
		/// Without calibration the method stops after that event. If the subscribers power answers
		/// a pending one-time 'read' request with the 0-255 value, the normal message is skipped.
		/// Otherwise the value is messaged only when messaging is enabled and the caller set
		/// reportAsMessage.
		/// </summary>
		protected override void CallOnValueChanged(object value, bool reportAsMessage)
		{
			OzRGBValueChangedArgs rgbValue = value as OzRGBValueChangedArgs;
			OnValueChanged.Raise(this, rgbValue, exception =>
				OzL.LogException(M.LogSource, exception, "Error occured during SensorValueChanged event"));
			OzRgbData rgbData = RemapMicrosecondsToRGB(rgbValue.Data);
			if (rgbData == null) {
				return; 
			}

			if (PowerHost.HasPower<OzPowerSubscribers>() && PowerHost.GetPower<OzPowerSubscribers>()
				.SubscriptionManager.ReturnResponseToOneTimeRequest("read", rgbData.ToString())) {
				return;
			}

			if (MessagingEnabled && reportAsMessage) {
				CallMessageEvent_OnValueChange(rgbData);
			}
		}

		/// <summary>
		/// Called from CalibrationChanged, before the connection manager update.
		/// </summary>
		private void CallOnCalibrationChanged()
		{
			OnCalibrationChanged.Raise(this, EventArgs.Empty);
		}

		// Custom events
		public event EventHandler<OzRGBValueChangedArgs> OnSignificantValueChanged;
		/// <summary>
		/// OnSignificantValueChanged and these two carry remapped 0-255 values, unlike
		/// OnValueChanged.
		/// </summary>
		public event EventHandler<OzRGBValueChangedArgs> OnAboveValueChanged;
		public event EventHandler<OzRGBValueChangedArgs> OnBelowValueChanged;

		/// <summary>
		/// Does nothing without calibration bounds. Forwards to the message path only when the
		/// significant-change option is on, and CallMessageEvent_OnValueChange then decides again
		/// which rule, if any, sends it.
		/// </summary>
		private void CallOnSigValueChanged(OzRgbData data)
		{
			OzRgbData rgbData = RemapMicrosecondsToRGB(data);
			if (rgbData == null) {
				return;
			}

			OnSignificantValueChanged.Raise(this, new OzRGBValueChangedArgs(rgbData), exception =>
				OzL.LogException(LogSource, exception, "Error occured during SignificantValueChanged event"));

			if (MessagingEnabled && Config.MessageIfSignificantChange) {
				CallMessageEvent_OnValueChange(rgbData);
			}
		}

		/// <summary>
		/// Same pattern as CallOnSigValueChanged, gated on MessageIfAbove.
		/// </summary>
		private void CallOnAboveValueChanged(OzRgbData data)
		{
			OzRgbData rgbData = RemapMicrosecondsToRGB(data);
			if (rgbData == null) {
				return;
			}

			OnAboveValueChanged.Raise(this, new OzRGBValueChangedArgs(rgbData), exception =>
				OzL.LogException(LogSource, exception, "Error occured during OnAboveValueChanged event"));

			if (MessagingEnabled && Config.MessageIfAbove) {
				CallMessageEvent_OnValueChange(rgbData);
			}
		}

		/// <summary>
		/// Same pattern, gated on MessageIfBelow.
		/// </summary>
		private void CallOnBelowValueChanged(OzRgbData data)
		{
			OzRgbData rgbData = RemapMicrosecondsToRGB(data);
			if (rgbData == null) {
				return;
			}

			OnBelowValueChanged.Raise(this, new OzRGBValueChangedArgs(rgbData), exception =>
				OzL.LogException(LogSource, exception, "Error occured during OnBelowValueChanged event"));

			if (MessagingEnabled && Config.MessageIfBelow) {
				CallMessageEvent_OnValueChange(rgbData);
			}
		}
		#endregion

		#region [ Message Handling ]
		/// <summary>
		/// Builds a fresh help control bound to this device and initialises it before returning.
		/// </summary>
		public override OzGPC GetHelpGPC()
		{
			OzRgbSensorHelp result = new OzRgbSensorHelp { Device = this };
			result.Init();
			return result;
		}

		/// <summary>
		/// Tries the help, system-message and analog-sensor handlers in that order and stops at the
		/// first that reports Processed. Only messages none of them claims reach the base.
		/// </summary>
		public override OzProcResult In(OzMessageDeliveryTask task)
		{
			string text = task.Message.Text.ToString();
			if (OzMH_Help.In(this, text, task.Message) == OzProcResult.Processed) {
				return OzProcResult.Processed;
			}
			if (OzMH_SystemMessages.In(this, text, task.Message) == OzProcResult.Processed) {
				return OzProcResult.Processed;
			}
			if (OzMH_AnalogSensor.In(this, text, task.Message) == OzProcResult.Processed) {
				return OzProcResult.Processed;
			}
			return base.In(task);
		}

		/// <summary>
		/// Appends the analog-sensor command help to the base help text.
		/// </summary>
		public override string GetHelpMsg()
		{
			StringBuilder sb = new StringBuilder(base.GetHelpMsg());
			sb.Append(OzMH_AnalogSensor.GetHelp());
			return sb.ToString();
		}

		/// <summary>
		/// The message argument is not used. The reading comes back later through getvalue_resp,
		/// not from this call.
		/// </summary>
		public void RequestReading(OzMessage msg)
		{
			RequestMeasurement();
		}
		#endregion

		/// <summary>
		/// Sends at most one message per reading. The rules run in a fixed order: every poll, then
		/// above, then below, and only if none sent does the significant-change test run.
		/// previousReading is updated afterwards whether or not anything was sent, so each
		/// comparison is with the immediately preceding reading, not the last reported one. Input
		/// that is not OzRgbData leaves previousReading untouched.
		/// </summary>
		protected override void CallMessageEvent_OnValueChange(object value)
		{
			OzRgbData rgbValue = value as OzRgbData;
			if (rgbValue == null) {
				return;
			}
			if (previousReading == null) {
				previousReading = rgbValue;
			}

			if (!messageOnEveryPoll(rgbValue)
				&& !messageIfAbove(rgbValue)
				&& !messageIfBelow(rgbValue)) {
				messageIfSignificantChange(rgbValue);
			}
			previousReading = rgbValue;
		}

		/// <summary>
		/// The change test lives in OzMH_RGB_Sensor. The debug log shows both readings and the
		/// configured 0-255 threshold.
		/// </summary>
		private bool messageIfSignificantChange(OzRgbData value)
		{
			if (Config.MessageIfSignificantChange && OzMH_RGB_Sensor.IsSignificantChange(this, value, previousReading)) {
				OzLogger.Log(LogSource, LogLevel.Debug,
					"Value has significantly changed. Previous reading:" + previousReading + 
					". Current reading:" + value + ". Threshold: '" + GetSignificantChangeThreshold() + "'");
				SendReading(value);
				return true;
			}
			return false;
		}
		/// <summary>
		/// The above and below tests receive previousReading as well, so whether a repeated
		/// out-of-range reading is sent again is decided in OzMH_RGB_Sensor.
		/// </summary>
		private bool messageIfAbove(OzRgbData value)
		{
			if (Config.MessageIfAbove && OzMH_RGB_Sensor.IsAbove(this, value, previousReading)) {
				OzLogger.Log(LogSource, LogLevel.Debug, "Value is above threshold: '" + value + "'");
				SendReading(value);
				return true;
			}
			return false;
		}
		private bool messageIfBelow(OzRgbData value)
		{
			if (Config.MessageIfBelow && OzMH_RGB_Sensor.IsBelow(this, value, previousReading)) {
				OzLogger.Log(LogSource, LogLevel.Debug, "Value is below threshold: '" + value + "'");
				SendReading(value);
				return true;
			}
			return false;
		}
		/// <summary>
		/// When enabled this takes priority over every other rule, because it is tried first.
		/// </summary>
		private bool messageOnEveryPoll(OzRgbData value)
		{
			if (Config.MessageOnEveryPoll) {
				SendReading(value);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The outgoing text is the reading's string form.
		/// </summary>
		private void SendReading(OzRgbData value)
		{
			String text = value.ToString();

			Out_ToEngine(text);
		}

		/// <summary>
		/// Returns a new test control bound to this device on each call.
		/// </summary>
		public override OzGPC GetTestGPC()
		{
			return new OzGPC_RgbSensor_Test(this);
		}
	}
}
