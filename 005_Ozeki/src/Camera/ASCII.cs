namespace Ozeki.Camera
{
    // data structure for ASCII character symbolization
    internal sealed class ASCII
    {
        // white space character 
        public const byte Space = 0x20;

        // line feed character 
        public const byte LineFeed = 0x0a;

        // new line character 
        public const byte NewLine = 0x0d;

        // equals character 
        public const byte Equals = 0x3d;

        // R character 
        public const byte R = 0x52;
    }
}
