// Stands in for the outside vision library's drawing interface (Ozeki.Vision.ICVProcesser), which
// can't be had. The name's spelling is the callers'.
using System.Drawing;

namespace Ozeki.Vision
{
    /// <summary>
    /// How a detector draws what it finds.
    /// </summary>
    public interface ICVProcesser
    {
        /// <summary>Colour of the marks drawn on the result.</summary>
        Color DrawColor { get; set; }

        /// <summary>Pen width of the marks (0 draws one pixel wide).</summary>
        int DrawThickness { get; set; }

        /// <summary>True draws the marks over the picture, false on a black background.</summary>
        bool ShowImage { get; set; }
    }

    /// <summary>
    /// Common part of the detectors that draw their findings.
    /// </summary>
    public abstract class CVProcesser : ICVProcesser
    {
        /// <inheritdoc />
        public Color DrawColor { get; set; } = Color.Red;

        /// <inheritdoc />
        public int DrawThickness { get; set; } = 2;

        /// <inheritdoc />
        public bool ShowImage { get; set; } = true;

        /// <summary>What the last run found, in a line of text.</summary>
        public string Summary { get; protected set; } = "";

        /// <summary>
        /// A new picture to draw on: a copy of the input when ShowImage is set, else black.
        /// </summary>
        protected Bitmap Canvas(Bitmap image)
        {
            var canvas = new Bitmap(image.Width, image.Height);
            using (var g = Graphics.FromImage(canvas))
            {
                if (ShowImage)
                {
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                else
                {
                    g.Clear(Color.Black);
                }
            }
            return canvas;
        }

        /// <summary>A pen of DrawColor and DrawThickness.</summary>
        protected Pen MakePen()
        {
            return new Pen(DrawColor, DrawThickness);
        }
    }
}
