using System.Windows.Media;

namespace Pelvotra.M1.Win.Client
{
	/// <summary>
	/// View model for wrapping color properties.
	/// </summary>
	public class ColorViewModel
	{
        /// <summary>
        /// Value of color
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Value of brush
        /// </summary>
        public Brush Brush { get { return new SolidColorBrush(this.Color); } }

        /// <summary>
        /// Value of name
        /// </summary>
        public string Name { get; set; }
    }
}
