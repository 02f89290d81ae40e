using System.Text.RegularExpressions;
using Ozeki.Vision;
using Xunit;

namespace ComputerVisionDemo.Tests
{
    /// <summary>
    /// A plate's characters read by Tesseract and checked against a scheme.
    /// </summary>
    public class PlateCharacterTests
    {
        [Fact]
        public void PlateText_IsRead_AndKeptOnlyWhereItFitsTheScheme()
        {
            var recogniser = new LicensePlateRecogniser();
            recogniser.AddSchemeRegex(new[] { new Regex("^[A-Z]{3}[0-9]{3}$") });
            recogniser.Process(Scene.Draw(320, 120, g => Scene.Plate(g, 60, 30, "KMT482")));
            Assert.Equal("KMT482", Assert.Single(recogniser.Plates).Text);

            recogniser.Process(Scene.Draw(320, 120, g => Scene.Plate(g, 60, 30, "48KM2T")));
            Assert.Empty(recogniser.Plates);
        }
    }
}
