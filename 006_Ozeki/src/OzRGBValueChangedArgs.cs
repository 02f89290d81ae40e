/*
 * Carries one RGB reading as OzRgbData inside a sensor value-changed event; the base value is
 * passed as 0 in both constructors, so handlers read the colour from Data.
 */
namespace Ozeki
{
    public class OzRGBValueChangedArgs : OzSensorValueChangedArgs
    {
        public OzRgbData Data { get; private set; }

        public string ReferenceID { get; set; }

        public OzRGBValueChangedArgs(double red, double green, double blue) : this(new OzRgbData(red, green, blue))
        {
        }

        public OzRGBValueChangedArgs(OzRgbData data) : base(0)
        {
            Data = data;
        }
    }
}
