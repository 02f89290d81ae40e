using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A temperature in degrees Celsius. A reference type, so a missing reading can be null.
    /// </summary>
    [DataContract(Name = "OzTemperature", Namespace = "Ozeki")]
    public class OzTemperature
    {
        /// <summary>
        /// The temperature in degrees Celsius.
        /// </summary>
        [DataMember]
        public double Value { get; set; }

        /// <summary>
        /// Creates a temperature of 0 degrees.
        /// </summary>
        public OzTemperature()
        {
        }

        /// <summary>
        /// Creates a temperature of the given degrees.
        /// </summary>
        public OzTemperature(double value)
        {
            Value = value;
        }

        /// <summary>
        /// Creates a temperature of the given degrees Celsius.
        /// </summary>
        public static OzTemperature Celsius(double value)
        {
            return new OzTemperature(value);
        }

        /// <summary>
        /// Changes the value in place.
        /// </summary>
        public void Set(double value)
        {
            Value = value;
        }

        /// <summary>
        /// True when the two temperatures differ by no more than the tolerance.
        /// </summary>
        public bool Equals(OzTemperature other, OzTemperature tolerance)
        {
            if (other == null)
            {
                return false;
            }
            return Math.Abs(Value - other.Value) <= (tolerance == null ? 0 : tolerance.Value);
        }

        /// <summary>Compares the values.</summary>
        public static bool operator <(OzTemperature a, OzTemperature b)
        {
            return a.Value < b.Value;
        }

        /// <summary>Compares the values.</summary>
        public static bool operator >(OzTemperature a, OzTemperature b)
        {
            return a.Value > b.Value;
        }

        /// <summary>Adds the values.</summary>
        public static OzTemperature operator +(OzTemperature a, OzTemperature b)
        {
            return new OzTemperature(a.Value + b.Value);
        }

        /// <summary>Subtracts the values.</summary>
        public static OzTemperature operator -(OzTemperature a, OzTemperature b)
        {
            return new OzTemperature(a.Value - b.Value);
        }

        /// <summary>
        /// The value in invariant culture, e.g. "21.5".
        /// </summary>
        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// One reading of the three colour channels (pulse lengths or 0-255 values).
    /// </summary>
    [DataContract(Name = "OzRgbData", Namespace = "Ozeki")]
    public class OzRgbData
    {
        /// <summary>The red channel.</summary>
        [DataMember]
        public double Red { get; set; }

        /// <summary>The green channel.</summary>
        [DataMember]
        public double Green { get; set; }

        /// <summary>The blue channel.</summary>
        [DataMember]
        public double Blue { get; set; }

        /// <summary>
        /// Creates a reading from the three channels.
        /// </summary>
        public OzRgbData(double red, double green, double blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        /// <summary>
        /// The channels as "red,green,blue" in invariant culture, the form the "reportChange" style
        /// settings read back.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", Red, Green, Blue);
        }
    }

    /// <summary>
    /// Carries the roll, pitch and yaw angles and the rotation rate a gyroscope reported.
    /// </summary>
    public class OzGyroscopeEventArgs : EventArgs
    {
        /// <summary>Roll, rotation around X.</summary>
        public double Bolintas_roll_x { get; private set; }

        /// <summary>Pitch, rotation around Y.</summary>
        public double Emeles_pitch_y { get; private set; }

        /// <summary>Yaw, rotation around Z.</summary>
        public double Legyezes_yaw_z { get; private set; }

        /// <summary>The rotation rate.</summary>
        public double RotationRate { get; private set; }

        /// <summary>
        /// Creates the arguments from the four readings.
        /// </summary>
        public OzGyroscopeEventArgs(double roll, double pitch, double yaw, double rotationRate)
        {
            Bolintas_roll_x = roll;
            Emeles_pitch_y = pitch;
            Legyezes_yaw_z = yaw;
            RotationRate = rotationRate;
        }
    }

    /// <summary>
    /// The motor axes of a stepper multi controller and their names on the wire ("x".."c").
    /// </summary>
    public static class Axs
    {
        /// <summary>
        /// An axis. The nice type name is the wire name.
        /// </summary>
        public enum Name
        {
            /// <summary>Axis x.</summary>
            [OzA_NiceTypeName("x")] X,
            /// <summary>Axis y.</summary>
            [OzA_NiceTypeName("y")] Y,
            /// <summary>Axis z.</summary>
            [OzA_NiceTypeName("z")] Z,
            /// <summary>Axis a.</summary>
            [OzA_NiceTypeName("a")] A,
            /// <summary>Axis b.</summary>
            [OzA_NiceTypeName("b")] B,
            /// <summary>Axis c.</summary>
            [OzA_NiceTypeName("c")] C,
            /// <summary>Not an axis name.</summary>
            [OzA_NiceTypeName("undefined")] UndefinedAxis,
        }

        /// <summary>
        /// Every axis, x to c (a new list on each call).
        /// </summary>
        public static List<Name> AvailableAxes
        {
            get { return new List<Name> { Name.X, Name.Y, Name.Z, Name.A, Name.B, Name.C }; }
        }

        /// <summary>
        /// The axis of a wire name, in any case; UndefinedAxis for anything else (e.g. "t", "id").
        /// </summary>
        public static Name FromString(string text)
        {
            switch ((text ?? "").Trim().ToLowerInvariant())
            {
                case "x": return Name.X;
                case "y": return Name.Y;
                case "z": return Name.Z;
                case "a": return Name.A;
                case "b": return Name.B;
                case "c": return Name.C;
                default: return Name.UndefinedAxis;
            }
        }

        /// <summary>
        /// The wire name of an axis ("x".."c").
        /// </summary>
        public static string ToString(Name axis)
        {
            return axis.ToString().ToLowerInvariant();
        }
    }

    /// <summary>
    /// The two ends of an axis, where the end stops sit.
    /// </summary>
    public static class XLimit
    {
        /// <summary>
        /// An end. MinX and MaxX are the same values as Min and Max; Min and Max come first, so
        /// the names sent on the wire (lower case) are "min" and "max".
        /// </summary>
        public enum Name
        {
            /// <summary>The minimum end.</summary>
            [OzA_NiceTypeName("min")] Min = 0,
            /// <summary>The maximum end.</summary>
            [OzA_NiceTypeName("max")] Max = 1,
            /// <summary>The minimum end (other spelling).</summary>
            MinX = Min,
            /// <summary>The maximum end (other spelling).</summary>
            MaxX = Max,
        }
    }
}
